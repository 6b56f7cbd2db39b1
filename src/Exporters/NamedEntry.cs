namespace Exporters {
	/// <summary>
	/// A labelled phone entry: Label is the normalised label, Value the raw number.
	/// </summary>
	internal sealed class NamedEntry {
		public string Label;
		public string Value;

		public NamedEntry(string label, string value) {
			this.Label = label;
			this.Value = value;
		}
	}
}
