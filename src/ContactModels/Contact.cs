/*
 * Models address-book contacts, loads them from an address-book database and writes them as CSV or
 * vCard text. ReadContacts builds one Contact per person row and fills its phone, email, URL, tag
 * and address lists from labelled multi-value rows. It then adds one bare Contact per
 * recent-contact row. BuildContactsCsv flattens each contact into one row, picking phones by label
 * and taking only the first URL, email and address, while BuildVCards writes every list entry.
 * HasPhoneNumber compares numbers by their normalised last seven characters.
 */
namespace ContactModels {
	using System;
	using System.Collections.Generic;
	using App.Backup;
	using App.Data;
	using App.Export;
	using Backups;
	using Exporters;

	/// <summary>
	/// Plain record with public fields; the list fields start empty and are filled by ContactReader
	/// after construction.
	/// </summary>
	internal sealed class Contact {

		public string Prefix;
		public string FirstName;
		public string MiddleName;
		public string LastName;
		public string Suffix;
		public string Nickname;
		public string Organization;
		public string Department;
		public string JobTitle;
		public string Note;
		/// <summary>
		/// Kept as text: ReadContacts stores a parsed date's ToString output here, and BuildVCards
		/// parses it again to write BDAY.
		/// </summary>
		public string Birthday;

		public List<EmailAddress> Emails = new List<EmailAddress>();
		public List<NamedEntry> Phones = new List<NamedEntry>();
		public List<UrlEntry> Urls = new List<UrlEntry>();
		public List<PostalAddress> Addresses = new List<PostalAddress>();
		public List<ContactTag> Tags = new List<ContactTag>();

		public Contact(string prefix, String first, string middle, string last, string suffix, string nickname, string organization, string department, string title, string note, string birthday) {
			this.Prefix = prefix;
			this.FirstName = first;
			this.MiddleName = middle;
			this.LastName = last;
			this.Suffix = suffix;
			this.Nickname = nickname;
			this.Organization = organization;
			this.Department = department;
			this.JobTitle = title;
			this.Note = note;
			this.Birthday = birthday;
		}
		/// <summary>
		/// A non-empty nickname wins outright. Otherwise prefix, first name, last name and suffix
		/// are joined with single spaces, followed by the organisation in parentheses, and the
		/// middle name is left out. Empty parts leave extra spaces, so first name Ann and last name
		/// Lee with all else empty give " Ann Lee  ()".
		/// </summary>
		public override string ToString() {
			if (StringAndFileHelpers.ToStringOrEmpty(this.Nickname).Length > 0) {
				return this.Nickname;
			}
			return String.Format("{0} {1} {2} {3} ({4})", this.Prefix, this.FirstName, this.LastName, this.Suffix, this.Organization);
		}
		/// <summary>
		/// Returns the first phone whose label equals key exactly, case included, or null when none
		/// does; ReadContacts lowercases labels, so lowercase keys such as mobile match.
		/// </summary>
		public string GetPhoneNumber(string key) {
			foreach (NamedEntry phone in this.Phones) {
				if (phone.Label == key) {
					return phone.Value;
				}
			}
			return null;
		}
		/// <summary>
		/// The first address counts as primary; null when there is none, which the CSV writer
		/// checks before reading any fields.
		/// </summary>
		public PostalAddress GetPrimaryAddress() {
			if (this.Addresses.Count == 0) { return null; }
			return this.Addresses[0];
		}
		/// <summary>
		/// Compares normalised forms, so two numbers match when their last seven digits agree even
		/// if the country code or punctuation differs; c must not be null.
		/// </summary>
		public bool HasPhoneNumber(string c) {
			string key = NormalizePhoneNumber(c);
			foreach (NamedEntry match in this.Phones) {
				if (key.Equals(NormalizePhoneNumber(match.Value))) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches every character that is neither a digit nor a plus sign.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex phoneRegex = new System.Text.RegularExpressions.Regex(@"[^0-9+]");
		public static string NormalizePhoneNumber(string c) {
			string result = Contact.phoneRegex.Replace(c, "");
			// A leading 00 becomes +, so "0044 1234 567890" turns into +441234567890. The cut to
			// the last seven characters below, giving 4567890, then discards the plus whenever
			// seven or more characters remain.
			if (result.StartsWith("00")) {
				result = "+" + result.Substring(2, result.Length - 2);
			}
			// Shorter results, such as +12 or 5551, are returned whole.
			if (result.Length >= 7) {
				return result.Substring(result.Length - 7, 7);
			}
			return result;
		}
	}
}

namespace ContactModels {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using App.Backup;
	using App.Data;
	using App.Export;
	using Backups;
	using Exporters;

	/// <summary>
	/// Reads contacts with one query for people, one per person for multi-value rows, one per
	/// address for its entries and one for recent entries, and writes them as CSV or vCards.
	/// </summary>
	internal static class ContactReader {

		public static Contact[] ReadContacts(string databasePath) {
			List<Contact> contacts = new List<Contact>();

			Dictionary<int, string[]> personRows = Database.GetTable(databasePath, "SELECT ROWID, prefix, first, middle, last, suffix, nickname, organization, department, jobtitle, note, birthday FROM abperson", true);
			
			foreach (string[] personRow in personRows.Values) {

				int rowId = int.Parse(personRow[0]);
				Contact contact = new Contact(personRow[1], personRow[2], personRow[3], personRow[4], personRow[5], personRow[6], personRow[7], personRow[8], personRow[9], personRow[10], "");
				// A null or empty birthday keeps the empty string, because appending "" turns null
				// into ""; otherwise the parsed date is stored as DateTime.ToString text, whose
				// format depends on the current culture.
				if ((personRow[11] + "").Length > 0) {
					contact.Birthday = Database.ParseSQLDateTime(personRow[11]).ToString();
				}

				// The label text comes from a LEFT OUTER JOIN on the row's label id, and property,
				// column 2, decides which list the value joins.
				Dictionary<int, string[]> multiValueRows = Database.GetTable(databasePath, "SELECT abmv.value, abmvl.value, property, abmv.uid FROM abmultivalue abmv "
					+ "LEFT OUTER JOIN abmultivaluelabel abmvl ON abmvl.ROWID = label WHERE record_id = " + rowId, true);

				foreach (string[] multiValueRow in multiValueRows.Values) {
					// Strips the _$!< and >!$_ wrappers and lowercases, so _$!<Mobile>!$_ becomes
					// mobile, the form the CSV phone columns look for.
					string label = multiValueRow[1].Replace("_$!<", "").Replace(">!$_", "").ToLower();

					switch (multiValueRow[2]) {
						case "3":
							contact.Phones.Add(new NamedEntry(label, multiValueRow[0]));
							break;
						case "4":
							contact.Emails.Add(new EmailAddress(label, multiValueRow[0]));
							break;
						// An address's parts live in separate entry rows reached through the
						// multi-value uid; a row without a uid adds no address.
						case "5": {
								if ((multiValueRow[3] + "").Length == 0) {
									break;
								}
								int uid = Convert.ToInt32(multiValueRow[3]);
								contact.Addresses.Add(ReadAddress(label, uid, databasePath));
								break;
							}
						case "16":
							contact.Tags.Add(new ContactTag(label, multiValueRow[0]));
							break;
						case "22":
							contact.Urls.Add(new UrlEntry(label, multiValueRow[0]));
							break;
						// Unknown properties are logged to the console and kept as tags, so their
						// values still reach the exports.
						default:
							Console.WriteLine(String.Format("Unhandled contact type #{0} with key \"{1}\" found, dumping into tags: {2}", multiValueRow[2], label, multiValueRow[0]));
							contact.Tags.Add(new ContactTag(label, multiValueRow[0]));
							break;
					}
				}
				contacts.Add(contact);
			}

			{
				// Each recent entry becomes a separate contact whose only name is LastName; it is
				// not merged with the people read above, so one person can appear twice.
				Dictionary<int, string[]> recentRows = Database.GetTable(databasePath, "SELECT ROWID, date, name, property, value FROM abrecent", true);
				foreach (string[] recentRow in recentRows.Values) {
					int rowId = int.Parse(recentRow[0]);
					string name = recentRow[2];
					string property = recentRow[3];
					string value = recentRow[4];
					Contact contact = new Contact("", "", "", name, "", "", "", "", "", "", "");
					// Property 3 gives a phone and 4 an email, each labelled with the name; for
					// any other property the contact is still added, with no entries.
					switch (property) {
						case "3":
							contact.Phones.Add(new NamedEntry(name, value));
							break;
						case "4":
							contact.Emails.Add(new EmailAddress(name, value));
							break;
						default:
							break;
					}
					contacts.Add(contact);
				}
			}
			return contacts.ToArray();
		}

		/// <summary>
		/// Builds one PostalAddress from the entry rows whose parent_id is uniqueId. Keys are
		/// matched after lowercasing, unknown keys are ignored, and a repeated key keeps the last
		/// value enumerated.
		/// </summary>
		private static PostalAddress ReadAddress(string kind, int uniqueId, string path) {
			Dictionary<int, string[]> multiValueEntryRows = Database.GetTable(path, "SELECT abmve.value, abmvek.value, key FROM abmultivalueentry abmve "
					+ "LEFT OUTER JOIN abmultivalueentrykey abmvek ON abmvek.ROWID = key WHERE parent_id = " + uniqueId + " ORDER BY key ASC", true);

			PostalAddress address = new PostalAddress();
			address.Kind = kind;

			foreach (string[] multiValueEntryRow in multiValueEntryRows.Values) {
				string entryKey = multiValueEntryRow[1].ToLower();

				if (entryKey == "street") {
					address.Street = multiValueEntryRow[0];
				} else if (entryKey == "state") {
					address.State = multiValueEntryRow[0];
				} else if (entryKey == "city") {
					address.City = multiValueEntryRow[0];
				} else if (entryKey == "country") {
					address.Country = multiValueEntryRow[0];
				} else if (entryKey == "countrycode") {
					address.CountryCode = multiValueEntryRow[0];
				} else if (entryKey == "zip") {
					address.Zip = multiValueEntryRow[0];
				}
			}
			return address;
		}

		/// <summary>
		/// Writes a 28-column header and one row per contact with its fields in the same order.
		/// </summary>
		public static string BuildContactsCsv(Contact[] contacts) {
			StringBuilder result = new StringBuilder();
			result.Append("\"Title\",\"FirstName\",\"MiddleName\",\"LastName\",\"Suffix\",\"Nickname\",\"Company\",\"Department\",\"JobTitle\",\"Note\",\"Birthday\",");
			result.Append("\"WorkPhone\",\"WorkFax\",\"MobilePhone\",\"HomePhone\",\"OtherPhone\",\"SpousePhone\",\"MainPhone\",\"Pager\",\"Url\",\"Tag\",\"E-mail Address\",");
			result.Append("\"Street\",\"City\",\"State\",\"Zip\",\"Country\",\"CountryCode\"\n");
			foreach (Contact contact in contacts) {
				Database.AppendQuotedString(result, contact.Prefix);
				Database.AppendQuotedString(result, contact.FirstName);
				Database.AppendQuotedString(result, contact.MiddleName);
				Database.AppendQuotedString(result, contact.LastName);
				Database.AppendQuotedString(result, contact.Suffix);
				Database.AppendQuotedString(result, contact.Nickname);
				Database.AppendQuotedString(result, contact.Organization);
				Database.AppendQuotedString(result, contact.Department);
				Database.AppendQuotedString(result, contact.JobTitle);
				Database.AppendQuotedString(result, contact.Note);
				Database.AppendQuotedString(result, contact.Birthday);

				// Each phone column takes the first phone whose label is exactly this text; phones
				// with any other label do not appear in the CSV.
				Database.AppendQuotedString(result, contact.GetPhoneNumber("work"));
				Database.AppendQuotedString(result, contact.GetPhoneNumber("workfax"));
				Database.AppendQuotedString(result, contact.GetPhoneNumber("mobile"));
				Database.AppendQuotedString(result, contact.GetPhoneNumber("home"));
				Database.AppendQuotedString(result, contact.GetPhoneNumber("other"));
				Database.AppendQuotedString(result, contact.GetPhoneNumber("spouse"));
				Database.AppendQuotedString(result, contact.GetPhoneNumber("main"));
				Database.AppendQuotedString(result, contact.GetPhoneNumber("pager"));

				// Only the first URL and the first email are exported; tag values are joined with
				// commas into one field, so tags a and b give a,b.
				string websiteString = contact.Urls.Count == 0 ? null : contact.Urls[0].Value;
				Database.AppendQuotedString(result, websiteString);
				string[] tagArray = new String[contact.Tags.Count];
				int counter = 0;
				foreach (ContactTag tag in contact.Tags) {
					tagArray[counter++] = tag.Value;
				}
				Database.AppendQuotedString(result, StringAndFileHelpers.JoinStrings(tagArray, ","));
				Database.AppendQuotedString(result, contact.Emails.Count == 0 ? null : contact.Emails[0].Address);

				PostalAddress address = contact.GetPrimaryAddress();
				Database.AppendQuotedString(result, address == null ? null : address.Street);
				Database.AppendQuotedString(result, address == null ? null : address.City);
				Database.AppendQuotedString(result, address == null ? null : address.State);
				Database.AppendQuotedString(result, address == null ? null : address.Zip);
				Database.AppendQuotedString(result, address == null ? null : address.Country);
				Database.AppendQuotedString(result, address == null ? null : address.CountryCode);

				// Swaps the row's final character, the last one appended, for a newline; the
				// header already ends in one.
				if (result.Length > 0) {
					result.Remove(result.Length - 1, 1).Append('\n');
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Gives the same text as BuildVCards for a one-element array.
		/// </summary>
		public static string ExportVCard(Contact contact) {
			Contact[] contactArray = { contact };
			return BuildVCards(contactArray);
		}

		/// <summary>
		/// Writes one version 3.0 card per contact; text properties go through VCardText.Encode,
		/// and every address, email, phone and URL gets its own line.
		/// </summary>
		public static string BuildVCards(Contact[] contacts) {
			StringBuilder result = new StringBuilder();
			foreach (Contact contact in contacts) {
				result.Append("BEGIN:VCARD\nVERSION:3.0\n");
				// FN is the formatted name of ToString, which a non-empty nickname replaces.
				result.AppendFormat("FN;CHARSET=utf-8;{0:s}\n", VCardText.Encode(contact.ToString()));

				// N lists last name, first name, middle name, prefix and suffix, with a trailing
				// semicolon, before encoding.
				result.AppendFormat("N;CHARSET=utf-8;{0:s}\n", VCardText.Encode(String.Format("{0};{1};{2};{3};{4};", contact.LastName, contact.FirstName, contact.MiddleName, contact.Prefix, contact.Suffix)));

				result.AppendFormat("TITLE;CHARSET=utf-8;{0:s}\n", VCardText.Encode(contact.JobTitle));

				// BDAY is written only for a non-empty birthday, parsed again and formatted as
				// year-month-day.
				if (StringAndFileHelpers.ToStringOrEmpty(contact.Birthday).Length > 0) {
					result.AppendFormat("BDAY:{0:yyyy-MM-dd}\n", Database.ParseSQLDateTime(contact.Birthday));
				}

				foreach (PostalAddress address in contact.Addresses) {
					// Street, city, state, zip and country fill the third to seventh ADR
					// components; the first two stay empty and the country code is not written.
					result.AppendFormat("ADR;CHARSET=utf-8;TYPE={0};{1:s}\n", VCardText.Canonicalise(address.Kind).ToUpper(), VCardText.Encode(String.Format(";;{0};{1};{2};{3};{4}", address.Street, address.City, address.State, address.Zip, address.Country)));
				}

				foreach (EmailAddress email in contact.Emails) {
					// An email without a label gets only the INTERNET type.
					if (StringAndFileHelpers.ToStringOrEmpty(email.Label).Length == 0) {
						result.AppendFormat("EMAIL;TYPE=INTERNET:{0}\n", email.Address);
					} else {
						result.AppendFormat("EMAIL;TYPE=INTERNET;TYPE={0}:{1}\n", VCardText.Canonicalise(email.Label).ToUpper(), email.Address);
					}
				}

				// Only the first phone whose type ends up CELL keeps it; with two labels that both
				// contain MOBIL after canonicalising, the first is written as CELL and the second
				// as HOME.
				bool cellUsed = false;
				foreach (NamedEntry phone in contact.Phones) {
					string kind = VCardText.Canonicalise(phone.Label).ToUpper();
					if (kind.IndexOf("MOBIL") >= 0) {
						kind = "CELL";
					}
					if (kind == "CELL") {
						if (cellUsed) {
							kind = "HOME";
						} else {
							cellUsed = true;
						}
					}
					result.AppendFormat("TEL;TYPE={0}:{1}\n", kind, phone.Value);
				}

				foreach (UrlEntry url in contact.Urls) {
					result.AppendFormat("URL:{0}\n", url.Value);
				}

				// ORG and NOTE are written even when they are empty.
				result.AppendFormat("ORG;CHARSET=utf-8;{0:s}\n", VCardText.Encode(contact.Organization));
				result.AppendFormat("NOTE;CHARSET=utf-8;{0:s}\n", VCardText.Encode(contact.Note));
				result.Append("END:VCARD\n");
			}
			return result.ToString();
		}
	}
}
