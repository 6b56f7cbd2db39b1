using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using App.Backup;
using App.Data;
using Xunit;

namespace Backups.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// One backup is built on first use and shared by every test in the class, so the tests
        /// here must only read it.
        /// </summary>
        static readonly Lazy<string> Backup = new Lazy<string>(() =>
        {
            string folder = BackupFixture.NewFolder();
            BackupFixture.WriteIos4Backup(folder, new List<string[]>
            {
                new[] { "HomeDomain", "Library/SMS/sms.db" },
                new[] { "WirelessDomain", "Library/CallHistory/call_history.db" },
                new[] { "HomeDomain", "Library/AddressBook/AddressBook.sqlitedb" },
                new[] { "HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb" },
                new[] { "HomeDomain", "Library/Calendar/Calendar.sqlitedb" },
                new[] { "HomeDomain", "Library/Notes/notes.sqlite" },
                new[] { "RootDomain", "Library/Caches/locationd/consolidated.db" },
            }, new List<byte[]>
            {
                TestDatabases.Messages(6), TestDatabases.Calls(6), TestDatabases.Contacts(6), TestDatabases.ContactImages(6),
                TestDatabases.Calendar(6), TestDatabases.Notes(6, true), TestDatabases.CellLocations(6),
            }, null);
            return folder;
        });

        /// <summary>
        /// The export method is found by name, "Export" plus the given word, so renaming one on
        /// IosBackup breaks these tests at run time. Its exceptions arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        static string Export(IosBackup backup, string export, string extension, int limit)
        {
            string destination = Path.Combine(BackupFixture.NewFolder(), "export" + extension);
            typeof(IosBackup).GetMethod("Export" + export).Invoke(backup, new object[] { destination, limit });
            // Contact photos go into a folder, one file each, so their result is the joined list
            // of file paths.
            return export == "ContactPhotos" ? string.Join(",", Directory.GetFiles(destination)) : File.ReadAllText(destination);
        }

        /// <summary>
        /// Splitting into n pieces means n - 1 markers, e.g. "a,b,c" split on "," gives 3 pieces,
        /// so 2. Text without the marker counts 0.
        /// </summary>
        static int Count(string text, string marker)
        {
            return text.Split(new[] { marker }, StringSplitOptions.None).Length - 1;
        }

        /// <summary>
        /// Each marker must appear exactly once per exported entry, so that counting it counts
        /// entries. Contacts use the CSV-doubled quote of the organisation.
        /// </summary>
        [Theory]
        [InlineData("Messages", ".csv", "\"Text ", "\"+442079460001\",\"Me\",\"2010-12-01 00:00:01\",\"Text 1\"\n\"Me\",\"+442079460002\"")]
        [InlineData("CallHistory", ".csv", "+4420794600", "\"+442079460002\",\"Me\",\"2010-12-01 00:00:00\",\"00:02:00\"\n")]
        [InlineData("Contacts", ".csv", "Org \"\"", "\"\",\"First1\",\"\",\"Last1\",\"\",\"\",\"Org \"\"1\"\"\",\"\",\"\",\"\",")]
        [InlineData("ContactsVcf", ".vcf", "BEGIN:VCARD", "N;CHARSET=utf-8;ENCODING=QUOTED-PRINTABLE:Last1;First1;;;;\n")]
        [InlineData("ContactPhotos", "", ".jpg", "export/1.jpg")]
        [InlineData("CalendarItems", ".ics", "BEGIN:VEVENT", "DTSTART:20101202T000000Z\nDTEND:20101202T010000Z\n")]
        [InlineData("Events", ".csv", "\"Meeting ", "\"Meeting 1\",\"Room 1\",\"About 1\",\"2010-12-02 00:00:00\",\"2010-12-02 01:00:00\",\"\",\"false\",\"OneTime\"\n")]
        [InlineData("Notes", ".csv", "\"Title ", "\"2010-12-01 00:00:00\",\"Title 1\",\"Body 1\"\n")]
        [InlineData("CellLocations", ".csv", "51.", "2010-12-01 00:00:00,51.1,-0.125\n")]
        [InlineData("CellLocations", ".KML", "<Placemark>", "<coordinates>-0.125,51.1</coordinates>")]
        [InlineData("CdmaCellLocations", ".csv", "-33.", "2010-12-01 00:00:00,-33.1,151.25\n")]
        public void ExportWritesEveryEntryAndTheFreeLimitCutsToFour(string export, string extension, string marker, string content)
        {
            IosBackup backup = new IosBackup(Backup.Value);
            string all = Export(backup, export, extension, AppStartup.UnlimitedLimit);
            // Photo paths use the platform separator. Mapping it to '/' lets one expected string
            // hold on every platform.
            Assert.Contains(content, all.Replace(Path.DirectorySeparatorChar, '/'));
            Assert.Equal(6, Count(all, marker));
            // The backup holds six of each, so four entries shows the free limit cut the export
            // short.
            Assert.Equal(4, Count(Export(backup, export, extension, AppStartup.FreeRestoreLimit), marker));
        }

        [Fact]
        public void VCardPutsTheNameBirthdayAddressAndUrlInTheirFields()
        {
            // A limit of 1 exports only contact 1, the one with an address and a URL.
            string all = Export(new IosBackup(Backup.Value), "ContactsVcf", ".vcf", 1);
            // Unlike the CSV export, the vCard keeps the organisation's quotes undoubled.
            Assert.Contains("FN;CHARSET=utf-8;ENCODING=QUOTED-PRINTABLE: First1 Last1  (Org \"1\")\n", all);
            // The stored -31536000 Apple seconds is 365 days before 2001-01-01, and 2000 being a
            // leap year, that falls on 2000-01-02.
            Assert.Contains("BDAY:2000-01-02\n", all);
            Assert.Contains("ADR;CHARSET=utf-8;TYPE=HOME;ENCODING=QUOTED-PRINTABLE:;;1 Main St;London;;SW1A 1AA;UK\n", all);
            Assert.Contains("URL:http://example.com/1\n", all);
        }

        [Fact]
        public void CellLocationsAreReadTheSameUnderACommaDecimalCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German writes decimals with a comma. The export must still read and write 51.1 with
            // a point.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                IosBackup backup = new IosBackup(Backup.Value);
                Assert.Contains("2010-12-01 00:00:00,51.1,-0.125\n", Export(backup, "CellLocations", ".csv", 1));
                Assert.Contains("2010-12-01 00:00:00,-33.1,151.25\n", Export(backup, "CdmaCellLocations", ".csv", 1));
            }
            finally
            {
                // Tests run one at a time, so a culture left behind would change every later test.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ContactPhotoIsWrittenAsStored()
        {
            string folder = BackupFixture.NewFolder();
            new IosBackup(Backup.Value).ExportContactPhotos(folder, 1);
            // Contact 1's stored bytes 01 01 02 are no JPEG, but they must be written unchanged
            // under the .jpg name.
            Assert.Equal(new byte[] { 1, 1, 2 }, File.ReadAllBytes(Path.Combine(folder, "1.jpg")));
        }

        [Fact]
        public void CountsGiveTheRowCounts()
        {
            IosBackup backup = new IosBackup(Backup.Value);
            Assert.Equal(6, backup.GetMessageCount());
            Assert.Equal(6, backup.GetCallCount());
            Assert.Equal(6, backup.GetContactCount());
            Assert.Equal(6, backup.GetEventCount());
            Assert.Equal(6, backup.GetNoteCount());
            // GSM and CDMA tables hold six rows each, and the count adds both.
            Assert.Equal(12, backup.GetCellLocationCount());
        }

        [Fact]
        public void NotesOfAnOlderVersionAreReadFromTheOldTables()
        {
            string folder = BackupFixture.NewFolder();
            // Older backups keep notes in notes.db, with the Note and note_bodies tables in place
            // of ZNOTE.
            BackupFixture.WriteIos3Backup(folder, new List<string[]> { new[] { "HomeDomain", "Library/Notes/notes.db" } },
                new List<byte[]> { TestDatabases.Notes(6, false) });
            IosBackup backup = new IosBackup(folder);
            Assert.Equal(6, backup.GetNoteCount());
            string all = Export(backup, "Notes", ".csv", AppStartup.UnlimitedLimit);
            Assert.Contains("\"2010-12-01 00:00:00\",\"Title 1\",\"Body 1\"\n", all);
            Assert.Equal(4, Count(Export(backup, "Notes", ".csv", AppStartup.FreeRestoreLimit), "\"Title "));
        }

        [Fact]
        public void ParseSQLDateTimeReadsEachForm()
        {
            Assert.Equal(DateTime.MinValue, Database.ParseSQLDateTime(""));
            // 1291161600 counts seconds from 1970 and 312854400 counts seconds from 2001-01-01.
            // Both mean 2010-12-01, so the parser must tell the two apart.
            Assert.Equal(new DateTime(2010, 12, 1, 0, 0, 0, DateTimeKind.Utc), Database.ParseSQLDateTime("1291161600"));
            Assert.Equal(new DateTime(2010, 12, 1, 0, 0, 0, DateTimeKind.Utc), Database.ParseSQLDateTime("312854400"));
            // 366 days before 2001-01-01, with 2000 a leap year.
            Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc), Database.ParseSQLDateTime("-31622400"));
            DateTime birthday = new DateTime(1980, 5, 17);
            // Plain date text is read in the current culture, so it round-trips ToString.
            Assert.Equal(birthday, Database.ParseSQLDateTime(birthday.ToString()));
        }

        [Fact]
        public void AFileThatIsNotADatabaseIsCorruptAndCountsNothing()
        {
            string folder = BackupFixture.NewFolder();
            // 2048 zero bytes are not an SQLite file.
            BackupFixture.WriteIos4Backup(folder, new List<string[]> { new[] { "HomeDomain", "Library/SMS/sms.db" } },
                new List<byte[]> { new byte[2048] }, null);
            IosBackup backup = new IosBackup(folder);
            // Counting a corrupt database gives 0 rather than throwing, while exporting it throws.
            Assert.Equal(0, backup.GetMessageCount());
            Exception e = Assert.Throws<System.Reflection.TargetInvocationException>(() => Export(backup, "Messages", ".csv", 4));
            Assert.IsType<DatabaseCorruptException>(e.InnerException);
        }
    }
}
