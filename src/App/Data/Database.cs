using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using App.Backup;
using Mono.Data.Sqlite;

namespace App.Data
{
    /// <summary>
    /// Reads the backup's SQLite databases as text tables, and writes the values that the exports
    /// put into CSV text.
    /// </summary>
    static class Database
    {
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly DateTime AppleEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Runs the query and returns its rows keyed 0, 1, 2... in the order SQLite gives them, each
        /// cell as text: NULL as "", numbers in the invariant culture, a BLOB as base64.
        /// </summary>
        public static Dictionary<int, string[]> GetTable(string path, string sql, bool readOnly)
        {
            return RunQuery(path, sql, readOnly, null);
        }

        /// <summary>
        /// Queries the backup file through a temp copy.
        /// </summary>
        public static Dictionary<int, string[]> GetExtractedTable(BackupFile file, object keyBag, string sql, bool readOnly)
        {
            return ReadExtracted(file, keyBag, temp => GetTable(temp, sql, readOnly));
        }

        /// <summary>
        /// Extracts the backup file into a temp file, reads it, and always deletes the temp file.
        /// </summary>
        public static T ReadExtracted<T>(BackupFile file, object keyBag, Func<string, T> read)
        {
            string temp = Path.Combine(Path.GetTempPath(), string.Concat(Guid.NewGuid(), ".tmp"));
            try
            {
                file.ExtractTo(temp, keyBag);
                return read(temp);
            }
            finally
            {
                File.Delete(temp);
            }
        }

        /// <summary>
        /// Tells whether the database has a table of that name.
        /// </summary>
        public static bool ContainsMatch(string path, string name)
        {
            return RunQuery(path, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE", true, name)[0][0] != "0";
        }

        private static Dictionary<int, string[]> RunQuery(string path, string sql, bool readOnly, string name)
        {
            Dictionary<int, string[]> rows = new Dictionary<int, string[]>();
            // FailIfMissing keeps a missing file from being created as an empty database.
            string connection = string.Format("Data Source={0};Version=3;FailIfMissing=True;Read Only={1}", path, readOnly);
            try
            {
                using (SqliteConnection db = new SqliteConnection(connection))
                {
                    db.Open();
                    using (SqliteCommand command = db.CreateCommand())
                    {
                        command.CommandText = sql;
                        if (name != null)
                        {
                            command.Parameters.Add(new SqliteParameter("@name", name));
                        }
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string[] row = new string[reader.FieldCount];
                                for (int i = 0; i < row.Length; i++)
                                {
                                    row[i] = ReadCell(reader, i);
                                }
                                rows.Add(rows.Count, row);
                            }
                        }
                    }
                }
            }
            catch (SqliteException e)
            {
                string message = e.Message.ToLowerInvariant();
                if (message.Contains("not a database") || message.Contains("corrupt"))
                {
                    throw new DatabaseCorruptException(path + " is not a readable database", e);
                }
                throw;
            }
            return rows;
        }

        /// <summary>
        /// The provider converts a value by its column's declared type (a TIMESTAMP holding a
        /// number throws, a REAL comes back as a float), so each storage class is asked for in turn:
        /// each getter refuses the other classes.
        /// </summary>
        private static string ReadCell(SqliteDataReader reader, int column)
        {
            if (reader.IsDBNull(column))
            {
                return "";
            }
            try
            {
                return reader.GetInt64(column).ToString(CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
            }
            try
            {
                return reader.GetDouble(column).ToString("R", CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
            }
            try
            {
                byte[] data = new byte[reader.GetBytes(column, 0, null, 0, 0)];
                reader.GetBytes(column, 0, data, 0, data.Length);
                return Convert.ToBase64String(data);
            }
            catch (InvalidCastException)
            {
            }
            return reader.GetString(column);
        }

        /// <summary>
        /// A number of at least 978307200 (2001-01-01) is Unix seconds, a smaller one seconds since
        /// 2001-01-01 UTC, Apple's reference date; other text is parsed as a date, which takes back
        /// the Birthday text that ContactReader stores. "" gives DateTime.MinValue.
        /// </summary>
        public static DateTime ParseSQLDateTime(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DateTime.MinValue;
            }
            double seconds;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                return seconds >= 978307200 ? UnixEpoch.AddSeconds(seconds) : AppleEpoch.AddSeconds(seconds);
            }
            return DateTime.Parse(text);
        }

        public static DateTime PosixTimeMsToDateTime(string text)
        {
            return UnixEpoch.AddMilliseconds(double.Parse(text, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each Append writes one value and ends with the one ',' that the builders swap for a
        /// newline at the end of a row.
        /// </summary>
        public static void AppendQuotedString(StringBuilder sb, string text)
        {
            sb.Append('"').Append((text ?? "").Replace("\"", "\"\"")).Append("\",");
        }

        public static void AppendQuotedDateTime(StringBuilder sb, DateTime time)
        {
            AppendQuotedString(sb, time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public static void AppendQuotedTimeSpan(StringBuilder sb, TimeSpan span)
        {
            AppendQuotedString(sb, span.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture));
        }

        public static void AppendDateTime(StringBuilder sb, DateTime time)
        {
            AppendData(sb, time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public static void AppendData(StringBuilder sb, string text)
        {
            sb.Append(text).Append(',');
        }
    }
}
