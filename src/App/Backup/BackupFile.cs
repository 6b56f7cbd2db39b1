using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Export;
using Manifest;

namespace App.Backup
{
    /// <summary>
    /// One file held by a backup: where it is stored and its path on the device.
    /// </summary>
    sealed class BackupFile
    {
        /// <summary>
        /// The stored file in the backup folder.
        /// </summary>
        public string SourcePath;

        /// <summary>
        /// The path on the device inside its domain, '/' separated.
        /// </summary>
        public string relativePath;

        /// <summary>
        /// The content held inline (iOS 2 .mdbackup), else null.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// The encryption key from Manifest.mbdb, null when the file is not encrypted.
        /// </summary>
        private byte[] encryptionKey;

        /// <summary>
        /// A file listed in Manifest.mbdb (iOS 4), stored under the SHA-1 of "domain-path".
        /// </summary>
        public static BackupFile CreateBackupFile(string folder, string relativePath, string domain, byte[] encryptionKey, int protectionClass, string version)
        {
            BackupFile file = new BackupFile();
            file.relativePath = relativePath;
            file.encryptionKey = encryptionKey;
            file.SourcePath = folder + Path.DirectorySeparatorChar + Sha1Hex(domain + "-" + relativePath);
            return file;
        }

        /// <summary>
        /// Reads an .mdinfo (iOS 3, content in the .mddata beside it) or an .mdbackup (iOS 2,
        /// content inside).
        /// </summary>
        public static BackupFile ParseBackupFile(string infoPath)
        {
            Dictionary<string, PListValue> info = PListDocument.FromFile(infoPath).GetRoot();
            BackupFile file = new BackupFile();
            if (info.ContainsKey("Metadata"))
            {
                try
                {
                    info = PListDocument.FromBytes(info["Metadata"].Value as byte[]).GetRoot();
                }
                catch (CorruptBackupException ex)
                {
                    // iOS 3 encrypts the Metadata of an encrypted backup; that is not read.
                    throw new EncryptedBackupException("The metadata of " + infoPath + " is encrypted", ex);
                }
                file.SourcePath = Path.ChangeExtension(infoPath, ".mddata");
            }
            else if (info.ContainsKey("Data"))
            {
                file.data = info["Data"].Value as byte[];
                file.SourcePath = infoPath;
            }
            if (!info.ContainsKey("Path") || !info.ContainsKey("Domain") || file.SourcePath == null)
            {
                throw new BackupParseException(infoPath + " does not describe a backup file");
            }
            file.relativePath = (string)info["Path"].Value;
            return file;
        }

        /// <summary>
        /// Writes the content to destination, replacing it; an encrypted file is decrypted through
        /// keyBag, which must be an unlocked BackupKeys.
        /// </summary>
        public void ExtractTo(string destination, object keyBag)
        {
            if (this.data != null)
            {
                File.WriteAllBytes(destination, this.data);
                return;
            }
            if (!File.Exists(this.SourcePath))
            {
                throw new BackupIncompleteException("The backup does not hold " + this.SourcePath);
            }
            if (this.encryptionKey == null)
            {
                File.Copy(this.SourcePath, destination, true);
                return;
            }
            BackupKeys keys = keyBag as BackupKeys;
            if (keys == null)
            {
                throw new EncryptedBackupException(this.SourcePath + " is encrypted and the backup is locked");
            }
            File.WriteAllBytes(destination, keys.Decrypt(this.encryptionKey, File.ReadAllBytes(this.SourcePath)));
        }

        private static string Sha1Hex(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                return StringAndFileHelpers.BytesToHex(hash).ToLowerInvariant();
            }
        }
    }
}
