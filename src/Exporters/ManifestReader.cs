/*
 * Reads a backup's Manifest.mbdb file and returns a BackupFile for each regular file it lists.
 * ReadManifest opens the file and CreateFileListFromMbdbData checks the four-byte signature. It
 * then skips the header and reads records one after another until the stream ends. Strings in each
 * record carry a two-byte length prefix and are decoded as UTF-8, as ASCII, or as hex. Numbers
 * come from BigEndianReader, and every field is consumed in file order so the next record starts
 * at the right byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Backup;
using App.Export;
using App.Plist.Binary;

namespace Exporters
{
    /// <summary>
    /// Handles the parsing of the iPhone backup file stating where actual backup files are, and what has been backed up.
    /// </summary>
    static class ManifestReader
    {
        /// <summary>
        /// Shared, read-only base time; AddSeconds returns a new value and leaves this field
        /// unchanged.
        /// </summary>
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The four ASCII bytes "mbdb". Their length also sets where records begin.
        /// </summary>
        static readonly byte[] SignatureExpected = { (byte)'m', (byte)'b', (byte)'d', (byte)'b' };

        /// <summary>
        /// Reads from the current position, so it must run before the stream is moved past the
        /// start.
        /// </summary>
        private static bool IsValidMbdb(Stream stream)
        {
            byte[] signatureRead = new byte[4];
            stream.Read(signatureRead, 0, 4);

            return StringAndFileHelpers.IndexOfBytesFrom(signatureRead, SignatureExpected, 0) == 0;
        }

        public static bool ManifestExists(string folder)
        {
            return File.Exists(string.Format("{0}{1}{2}", folder, Path.DirectorySeparatorChar, "Manifest.mbdb"));
        }

        /// <summary>
        /// The using block disposes the stream once the list is built, or when an exception leaves
        /// the block.
        /// </summary>
        public static BackupFile[] ReadManifest(string folder, object keyBag)
        {
            using (Stream mbdbStream = new FileStream(string.Format("{0}{1}{2}", folder, Path.DirectorySeparatorChar, "Manifest.mbdb"), FileMode.Open, FileAccess.Read))
            {
                return CreateFileListFromMbdbData(folder, mbdbStream, keyBag);
            }
        }

        /// <summary>
        /// Example: prefix bytes 0x00 0x05 give length 5, and the next five bytes are returned. A
        /// prefix of 0xFF 0xFF means no value and yields null.
        /// </summary>
        static byte[] DecodeMbdbString(Stream stream)
        {
            int o1 = stream.ReadByte(), o2 = stream.ReadByte();

            if (o1 == 0xFF && o2 == 0xFF) return null;
            // At end of stream ReadByte returns -1, giving a negative length, and allocating that
            // array throws.
            int length = checked(o1 * 256 + o2);

            byte[] str = new byte[length];
            stream.Read(str, 0, str.Length);

            return str;
        }

        static string DecodeMbdbStringToUtf8String(Stream stream)
        {
            byte[] str = DecodeMbdbString(stream);

            if (str == null)
            {
                return "";
            }

            // FormC composes characters, so a base letter followed by a combining accent becomes
            // one character.
            return Encoding.UTF8.GetString(str, 0, str.Length).Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Example: bytes 0x41 0x42 give "AB"; any byte below 0x20 or at or above 0x80 sends the
        /// whole value through BytesToHex instead.
        /// </summary>
        static string DecodeMbdbStringToAsciiString(Stream stream)
        {
            byte[] str = DecodeMbdbString(stream);

            if (str == null)
            {
                return "";
            }

            int i = 0;
            while (i < str.Length)
            {
                if (str[i] < 0x20 || str[i] >= 0x80) break;
                ++i;
            }

            if (i != str.Length) // there was a non-printable character, so return the bytes as hex
                return StringAndFileHelpers.BytesToHex(str);
            else
                return Encoding.ASCII.GetString(str, 0, str.Length);
        }

        private static BackupFile[] CreateFileListFromMbdbData(string folder, Stream mbdbStream, object keyBag)
        {
            if (!IsValidMbdb(mbdbStream))
                throw new ManifestException("Not a valid Mbdb");

            List<BackupFile> fileInfoList = new List<BackupFile>();

            // Puts the position at offset 6: the four signature bytes plus two more header bytes.
            mbdbStream.Position = SignatureExpected.Length + 2; // Go past the header

            try
            {
                while (mbdbStream.Position < mbdbStream.Length)
                {
                    string domain_string = DecodeMbdbStringToUtf8String(mbdbStream);
                    string filename_string = DecodeMbdbStringToUtf8String(mbdbStream);
                    string linktarget_string = DecodeMbdbStringToUtf8String(mbdbStream);

                    string hashstr = DecodeMbdbStringToAsciiString(mbdbStream);
                    // Kept as raw bytes, or null when the field holds the no-value marker.
                    byte[] encryptionKey = DecodeMbdbString(mbdbStream);

                    int filemode = BigEndianReader.ReadUInt16BigEndian(mbdbStream);
                    // The top four bits of the mode give the type. Example: 0x81A4 & 0xF000 =
                    // 0x8000, shifted right by 12 gives 8.
                    int filetype = (filemode & 0xf000) >> 12;

                    // These fields are read only to move the stream past them, keeping later
                    // fields aligned.
                    BigEndianReader.ReadInt32BigEndian(mbdbStream);
                    BigEndianReader.ReadInt32BigEndian(mbdbStream);
                    BigEndianReader.ReadInt32BigEndian(mbdbStream);
                    BigEndianReader.ReadInt32BigEndian(mbdbStream);

                    epoch.AddSeconds(BigEndianReader.ReadUInt32BigEndian(mbdbStream));
                    epoch.AddSeconds(BigEndianReader.ReadUInt32BigEndian(mbdbStream));
                    epoch.AddSeconds(BigEndianReader.ReadUInt32BigEndian(mbdbStream));

                    BigEndianReader.ReadInt64BigEndian(mbdbStream);

                    int protectionClass = mbdbStream.ReadByte();
                    // ReadByte returns -1 at end of stream, so the property loop below would then
                    // not run.
                    int propertycount = mbdbStream.ReadByte();

                    Dictionary<string, string> properties_map = new Dictionary<string, string>();
                    for (int i = 0; i < propertycount; ++i)
                    {
                        string property_name = DecodeMbdbStringToUtf8String(mbdbStream);
                        string property_value = DecodeMbdbStringToAsciiString(mbdbStream);
                        // Dictionary.Add throws on a repeated name, and the catch below then stops
                        // the parse.
                        properties_map.Add(property_name, property_value);
                    }

                    if (filetype == 8) // MBFileTypeFile
                    {
                        // Only records that pass the type test above become BackupFile entries;
                        // all others are read and dropped.
                        fileInfoList.Add(BackupFile.CreateBackupFile(folder, filename_string, domain_string, encryptionKey, protectionClass, "4.0"));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while parsing ends the loop, and the entries gathered so far are
                // still returned.
                Console.WriteLine(e.ToString());
            } 
            
            return fileInfoList.ToArray();
        }
    }
}
