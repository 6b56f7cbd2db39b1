using System.Collections.Generic;
using System.IO;
using App.Backup;
using App.Backup.Errors;
using App.Export;
using Xunit;

namespace Backups.Tests
{
    /// <summary>
    /// A wrong password must leave the backup readable as locked rather than fail, and a later
    /// right password must still unlock the same key bag.
    /// </summary>
    public class EncryptionTests
    {
        [Fact]
        public void PasswordUnlocksEncryptedFiles()
        {
            string folder = BackupFixture.NewFolder();
            byte[] calls = TestDatabases.Calls(3);
            BackupFixture.WriteIos4Backup(folder, new List<string[]> { new[] { "WirelessDomain", "Library/CallHistory/call_history.db" } }, new List<byte[]> { calls }, "secret");
            IosBackup backup = new IosBackup(folder);
            BackupFile file = backup.LoadFiles()[IosBackup.CallHistoryV4File];
            BackupKeys keys = (BackupKeys)backup.KeyBag;
            string output = BackupFixture.NewFolder();
            Assert.True(backup.Encrypted);

            // A failed unlock keeps the database encrypted: it counts no calls and restoring it
            // throws.
            Assert.False(keys.Unlock("wrong"));
            Assert.Equal(0, backup.GetCallCount());
            Assert.Throws<ExtractionException>(() => FileHelper.RestoreFile(file, output, keys));
            Assert.True(keys.Unlock("secret"));
            Assert.Equal(3, backup.GetCallCount());
            string export = Path.Combine(output, "calls.csv");
            backup.ExportCallHistory(export, AppStartup.UnlimitedLimit);
            Assert.Contains("\"+442079460003\",\"Me\"", File.ReadAllText(export));
            // Restoring drops the domain and keeps the relative path, and the file must match the
            // plain bytes written.
            FileHelper.RestoreFile(file, output, keys);
            Assert.Equal(calls, File.ReadAllBytes(Path.Combine(output, "Library", "CallHistory", "call_history.db")));
        }
    }
}
