/*
 * Reads events from a calendar database and writes them as iCalendar text or as CSV. GetSchemaKind
 * picks which of two table layouts ReadEvents queries. Each row becomes a CalendarEvent with its
 * recurrence and exception dates. A row that points back at an earlier event adds its occurrence
 * date to that event's excluded dates. BuildCalendar turns each event into a VEVENT through
 * BuildEvent, which uses FormatDateProperty, FrequencyRepeat and EscapeString for its lines, while
 * BuildEventsCsv writes one quoted row per event.
 */
namespace CalendarExport {
	using System; // Format
	using System.Collections.Generic; // List
	using System.Text; // StringBuilder
	using App.Data; // Database, CalendarEvent
	using Exporters; // QueryParser
	using Zallarex.iPhoneBE.SQL; // Frequency

	internal static class CalendarFormat {

		/// <summary>
		/// Seeded once from the tick count and shared by every NewGuid call in the process.
		/// </summary>
		private static Random random = new Random(Environment.TickCount);
		/// <summary>
		/// Pool of 62 letters and digits that NewGuid draws from, so each generated character is
		/// one of 62 choices.
		/// </summary>
		private static string characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

		/// <summary>
		/// Returns the schema kind of the calendar database.
		/// </summary>
		public static int GetSchemaKind(string path) {
			// The event table is tested first, so a database matching both names reports 4; a
			// match on neither leaves 0, which ReadEvents handles the same way as 4.
			int schemaType = 0;
			if (Database.ContainsMatch(path, "event")) {
				schemaType = 4;
			} else if (Database.ContainsMatch(path, "calendaritem")) {
				schemaType = 5;
			}
			return schemaType;
		}

		/// <summary>
		/// Builds a string of length characters, each picked from the shared pool; a length of 0
		/// gives an empty string. ReadEvents asks for 32 when rows have no identifier of their own.
		/// </summary>
		private static string NewGuid(int length) {
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < length; i++) {
				builder.Append(CalendarFormat.characters[CalendarFormat.random.Next(CalendarFormat.characters.Length)]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns one CalendarEvent per event row, in the order the row dictionaries enumerate;
		/// that order also decides which override rows can reach their original event.
		/// </summary>
		public static CalendarEvent[] ReadEvents(string databasePath) {
			int schemaType = GetSchemaKind(databasePath);
			List<CalendarEvent> events = new List<CalendarEvent>();

			if (schemaType < 5) {
				// Old schema type.
				Dictionary<int, string[]> eventRows;
				// When unique_identifier cannot be selected, the query is repeated without it and
				// each row gets a random 32-character value appended, so eventRow[10] exists in
				// both cases.
				try {
					eventRows = QueryParser.GetRows(Database.GetTable(databasePath,
						"SELECT rowid, summary, location, description, start_date, end_date, orig_event_id, orig_start_date, start_tz, all_day, unique_identifier FROM event", true));
				} catch (Exception) {
					eventRows = QueryParser.GetRows(Database.GetTable(databasePath,
						"SELECT rowid, summary, location, description, start_date, end_date, orig_event_id, orig_start_date, start_tz, all_day FROM event", true));
					// Keys are copied into a new list first, so the dictionary is never changed
					// while its own key collection is being enumerated.
					foreach (int rowId in new List<int>(eventRows.Keys)) {
						List<string> values = new List<string>(eventRows[rowId]);
						values.Add(NewGuid(32));
						eventRows[rowId] = values.ToArray();
					}
				}

				// Looked up below by the event's rowid; an event without a matching key stays
				// one-time.
				Dictionary<int, string[]> recurrenceRows = QueryParser.GetRows(Database.GetTable(databasePath,
						"SELECT event_id, frequency, interval, count, end_date FROM recurrence", true));

				Dictionary<int, string[]> exceptionDateRows = QueryParser.GetRows(Database.GetTable(databasePath,
						"SELECT rowid, event_id, date FROM eventexceptiondate", true));

				// Maps each processed rowid to its index in events, so a later row that names it
				// as original event can find the CalendarEvent to update.
				Dictionary<int, int> originalEvents = new Dictionary<int, int>();

				foreach (string[] eventRow in eventRows.Values) {
					int rowId = QueryParser.ParseInt(eventRow[0]);
					string summary = eventRow[1];
					string location = eventRow[2];
					string description = eventRow[3];
					DateTime startDate = Database.ParseSQLDateTime(eventRow[4]);
					DateTime endDate = Database.ParseSQLDateTime(eventRow[5]);
					int originalEventId = QueryParser.ParseInt(eventRow[6]);
					DateTime originalStartDate = Database.ParseSQLDateTime(eventRow[7]);
					string timeZone = eventRow[8];
					bool allDay = QueryParser.ParseBool(eventRow[9]);
					string uid = eventRow[10];

					// Defaults for a non-repeating event: OneTime, no interval or count, and
					// MinValue as no end date, which BuildEvent leaves out of the RRULE.
					Frequency frequency = Frequency.OneTime;
					int interval = 0;
					int occurrences = 0;
					DateTime until = DateTime.MinValue;

					if (recurrenceRows.ContainsKey(rowId)) {
						frequency = CalendarEvent.ToFrequency(QueryParser.ParseInt(recurrenceRows[rowId][1]));
						interval = QueryParser.ParseInt(recurrenceRows[rowId][2]);
						occurrences = QueryParser.ParseInt(recurrenceRows[rowId][3]);
						until = Database.ParseSQLDateTime(recurrenceRows[rowId][4]);
					}

					List<DateTime> exceptions = new List<DateTime>();

					// Every exception row is scanned for each event, matching the event_id text
					// against the decimal text of rowid, so rowid 12 matches only "12".
					foreach (string[] exceptionDateRow in exceptionDateRows.Values) {
						if (exceptionDateRow[1] == rowId.ToString()) {
							exceptions.Add(Database.ParseSQLDateTime(exceptionDateRow[2]));
						}
					}

					// A row carrying an original start date and an original event already read
					// excludes that date from the original's series. When the original row has not
					// yet been added in this loop, nothing is excluded.
					if ((originalStartDate != DateTime.MinValue) && originalEvents.ContainsKey(originalEventId)) {
						events[originalEvents[originalEventId]].ExcludedDates.Add(originalStartDate);
					}

					// Arguments follow the constructor's order, description before location and
					// summary, not the column order of the SELECT.
					events.Add(new CalendarEvent(
						description, location, summary,
						startDate, endDate,
						timeZone, allDay,
						frequency, occurrences, interval, until,
						exceptions, uid
					));

					// Recorded after the Add so the value is the new event's position in events; a
					// repeated rowid would overwrite the earlier mapping.
					originalEvents[rowId] = events.Count - 1;
				}

			} else if (schemaType == 5) {
				// Calendar item schema type.
				Dictionary<int, string[]> calendarItems = QueryParser.GetRows(Database.GetTable(databasePath,
					"SELECT rowid, summary, location_id, description, start_date, end_date, orig_item_id, orig_date, start_tz, all_day, has_recurrences, unique_identifier FROM calendaritem", true));

				// Locations are joined in memory: location_id picks the title in column 1, and an
				// id with no location row leaves the location empty.
				Dictionary<int, string[]> locations = QueryParser.GetRows(Database.GetTable(databasePath,
					"SELECT rowid, title, latitude, longitude FROM location", true));

				Dictionary<int, string[]> recurrenceRows = QueryParser.GetRows(Database.GetTable(databasePath,
					"SELECT owner_id, frequency, interval, count, end_date FROM recurrence", true));

				Dictionary<int, string[]> exceptionDateRows = QueryParser.GetRows(Database.GetTable(databasePath,
						"SELECT rowid, owner_id, date FROM exceptiondate", true));

				Dictionary<int, int> originalEvents = new Dictionary<int, int>();

				foreach (string[] eventRow in calendarItems.Values) {
					int rowId = QueryParser.ParseInt(eventRow[0]);
					string summary = eventRow[1];
					int locationId = QueryParser.ParseInt(eventRow[2]);
					string location = "";
					if (locations.ContainsKey(locationId)) {
						location = locations[locationId][1];
					}
					string description = eventRow[3];
					DateTime startDate = Database.ParseSQLDateTime(eventRow[4]);
					DateTime endDate = Database.ParseSQLDateTime(eventRow[5]);
					int originalEventId = QueryParser.ParseInt(eventRow[6]);
					DateTime originalStartDate = Database.ParseSQLDateTime(eventRow[7]);
					string timeZone = eventRow[8];
					bool allDay = QueryParser.ParseBool(eventRow[9]);
					bool recurring = QueryParser.ParseBool(eventRow[10]);
					string uid = eventRow[11];

					Frequency frequency = Frequency.OneTime;
					int interval = 0;
					int occurrences = 0;
					DateTime until = DateTime.MinValue;

					// Recurrence is applied only when has_recurrences is true and a recurrence row
					// for this rowid exists, here matched through owner_id rather than event_id.
					if (recurring && recurrenceRows.ContainsKey(rowId)) {
						frequency = CalendarEvent.ToFrequency(QueryParser.ParseInt(recurrenceRows[rowId][1]));
						interval = QueryParser.ParseInt(recurrenceRows[rowId][2]);
						occurrences = QueryParser.ParseInt(recurrenceRows[rowId][3]);
						until = Database.ParseSQLDateTime(recurrenceRows[rowId][4]);
					}

					List<DateTime> exceptions = new List<DateTime>();

					foreach (string[] exceptionDateRow in exceptionDateRows.Values) {
						if (exceptionDateRow[1] == rowId.ToString()) {
							exceptions.Add(Database.ParseSQLDateTime(exceptionDateRow[2]));
						}
					}

					// Same override handling as the older layout, driven by orig_item_id and
					// orig_date.
					if ((originalStartDate != DateTime.MinValue) && originalEvents.ContainsKey(originalEventId)) {
						events[originalEvents[originalEventId]].ExcludedDates.Add(originalStartDate);
					}

					events.Add(new CalendarEvent(
						description, location, summary,
						startDate, endDate,
						timeZone, allDay,
						frequency, occurrences, interval, until,
						exceptions, uid
					));

					originalEvents[rowId] = events.Count - 1;
				}
			}
			return events.ToArray();
		}

		/// <summary>
		/// Turns each line break into a backslash followed by n, dropping carriage returns, then
		/// folds the text: the first line holds up to 59 characters and each continuation starts
		/// with a space and holds up to 70. For 130 characters that gives lines of 59, 70 and 1.
		/// TrimEnd removes the final newline and any trailing whitespace; empty text returns an
		/// empty string, and null text fails at Replace.
		/// </summary>
		private static string EscapeString(string text) {
			text = String.Join("\\n", text.Replace("\r", "").Split('\n'));
			StringBuilder result = new StringBuilder();
			int j = 0;
			while (j < text.Length) {
				int length;
				if (j == 0) {
					length = Math.Min(text.Length - j, 59);
				} else {
					length = Math.Min(text.Length - j, 70);
					result.Append(" ");
				}
				result.Append(text.Substring(j, length));
				result.Append("\n");
				j += length;
			}
			return result.ToString().TrimEnd();
		}

		/// <summary>
		/// Writes the date and time fields as they stand, with no time-zone conversion, as
		/// four-digit year, two-digit month and day, T, two-digit hour, minute and second, then Z;
		/// 9:05:03 gives the time part 090503.
		/// </summary>
		public static string FormatUtcStamp(DateTime dateTime) {
			string date = String.Format("{0:d4}{1:d2}{2:d2}", dateTime.Year, dateTime.Month, dateTime.Day);
			string time = String.Format("{0:d2}{1:d2}{2:d2}", dateTime.Hour, dateTime.Minute, dateTime.Second);
			return String.Format("{0}T{1}Z", date, time);
		}

		/// <summary>
		/// Produces one property line ending in a newline, in one of three forms: an all-day event
		/// gives a local date with VALUE=DATE and no time; an empty timeZone gives the unconverted
		/// date-time with a Z suffix; otherwise the local date-time is written with a TZID
		/// parameter naming timeZone.
		/// </summary>
		public static string FormatDateProperty(String field, DateTime dateTime, string timeZone, bool allDay) {
			if (allDay) {
				dateTime = dateTime.ToLocalTime();
				return String.Format("{0};VALUE=DATE:{1:d4}{2:d2}{3:d2}\n",
					field, dateTime.Year, dateTime.Month, dateTime.Day);
			}

			string date;
			string time;

			if (timeZone == "") {
				date = String.Format("{0:d4}{1:d2}{2:d2}", dateTime.Year, dateTime.Month, dateTime.Day);
				time = String.Format("{0:d2}{1:d2}{2:d2}", dateTime.Hour, dateTime.Minute, dateTime.Second);
				return String.Format("{0}:{1}T{2}Z\n",
					field, date, time);
			}

			dateTime = dateTime.ToLocalTime();
			date = String.Format("{0:d4}{1:d2}{2:d2}", dateTime.Year, dateTime.Month, dateTime.Day);
			time = String.Format("{0:d2}{1:d2}{2:d2}", dateTime.Hour, dateTime.Minute, dateTime.Second);
			return String.Format("{0};TZID={1}:{2}T{3}\n",
				field, timeZone, date, time);
		}

		/// <summary>
		/// Returns the RRULE part that ties a repeat to the start date: the day of the month for
		/// monthly, a two-letter weekday for weekly, and nothing for yearly or any other frequency.
		/// </summary>
		private static string FrequencyRepeat(DateTime dateTime, Frequency frequency) {
			switch (frequency) {
				case Frequency.Yearly:
					return "";
				case Frequency.Monthly:
					return String.Format(";BYMONTHDAY={0}", dateTime.Day);
				case Frequency.Weekly:
					// Takes the first two letters of the current culture's abbreviated day name,
					// so Tue becomes TU.
					return String.Format(";BYDAY={0}", dateTime.ToString("ddd").Substring(0, 2).ToUpperInvariant());
				default:
					return "";
			}

		}

		/// <summary>
		/// Writes one VEVENT block whose lines each end in a bare newline.
		/// </summary>
		public static string BuildEvent(DateTime startDate, DateTime endDate, string summary, string location, string description,
				string timeZone, bool allDay, Frequency frequency, int occurrences, int interval, DateTime until, List<DateTime> exceptions, string uid) {
			StringBuilder result = new StringBuilder();
			result.Append("BEGIN:VEVENT\n");
			result.Append(FormatDateProperty("DTSTART", startDate, timeZone, allDay));
			// A missing end date, MinValue, makes the event end when it starts.
			if (endDate == DateTime.MinValue) {
				endDate = startDate;
			}
			result.Append(FormatDateProperty("DTEND", endDate, timeZone, allDay));
			// DTSTAMP reuses the start date in the Z form, because the empty time zone and the
			// false all-day flag select that branch.
			result.Append(FormatDateProperty("DTSTAMP", startDate, "", false));
			// Each RRULE part is added only when it carries information: INTERVAL and COUNT only
			// above 1, UNTIL only when set. A weekly event starting on a Monday with interval 2
			// and no end adds BYDAY=MO and INTERVAL=2 after the formatted frequency.
			if (frequency != Frequency.OneTime) {
				result.Append("RRULE:FREQ=").Append(CalendarEvent.FormatFrequency(frequency));
				// Daily repeats get no BYDAY or BYMONTHDAY part.
				if (frequency != Frequency.Daily) {
					result.Append(FrequencyRepeat(startDate, frequency));
				}
				if (interval > 1) {
					result.Append(String.Format(";INTERVAL={0}", interval));
				}
				if (occurrences > 1) {
					result.Append(String.Format(";COUNT={0}", occurrences));
				}
				if (until != DateTime.MinValue) {
					result.Append(String.Format(";UNTIL={0}", CalendarFormat.FormatUtcStamp(until)));
				}
				result.Append('\n');
			}
			// Each exception date gets its own EXDATE line in the same form as DTSTART, so it
			// lines up with the generated occurrences.
			if (exceptions.Count > 0) {
				foreach (DateTime exceptionDate in exceptions) {
					result.Append(FormatDateProperty("EXDATE", exceptionDate, timeZone, allDay));
				}
			}

			// Text values are folded by EscapeString, which fails on null.
			result.Append(String.Format("SUMMARY:{0}\n", CalendarFormat.EscapeString(summary)));
			result.Append(String.Format("LOCATION:{0}\n", CalendarFormat.EscapeString(location)));
			result.Append(String.Format("DESCRIPTION:{0}\n", CalendarFormat.EscapeString(description)));

			result.Append(String.Format("UID:{0}\n", CalendarFormat.EscapeString(uid)));

			result.Append("END:VEVENT\n");
			return result.ToString();
		}

		/// <summary>
		/// Wraps every event in one VCALENDAR with fixed header lines; an empty array gives just
		/// the header and the END line.
		/// </summary>
		public static string BuildCalendar(CalendarEvent[] events) {
			StringBuilder result = new StringBuilder();
			result.Append("BEGIN:VCALENDAR\n");
			result.Append("PRODID:-//Zallarex Ltd//iPhone Backup Extractor//EN\n");
			result.Append("VERSION:2.0\n");
			result.Append("CALSCALE:GREGORIAN\n");
			result.Append("METHOD:PUBLISH\n");
			foreach (CalendarEvent calendarEvent in events) {
				result.Append(CalendarFormat.BuildEvent(
					calendarEvent.StartDate, calendarEvent.EndDate,
					calendarEvent.Summary, calendarEvent.Location, calendarEvent.Description,
					calendarEvent.TimeZone, calendarEvent.IsAllDay,
					calendarEvent.Frequency, calendarEvent.Occurrences, calendarEvent.Interval, calendarEvent.RecurrenceEnd, calendarEvent.ExcludedDates, calendarEvent.Uid));
			}
			result.Append("END:VCALENDAR\n");
			return result.ToString();
		}

		/// <summary>
		/// Writes a header and one row of eight quoted fields per event; only the frequency name is
		/// exported, not the interval, count, end date or exceptions.
		/// </summary>
		public static string BuildEventsCsv(CalendarEvent[] events) {
			StringBuilder result = new StringBuilder();
			result.Append("\"Summary\",\"Location\",\"Description\",\"Start date\",\"End date\",\"Time Zone\",\"All Day\",\"Frequency\"\n");
			foreach (CalendarEvent calendarEvent in events) {
				Database.AppendQuotedString(result, calendarEvent.Summary);
				Database.AppendQuotedString(result, calendarEvent.Location);
				Database.AppendQuotedString(result, calendarEvent.Description);
				Database.AppendQuotedDateTime(result, calendarEvent.StartDate);
				Database.AppendQuotedDateTime(result, calendarEvent.EndDate);
				Database.AppendQuotedString(result, calendarEvent.TimeZone);
				Database.AppendQuotedString(result, calendarEvent.IsAllDay.ToString().ToLowerInvariant());
				Database.AppendQuotedString(result, calendarEvent.Frequency.ToString());
				// Swaps the row's final character, the last one appended, for a newline; the
				// header already ends in one, so Length is never 0 here.
				if (result.Length > 0) {
					result.Remove(result.Length - 1, 1).Append('\n');
				}
			}
			return result.ToString();
		}
	}
}
