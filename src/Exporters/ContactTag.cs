namespace Exporters {
	/// <summary>
	/// Any other labelled value of a contact, kept as a tag.
	/// </summary>
	internal sealed class ContactTag {
		public string Label;
		public string Value;

		public ContactTag(string label, string value) {
			this.Label = label;
			this.Value = value;
		}
	}
}
