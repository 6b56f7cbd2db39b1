namespace Exporters {
	/// <summary>
	/// A postal address: Kind is the normalised label, the rest the address parts as stored.
	/// </summary>
	internal sealed class PostalAddress {
		public string Kind;
		public string Street;
		public string City;
		public string State;
		public string Zip;
		public string Country;
		public string CountryCode;
	}
}
