namespace Exporters {
	using System.Text; // StringBuilder, Encoding

	/// <summary>
	/// Encodes vCard values and labels.
	/// </summary>
	internal static class VCardText {

		/// <summary>
		/// Returns the ENCODING parameter and the UTF-8 bytes of the text as quoted-printable: the
		/// callers write it straight after "CHARSET=utf-8;".
		/// </summary>
		public static string Encode(string text) {
			StringBuilder result = new StringBuilder("ENCODING=QUOTED-PRINTABLE:");
			foreach (byte b in Encoding.UTF8.GetBytes(text ?? "")) {
				if (b >= 0x20 && b <= 0x7E && b != (byte)'=') {
					result.Append((char)b);
				} else {
					result.Append('=').Append(b.ToString("X2"));
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Keeps only the letters and digits of a label.
		/// </summary>
		public static string Canonicalise(string label) {
			StringBuilder result = new StringBuilder();
			foreach (char c in label ?? "") {
				if (char.IsLetterOrDigit(c)) {
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
