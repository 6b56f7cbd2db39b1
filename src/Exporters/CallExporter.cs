namespace Exporters {
	using System; // TimeSpan, Console
	using System.Collections.Generic; // List
	using System.Text; // StringBuilder
	using App.Data; // Database
	using App.Export; // CallRecord

	/// <summary>
	/// Reads the call table and writes it as From/To CSV.
	/// </summary>
	internal static class CallExporter {

		public static CallRecord[] ReadCalls(string databasePath) {
			List<CallRecord> results = new List<CallRecord>();
			Dictionary<int, string[]> entryRows = Database.GetTable(databasePath, "SELECT address, date, duration, flags FROM call", true);

			foreach (string[] entryRow in entryRows.Values) {
				// An empty address is shown as the literal "Blocked", which the flag check below
				// then compares against.
				if (entryRow[0].Length == 0) { entryRow[0] = "Blocked"; }
				// int.Parse throws on empty or non-numeric flags or duration, stopping the whole
				// read.
				int flags = int.Parse(entryRow[3]);
				if (flags >= 1 << 21) {
					Console.WriteLine(String.Format("Flag value of {0} exceeded all known flags", flags));
				}
				// Bit 0x01 marks an outgoing call, as it marks a sent message; bit 0x04 is passed on
				// as the video flag, and bit 0x08 is only checked for consistency.
				bool video = (flags & 0x04) > 0;
				bool outgoing = (flags & 0x01) > 0;

				if (((flags & 0x08) > 0) != (entryRow[0] == "Blocked")) {
					Console.WriteLine("Blocked literal mismatch");
				}

				TimeSpan duration = new TimeSpan(0, 0, int.Parse(entryRow[2]));
				// BuildCallsCsv reads IsIncoming to choose the direction.
				results.Add(new CallRecord(entryRow[0], Database.ParseSQLDateTime(entryRow[1]), duration, !outgoing, video));
			}
			return results.ToArray();
		}

		public static string BuildCallsCsv(CallRecord[] callLogEntries) {
			StringBuilder result = new StringBuilder();
			result.Append("\"From\",\"To\",\"Start date\",\"Duration\"\n");
			foreach (CallRecord callLogEntry in callLogEntries) {
				Database.AppendQuotedString(result, callLogEntry.IsIncoming ? callLogEntry.Address : "Me");
				Database.AppendQuotedString(result, callLogEntry.IsIncoming ? "Me" : callLogEntry.Address);
				Database.AppendQuotedDateTime(result, callLogEntry.Date);
				Database.AppendQuotedTimeSpan(result, callLogEntry.Duration);
				if (result.Length > 0) {
					result.Remove(result.Length - 1, 1).Append('\n');
				}
			}
			return result.ToString();
		}
	}
}
