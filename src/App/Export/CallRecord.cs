/*
 * Holds one call-log entry as public fields set once by the constructor; BuildCallsCsv reads
 * IsIncoming to decide which side of the call is written as Me.
 */
namespace App.Export {
	using System; // DateTime, TimeSpan

	internal sealed class CallRecord {
		public string Address;
		public DateTime Date;
		public TimeSpan Duration;
		public bool IsIncoming;
		public bool IsVideo;

		public CallRecord(string address, DateTime date, TimeSpan duration, bool isIncoming, bool isVideo) {
			this.Address = address;
			this.Date = date;
			this.Duration = duration;
			this.IsIncoming = isIncoming;
			this.IsVideo = isVideo;
		}
	}
}
