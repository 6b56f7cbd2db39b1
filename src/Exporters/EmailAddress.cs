/*
 * Pairs a label with an email address for the vCard and CSV writers.
 */
namespace Exporters {
	internal sealed class EmailAddress {
		public string Label;
		public string Address;

		public EmailAddress(string k, string v) {
			this.Label = k;
			this.Address = v;
		}
	}
}
