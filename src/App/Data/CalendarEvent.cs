/*
 * Holds one calendar entry's text, start and end times, time zone and repeat settings as public
 * fields. Two static helpers convert frequencies: ToFrequency turns a stored integer code into a
 * Frequency value, and FormatFrequency turns a Frequency value into an uppercase word. An integer
 * read from storage can go through the first helper and then the second.
 */
using System;
using System.Collections.Generic;
using App.Export;

namespace App.Data
{
    internal sealed class CalendarEvent
	{
		public string Description;
        public string Location;
		public string Summary;
        public DateTime StartDate;
        public DateTime EndDate;
		public string TimeZone;
		public bool IsAllDay;
		public Zallarex.iPhoneBE.SQL.Frequency Frequency;
        public int Occurrences;
        public int Interval;
        public DateTime RecurrenceEnd;
        public List<DateTime> ExcludedDates;
        public string Uid;

		/// <summary>
		/// Codes 1 to 4 map to Daily, Weekly, Monthly and Yearly. Every other code, including 0 and
		/// negative numbers, maps to OneTime.
		/// </summary>
		public static Zallarex.iPhoneBE.SQL.Frequency ToFrequency(int value)
		{
            switch (value)
            {
                case 1: return Zallarex.iPhoneBE.SQL.Frequency.Daily;
                case 2: return Zallarex.iPhoneBE.SQL.Frequency.Weekly;
                case 3: return Zallarex.iPhoneBE.SQL.Frequency.Monthly;
                case 4: return Zallarex.iPhoneBE.SQL.Frequency.Yearly;
                default: return Zallarex.iPhoneBE.SQL.Frequency.OneTime;
            }
		}

		/// <summary>
		/// OneTime and any value not listed fall through to the empty string, so a caller gets ""
		/// when there is no repeat rule to write.
		/// </summary>
		public static string FormatFrequency(Zallarex.iPhoneBE.SQL.Frequency frequency)
		{
			switch (frequency)
			{
				case Zallarex.iPhoneBE.SQL.Frequency.Daily:
				{
					return "DAILY";
				}
				case Zallarex.iPhoneBE.SQL.Frequency.Weekly:
				{
					return "WEEKLY";
				}
				case Zallarex.iPhoneBE.SQL.Frequency.Monthly:
				{
					return "MONTHLY";
				}
				case Zallarex.iPhoneBE.SQL.Frequency.Yearly:
				{
					return "YEARLY";
				}
			}
			return "";
		}

		/// <summary>
		/// Every argument is stored as given except the time zone. The excludedDates list is kept
		/// by reference, so later changes to the caller's list show up in this event.
		/// </summary>
		public CalendarEvent(string description, string location, string summary, DateTime startDate, DateTime endDate, string timeZone, bool isAllDay, Zallarex.iPhoneBE.SQL.Frequency frequency, int occurrences, int interval, DateTime recurrenceEnd, List<DateTime> excludedDates, string uid)
		{
            this.Description = description;
            this.Location = location;
            this.Summary = summary;
            this.StartDate = startDate;
            this.EndDate = endDate;
			// A time zone with no '/' is dropped to an empty string. A null time zone throws here.
			this.TimeZone = (timeZone.IndexOf('/') < 0 ? "" : timeZone);
			this.IsAllDay = isAllDay;
			this.Frequency = frequency;
            this.Occurrences = occurrences;
            this.Interval = interval;
            this.RecurrenceEnd = recurrenceEnd;
            this.ExcludedDates = excludedDates;
            this.Uid = uid;
		}
	}
}
