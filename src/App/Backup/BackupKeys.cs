using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Export;
using App.Plist.Binary;

namespace App.Backup
{
    /// <summary>
    /// The key bag of an encrypted iOS 4 backup: the wrapped protection class keys, opened with
    /// the backup password.
    /// </summary>
    sealed class BackupKeys
    {
        private byte[] salt;

        private int iterations;

        private readonly Dictionary<int, int> wrapFlags = new Dictionary<int, int>();

        private readonly Dictionary<int, byte[]> wrappedKeys = new Dictionary<int, byte[]>();

        /// <summary>
        /// The unwrapped class keys by class number; null while the bag is locked.
        /// </summary>
        private Dictionary<int, byte[]> classKeys;

        /// <summary>
        /// Reads the records (4-byte tag, 4-byte big-endian length, value). Those before the
        /// second UUID describe the bag; each later UUID opens one protection class.
        /// </summary>
        public void Load(byte[] keyBag)
        {
            MemoryStream stream = new MemoryStream(keyBag, false);
            int uuidCount = 0;
            int currentClass = 0;
            while (stream.Length - stream.Position >= 8)
            {
                byte[] tag = new byte[4];
                stream.Read(tag, 0, 4);
                int length = BigEndianReader.ReadInt32BigEndian(stream);
                byte[] value = new byte[length];
                stream.Read(value, 0, length);
                switch (Encoding.ASCII.GetString(tag))
                {
                    case "UUID":
                        uuidCount++;
                        break;
                    case "SALT":
                        this.salt = value;
                        break;
                    case "ITER":
                        this.iterations = ToInt(value);
                        break;
                    case "CLAS":
                        currentClass = ToInt(value);
                        break;
                    case "WRAP":
                        if (uuidCount >= 2)
                        {
                            this.wrapFlags[currentClass] = ToInt(value);
                        }
                        break;
                    case "WPKY":
                        this.wrappedKeys[currentClass] = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Derives the password key and unwraps each class key wrapped with it (WRAP bit 2).
        /// Returns false, leaving the bag locked, when the password is wrong.
        /// </summary>
        public bool Unlock(string password)
        {
            byte[] passwordKey;
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), this.salt, this.iterations))
            {
                passwordKey = kdf.GetBytes(32);
            }
            Dictionary<int, byte[]> keys = new Dictionary<int, byte[]>();
            foreach (KeyValuePair<int, byte[]> pair in this.wrappedKeys)
            {
                int wrap;
                if (!this.wrapFlags.TryGetValue(pair.Key, out wrap) || (wrap & 2) == 0)
                {
                    continue;
                }
                byte[] classKey = UnwrapKey(passwordKey, pair.Value);
                if (classKey == null)
                {
                    return false;
                }
                keys[pair.Key] = classKey;
            }
            this.classKeys = keys;
            return true;
        }

        /// <summary>
        /// Decrypts a file's content. The encryption key is the protection class (4 bytes,
        /// little-endian) and the file key wrapped with that class key; the content is
        /// AES-256-CBC with a zero IV and PKCS7 padding.
        /// </summary>
        public byte[] Decrypt(byte[] encryptionKey, byte[] data)
        {
            int protectionClass = BitConverter.ToInt32(encryptionKey, 0);
            byte[] classKey;
            if (this.classKeys == null || !this.classKeys.TryGetValue(protectionClass, out classKey))
            {
                throw new EncryptedBackupException("The key for protection class " + protectionClass + " is locked");
            }
            byte[] fileKey = UnwrapKey(classKey, StringAndFileHelpers.GetByteRange(encryptionKey, 4, encryptionKey.Length - 4));
            if (fileKey == null)
            {
                throw new EncryptedBackupException("The file key could not be unwrapped");
            }
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = fileKey;
                aes.IV = new byte[16];
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        private static int ToInt(byte[] value)
        {
            return BigEndianReader.ReadInt32BigEndian(new MemoryStream(value, false));
        }

        /// <summary>
        /// RFC 3394 AES key unwrap. Returns null when the integrity check fails (the result does
        /// not open with A6A6A6A6A6A6A6A6).
        /// </summary>
        private static byte[] UnwrapKey(byte[] kek, byte[] wrapped)
        {
            int n = wrapped.Length / 8 - 1;
            byte[] a = StringAndFileHelpers.GetByteRange(wrapped, 0, 8);
            byte[] r = StringAndFileHelpers.GetByteRange(wrapped, 8, n * 8);
            byte[] block = new byte[16];
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = kek;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    for (int j = 5; j >= 0; j--)
                    {
                        for (int i = n; i >= 1; i--)
                        {
                            // A ^ t, with t = n * j + i as a 64-bit big-endian number.
                            long t = (long)n * j + i;
                            for (int k = 0; k < 8; k++)
                            {
                                block[k] = (byte)(a[k] ^ (byte)(t >> (8 * (7 - k))));
                            }
                            Array.Copy(r, (i - 1) * 8, block, 8, 8);
                            byte[] b = decryptor.TransformFinalBlock(block, 0, 16);
                            Array.Copy(b, 0, a, 0, 8);
                            Array.Copy(b, 8, r, (i - 1) * 8, 8);
                        }
                    }
                }
            }
            foreach (byte value in a)
            {
                if (value != 0xA6)
                {
                    return null;
                }
            }
            return r;
        }
    }
}
