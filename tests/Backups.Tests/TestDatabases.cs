/*
 * Produces the bytes of SQLite database files for backup fixtures. Create runs SQL statements
 * against a new file and returns its contents. Each public builder pairs the CREATE TABLE
 * statements of one iOS database with multi-row INSERTs built by Rows. Row values derive from the
 * row number i, starting at 1, so tests can predict each phone number, text, time and coordinate.
 * The tests pass the returned arrays as file contents to BackupFixture.WriteIos4Backup.
 */
using System.IO;
using Mono.Data.Sqlite;

namespace Backups.Tests
{
    /// <summary>
    /// Builds the SQLite databases of a backup, with the iOS tables that the program reads, each
    /// holding the given number of rows.
    /// </summary>
    internal static class TestDatabases
    {
        public static byte[] Create(params string[] statements)
        {
            // A new folder per call keeps each database file apart from earlier ones.
            string path = Path.Combine(BackupFixture.NewFolder(), "test.db");
            using (SqliteConnection db = new SqliteConnection("Data Source=" + path + ";Version=3"))
            {
                db.Open();
                // Statements run in the given order, one command each, so tables exist before the
                // inserts that fill them. A failing statement throws, and no bytes are returned.
                foreach (string sql in statements)
                {
                    using (SqliteCommand command = db.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }
            // The file is read only after the using block has closed the connection, so the
            // returned bytes include every executed statement.
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Formats one tuple per row number from 1 to count and joins them with commas: Rows(2,
        /// "({0})") gives "(1), (2)". A count of 0 or less yields an empty string.
        /// </summary>
        static string Rows(int count, string format)
        {
            string sql = "";
            for (int i = 1; i <= count; i++)
            {
                sql += (sql.Length == 0 ? "" : ", ") + string.Format(format, i);
            }
            return sql;
        }

        /// <summary>
        /// Messages with +4420794600{i:d2}, Unix dates, text "Text {i}"; odd rows received (flags 2).
        /// </summary>
        public static byte[] Messages(int count)
        {
            // flags is 2 + (i + 1) % 2, so row 1 gets 2, row 2 gets 3 and row 3 gets 2. Dates are
            // one second apart, so row order matches date order.
            return Create("CREATE TABLE message (ROWID INTEGER PRIMARY KEY, address TEXT, date INTEGER, text TEXT, flags INTEGER)",
                "INSERT INTO message (address, date, text, flags) VALUES " + Rows(count, "('+4420794600{0:d2}', 1291161600 + {0}, 'Text {0}', 2 + ({0} + 1) % 2)"));
        }

        /// <summary>
        /// Calls with +4420794600{i:d2}, {i} minutes long; flags 4 has the success bit clear, which
        /// the program reads as incoming.
        /// </summary>
        public static byte[] Calls(int count)
        {
            // Every call shares the same date and flags 4, and the id column is left null.
            // Duration is 60 * i, so row 2 gets a 120-second call, shown as 00:02:00.
            return Create("CREATE TABLE call (ROWID INTEGER PRIMARY KEY, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER)",
                "INSERT INTO call (address, date, duration, flags) VALUES " + Rows(count, "('+4420794600{0:d2}', 1291161600, 60 * {0}, 4)"));
        }

        /// <summary>
        /// Contacts "First{i} Last{i}" with a mobile phone +4420794600{i:d2}, and contact {i}'s photo
        /// bytes {i, 1, 2}; contact 1 also has a home address and a URL.
        /// </summary>
        public static byte[] Contacts(int count)
        {
            // Label ids 1 and 2 and entry keys 1 to 5 refer to the implicit rowids of the label
            // and key rows in insert order. So multivalue 100's address gets Street, City, ZIP and
            // Country but no State, which is key 3. UIDs 100 and 101 belong to record 1 only, and
            // the phone rows inserted afterwards receive UIDs from 102 up. Organization names
            // carry literal double quotes.
            return Create("CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY, First TEXT, Last TEXT, Middle TEXT, Prefix TEXT, Suffix TEXT, Nickname TEXT, Organization TEXT, Department TEXT, Note TEXT, Birthday TEXT, JobTitle TEXT)",
                "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT)",
                "CREATE TABLE ABMultiValueLabel (value TEXT)",
                "CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT)",
                "CREATE TABLE ABMultiValueEntryKey (value TEXT)",
                "CREATE TABLE ABRecent (date INTEGER, name TEXT, property INTEGER, value TEXT)",
                "INSERT INTO ABMultiValueLabel (value) VALUES ('_$!<Mobile>!$_'), ('_$!<Home>!$_')",
                "INSERT INTO ABMultiValueEntryKey (value) VALUES ('Street'), ('City'), ('State'), ('ZIP'), ('Country')",
                "INSERT INTO ABMultiValue (UID, record_id, property, label, value) VALUES (100, 1, 5, 2, NULL), (101, 1, 22, NULL, 'http://example.com/1')",
                "INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (100, 1, '1 Main St'), (100, 2, 'London'), (100, 4, 'SW1A 1AA'), (100, 5, 'UK')",
                "INSERT INTO ABPerson (ROWID, First, Last, Organization, Birthday) VALUES " + Rows(count, "({0}, 'First{0}', 'Last{0}', 'Org \"{0}\"', '-31536000')"),
                "INSERT INTO ABMultiValue (record_id, property, label, value) VALUES " + Rows(count, "({0}, 3, 1, '+4420794600{0:d2}')"));
        }

        /// <summary>
        /// Row i's image comes from hex 0{i}0102, so contact 1 gets bytes 01 01 02. Above 9 the hex
        /// literal has an odd number of digits. crop_x stays null.
        /// </summary>
        public static byte[] ContactImages(int count)
        {
            return Create("CREATE TABLE ABFullSizeImage (record_id INTEGER, crop_x INTEGER, data BLOB)",
                "INSERT INTO ABFullSizeImage (record_id, data) VALUES " + Rows(count, "({0}, x'0{0}0102')"));
        }

        /// <summary>
        /// The iOS 4 event layout; event {i} "Meeting {i}" starts {i} days after 2010-12-01 (Apple seconds).
        /// </summary>
        public static byte[] Calendar(int count)
        {
            // Each event lasts 3600 seconds, from 312854400 + 86400 * i to 312858000 + 86400 * i,
            // so event 2 starts at 313027200. The Recurrence and EventExceptionDate tables are
            // created but left empty.
            return Create("CREATE TABLE Event (ROWID INTEGER PRIMARY KEY, summary TEXT, location TEXT, description TEXT, start_date INTEGER, end_date INTEGER, orig_event_id INTEGER, orig_start_date INTEGER, start_tz TEXT, all_day INTEGER, unique_identifier TEXT)",
                "CREATE TABLE Recurrence (ROWID INTEGER PRIMARY KEY, event_id INTEGER, frequency INTEGER, interval INTEGER, count INTEGER, end_date INTEGER)",
                "CREATE TABLE EventExceptionDate (ROWID INTEGER PRIMARY KEY, event_id INTEGER, date INTEGER)",
                "INSERT INTO Event (summary, location, description, start_date, end_date, orig_event_id, orig_start_date, start_tz, all_day, unique_identifier) VALUES "
                    + Rows(count, "('Meeting {0}', 'Room {0}', 'About {0}', 312854400 + 86400 * {0}, 312858000 + 86400 * {0}, 0, 0, '', 0, 'uid{0}')"));
        }

        /// <summary>
        /// Notes "Title {i}" created 2010-12-01 (Apple seconds), in the layout of version 4 or of older versions.
        /// </summary>
        public static byte[] Notes(int count, bool version4)
        {
            if (version4)
            {
                // ZNOTEBODY rows link to notes through ZOWNER, which equals the note's Z_PK i. The
                // creation time carries a half-second fraction.
                return Create("CREATE TABLE ZNOTE (Z_PK INTEGER PRIMARY KEY, ZCREATIONDATE TIMESTAMP, ZTITLE VARCHAR)",
                    "CREATE TABLE ZNOTEBODY (Z_PK INTEGER PRIMARY KEY, ZOWNER INTEGER, ZCONTENT VARCHAR)",
                    "INSERT INTO ZNOTE (Z_PK, ZCREATIONDATE, ZTITLE) VALUES " + Rows(count, "({0}, 312854400.5, 'Title {0}')"),
                    "INSERT INTO ZNOTEBODY (ZOWNER, ZCONTENT) VALUES " + Rows(count, "({0}, 'Body {0}')"));
            }
            // The Note table declares no ROWID column, but the insert sets SQLite's implicit rowid
            // to i, which note_bodies.note_id then matches.
            return Create("CREATE TABLE Note (creation_date INTEGER, title TEXT, summary TEXT)",
                "CREATE TABLE note_bodies (note_id INTEGER, data)",
                "INSERT INTO Note (ROWID, creation_date, title) VALUES " + Rows(count, "({0}, 312854400, 'Title {0}')"),
                "INSERT INTO note_bodies (note_id, data) VALUES " + Rows(count, "({0}, 'Body {0}')"));
        }

        /// <summary>
        /// GSM locations at latitude 51.{i}, CDMA ones at latitude -33.{i}; timestamps in Unix milliseconds.
        /// </summary>
        public static byte[] CellLocations(int count)
        {
            // Latitude is written as the literal 51.{i}, so row 1 gives 51.1 and row 2 gives 51.2.
            // Row 10 would give 51.10, which equals 51.1. The timestamp is the Unix seconds used
            // in the other builders times 1000, and MCC stays null.
            return Create("CREATE TABLE CellLocation (MCC INTEGER, Timestamp FLOAT, Latitude FLOAT, Longitude FLOAT)",
                "CREATE TABLE CdmaCellLocation (MCC INTEGER, Timestamp FLOAT, Latitude FLOAT, Longitude FLOAT)",
                "INSERT INTO CellLocation (Timestamp, Latitude, Longitude) VALUES " + Rows(count, "(1291161600000, 51.{0}, -0.125)"),
                "INSERT INTO CdmaCellLocation (Timestamp, Latitude, Longitude) VALUES " + Rows(count, "(1291161600000, -33.{0}, 151.25)"));
        }
    }
}
