namespace Exporters {
	/// <summary>
	/// A labelled URL entry: Label is the normalised label, Value the address.
	/// </summary>
	internal sealed class UrlEntry {
		public string Label;
		public string Value;

		public UrlEntry(string label, string value) {
			this.Label = label;
			this.Value = value;
		}
	}
}
