using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Backup;
using App.Backup.Errors;
using App.Export;
using Manifest;
using Xunit;

namespace Backups.Tests
{
    public class BackupFileTests
    {
        static readonly List<string[]> Files = new List<string[]>
        {
            new[] { "HomeDomain", "Library/SMS/sms.db" },
            new[] { "MediaDomain", "Media/Recordings/Café.m4a" },
        };

        static readonly List<byte[]> Contents = new List<byte[]> { Encoding.UTF8.GetBytes("messages"), Encoding.UTF8.GetBytes("recording") };

        static string WriteBackup(int layout)
        {
            string folder = BackupFixture.NewFolder();
            if (layout == 4)
            {
                BackupFixture.WriteIos4Backup(folder, Files, Contents, null);
            }
            else if (layout == 3)
            {
                BackupFixture.WriteIos3Backup(folder, Files, Contents);
            }
            else
            {
                BackupFixture.WriteIos2Backup(folder, Files, Contents);
            }
            return folder;
        }

        [Theory]
        [InlineData(4, "4.2.1")]
        [InlineData(3, "3.1.3")]
        [InlineData(2, "2.0.1")]
        public void OpensAndRestoresEachLayout(int layout, string version)
        {
            IosBackup backup = new IosBackup(WriteBackup(layout));
            Assert.Equal("Test iPhone", backup.DeviceName);
            Assert.Equal("iPhone 4", backup.ProductType);
            Assert.Equal(version, backup.ProductVersion);
            Assert.Equal("SERIAL1", backup.SerialNumber);
            Assert.Equal(new DateTime(2010, 12, 1, 0, 0, 0, DateTimeKind.Utc), backup.LastBackupDate);
            Assert.False(backup.Encrypted);
            Assert.Equal(layout == 4, backup.BackupSucceeded);
            Assert.Equal(2, backup.FileNames.Length);
            Assert.Equal("Library/SMS/sms.db", backup.LoadFiles()[IosBackup.MessagesFile].relativePath);

            string output = BackupFixture.NewFolder();
            foreach (BackupFile file in backup.LoadFiles().Values)
            {
                FileHelper.RestoreFile(file, output, backup.KeyBag);
            }
            Assert.Equal("recording", File.ReadAllText(Path.Combine(output, "Media", "Recordings", "Cafe.m4a")));
            Assert.Equal("messages", File.ReadAllText(Path.Combine(output, "Library", "SMS", "sms.db")));
        }

        [Fact]
        public void ReadsEveryBinaryPlistType()
        {
            DateTime date = new DateTime(2010, 12, 1, 8, 30, 15, DateTimeKind.Utc);
            byte[] data = new byte[300];
            data[299] = 7;
            Dictionary<string, object> plist = new Dictionary<string, object>
            {
                { "ascii", "a string longer than fifteen" }, { "unicode", "Zoë" }, { "yes", true }, { "no", false },
                { "small", 200 }, { "large", -5000000000L }, { "real", 2.5 }, { "date", date }, { "data", data },
                { "dict", new Dictionary<string, object> { { "inner", "x" } } }, { "array", new List<object> { 1, "two" } },
            };
            Dictionary<string, PListValue> root = PListDocument.FromBytes(BackupFixture.BinaryPlist(plist)).GetRoot();

            Assert.Equal("a string longer than fifteen", root["ascii"].Value);
            Assert.Equal("Zoë", root["unicode"].Value);
            Assert.Equal(true, root["yes"].Value);
            Assert.Equal(false, root["no"].Value);
            Assert.Equal(200L, root["small"].Value);
            Assert.Equal(-5000000000L, root["large"].Value);
            Assert.Equal(2.5, root["real"].Value);
            Assert.Equal(date, root["date"].Value);
            Assert.Equal(DateTimeKind.Utc, ((DateTime)root["date"].Value).Kind);
            Assert.Equal(data, root["data"].Value);
            Assert.Equal("x", ((Dictionary<string, PListValue>)root["dict"].Value)["inner"].Value);
            List<PListValue> array = (List<PListValue>)root["array"].Value;
            Assert.Equal(1L, array[0].Value);
            Assert.Equal("two", array[1].Value);
        }

        [Fact]
        public void SkipsMdinfoWithUnreadableMetadata()
        {
            string folder = WriteBackup(3);
            string name = BackupFixture.StoredName(Files[1][0], Files[1][1]);
            Dictionary<string, object> info = new Dictionary<string, object> { { "Metadata", new byte[] { 1, 2, 3, 4 } } };
            File.WriteAllBytes(Path.Combine(folder, name + ".mdinfo"), BackupFixture.BinaryPlist(info));

            Dictionary<string, BackupFile> files = new IosBackup(folder).LoadFiles();
            Assert.Equal(new[] { IosBackup.MessagesFile }, files.Keys);
        }

        [Fact]
        public void MissingStoredFileCannotBeRestored()
        {
            string folder = WriteBackup(4);
            File.Delete(Path.Combine(folder, IosBackup.MessagesFile));
            IosBackup backup = new IosBackup(folder);

            Assert.Throws<ExtractionException>(() => FileHelper.RestoreFile(backup.LoadFiles()[IosBackup.MessagesFile], BackupFixture.NewFolder(), null));
        }
    }
}
