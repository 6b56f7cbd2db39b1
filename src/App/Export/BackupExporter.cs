using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Data;
using ContactModels;
using CalendarExport;
using Exporters;

namespace App.Export
{
    /// <summary>
    /// Writes each export of a database file. The limit is the most entries an export writes
    /// (FormMain passes the unlimited or the free count); entries are cut in database order.
    /// </summary>
    static class BackupExporter
    {
        /// <summary>
        /// Messages as CSV.
        /// </summary>
        public static void ExportMessages(string destination, string db, int limit)
        {
            Write(destination, MessageExporter.BuildMessagesCsv(Limit(MessageExporter.ReadMessages(db), limit)));
        }

        /// <summary>
        /// Calendar events as CSV.
        /// </summary>
        public static void ExportEvents(string destination, string db, int limit)
        {
            Write(destination, CalendarFormat.BuildEventsCsv(Limit(CalendarFormat.ReadEvents(db), limit)));
        }

        /// <summary>
        /// GSM cell locations, as KML for a .kml destination and as CSV otherwise.
        /// </summary>
        public static void ExportCellLocations(string destination, string db, int limit)
        {
            WriteLocations(destination, Limit(LocationExporter.ReadCellLocations(db), limit));
        }

        /// <summary>
        /// CDMA cell locations, as KML for a .kml destination and as CSV otherwise.
        /// </summary>
        public static void ExportCdmaCellLocations(string destination, string db, int limit)
        {
            WriteLocations(destination, Limit(LocationExporter.ReadCdmaLocations(db), limit));
        }

        /// <summary>
        /// Calendar events as iCalendar.
        /// </summary>
        public static void ExportCalendarItems(string destination, string db, int limit)
        {
            Write(destination, CalendarFormat.BuildCalendar(Limit(CalendarFormat.ReadEvents(db), limit)));
        }

        /// <summary>
        /// Notes as CSV, read from the table layout of the version, as GetNoteCount does.
        /// </summary>
        public static void ExportNotes(string destination, string db, string productVersion, int limit)
        {
            Dictionary<int, string[]> rows = Database.GetTable(db, productVersion[0] >= '4'
                ? "SELECT ZNOTE.ZCREATIONDATE, ZNOTE.ZTITLE, ZNOTEBODY.ZCONTENT FROM ZNOTE LEFT OUTER JOIN ZNOTEBODY ON ZNOTEBODY.ZOWNER = ZNOTE.Z_PK"
                : "SELECT note.creation_date, note.title, note_bodies.data FROM note LEFT OUTER JOIN note_bodies ON note_bodies.note_id = note.ROWID", true);
            StringBuilder result = new StringBuilder();
            result.Append("\"Created\",\"Title\",\"Body\"\n");
            foreach (string[] row in Limit(new List<string[]>(rows.Values).ToArray(), limit))
            {
                Database.AppendQuotedDateTime(result, Database.ParseSQLDateTime(row[0]));
                Database.AppendQuotedString(result, row[1]);
                Database.AppendQuotedString(result, row[2]);
                result.Remove(result.Length - 1, 1).Append('\n');
            }
            Write(destination, result.ToString());
        }

        /// <summary>
        /// Contacts as vCards.
        /// </summary>
        public static void ExportContactsVcf(string destination, string db, int limit)
        {
            Write(destination, ContactReader.BuildVCards(Limit(ContactReader.ReadContacts(db), limit)));
        }

        /// <summary>
        /// Contacts as CSV.
        /// </summary>
        public static void ExportContacts(string destination, string db, int limit)
        {
            Write(destination, ContactReader.BuildContactsCsv(Limit(ContactReader.ReadContacts(db), limit)));
        }

        /// <summary>
        /// Contact photos into the destination folder, one record_id.jpg each; a name already
        /// taken gets a number, so nothing is overwritten.
        /// </summary>
        public static void ExportContactPhotos(string destination, string db, int limit)
        {
            Directory.CreateDirectory(destination);
            Dictionary<int, string[]> rows = Database.GetTable(db, "SELECT record_id, data FROM ABFullSizeImage", true);
            foreach (string[] row in Limit(new List<string[]>(rows.Values).ToArray(), limit))
            {
                string path = StringAndFileHelpers.GetUniqueFilePath(Path.Combine(destination, row[0] + ".jpg"));
                File.WriteAllBytes(path, Convert.FromBase64String(row[1]));
            }
        }

        /// <summary>
        /// Call history as CSV.
        /// </summary>
        public static void ExportCallHistory(string destination, string db, int limit)
        {
            Write(destination, CallExporter.BuildCallsCsv(Limit(CallExporter.ReadCalls(db), limit)));
        }

        private static void WriteLocations(string destination, LocationPoint[] points)
        {
            bool kml = destination.EndsWith(".kml", StringComparison.OrdinalIgnoreCase);
            Write(destination, kml ? LocationExporter.ToKml(points) : LocationExporter.ToCsv(points));
        }

        private static T[] Limit<T>(T[] entries, int limit)
        {
            if (entries.Length <= limit)
            {
                return entries;
            }
            T[] kept = new T[limit];
            Array.Copy(entries, kept, limit);
            return kept;
        }

        private static void Write(string destination, string text)
        {
            File.WriteAllText(destination, text, StringAndFileHelpers.Utf8Encoding);
        }
    }
}
