namespace Exporters {
	using System; // StringComparison
	using System.Collections.Generic; // Dictionary

	/// <summary>
	/// Reads query results keyed by their first column, and the numbers and flags in their cells.
	/// </summary>
	internal static class QueryParser {

		/// <summary>
		/// Keys each row by the number in its first column; a later row with the same key replaces
		/// the earlier one.
		/// </summary>
		public static Dictionary<int, string[]> GetRows(Dictionary<int, string[]> table) {
			Dictionary<int, string[]> rows = new Dictionary<int, string[]>();
			foreach (string[] row in table.Values) {
				rows[ParseInt(row[0])] = row;
			}
			return rows;
		}

		/// <summary>
		/// Empty or unparsable text gives 0.
		/// </summary>
		public static int ParseInt(string text) {
			int value;
			return int.TryParse(text, out value) ? value : 0;
		}

		public static bool ParseBool(string text) {
			return text == "1" || String.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
