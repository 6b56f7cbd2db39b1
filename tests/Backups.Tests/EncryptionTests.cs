using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Backup;
using App.Backup.Errors;
using App.Export;
using Xunit;

namespace Backups.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void PasswordUnlocksEncryptedFiles()
        {
            string folder = BackupFixture.NewFolder();
            byte[] content = Encoding.UTF8.GetBytes("a note longer than one AES block");
            BackupFixture.WriteIos4Backup(folder, new List<string[]> { new[] { "HomeDomain", "Library/Notes/notes.sqlite" } }, new List<byte[]> { content }, "secret");
            IosBackup backup = new IosBackup(folder);
            BackupFile file = backup.LoadFiles()[IosBackup.NotesFile];
            string output = BackupFixture.NewFolder();
            BackupKeys keys = (BackupKeys)backup.KeyBag;
            Assert.True(backup.Encrypted);

            Assert.False(keys.Unlock("wrong"));
            Assert.Throws<ExtractionException>(() => FileHelper.RestoreFile(file, output, keys));
            Assert.True(keys.Unlock("secret"));
            FileHelper.RestoreFile(file, output, keys);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(output, "Library", "Notes", "notes.sqlite")));
        }
    }
}
