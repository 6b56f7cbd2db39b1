/*
 * Turns rows of the message table into ContactEntry objects, and then into CSV text with From, To,
 * Date and Text columns. For received messages, BuildMessagesCsv puts the stored address under
 * From and "Me" under To. For sent messages, it swaps the two.
 */
namespace Exporters {
	using System.Collections.Generic; // List
	using System.Text; // StringBuilder
	using App.Data; // Database, ContactEntry

	/// <summary>
	/// Reads the message table and writes it as From/To CSV.
	/// </summary>
	internal static class MessageExporter {

		public static ContactEntry[] ReadMessages(string databasePath) {
			List<ContactEntry> results = new List<ContactEntry>();
			Dictionary<int, string[]> entryRows = Database.GetTable(databasePath, "SELECT address, date, text, flags FROM message", true);

			foreach (string[] entryRow in entryRows.Values) {
				// Bit 0x01 marks a sent message: flags 2 is received, 3 sent.
				bool received = (QueryParser.ParseInt(entryRow[3]) & 0x01) == 0;
				results.Add(new ContactEntry(entryRow[0], Database.ParseSQLDateTime(entryRow[1]), entryRow[2], received));
			}
			return results.ToArray();
		}

		public static string BuildMessagesCsv(ContactEntry[] messages) {
			StringBuilder result = new StringBuilder();
			result.Append("\"From\",\"To\",\"Date\",\"Text\"\n");
			foreach (ContactEntry message in messages) {
				Database.AppendQuotedString(result, message.Received ? message.ServiceCenter : "Me");
				Database.AppendQuotedString(result, message.Received ? "Me" : message.ServiceCenter);
				Database.AppendQuotedDateTime(result, message.Date);
				Database.AppendQuotedString(result, message.Message);
				if (result.Length > 0) {
					// Drops the last character the appends wrote and ends the row with a newline
					// instead.
					result.Remove(result.Length - 1, 1).Append('\n');
				}
			}
			return result.ToString();
		}
	}
}
