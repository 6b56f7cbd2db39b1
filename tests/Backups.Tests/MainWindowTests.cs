/*
 * Drives the main window and the contact form over small iOS 4 backups built on disk by
 * BackupFixture and TestDatabases. The tests check the listed backup, its details text, the file
 * tree, contact history and restore. OpenMainWindow points Mono's config folder at a fresh
 * directory only while LoadBackups runs, so the window finds the one written backup, and then it
 * selects that backup. Node walks the file tree by display text, so a test can reach a file's node
 * before reading its tag or checking it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Backups.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Writes one iOS 4 backup into the default backup folder of a new config folder, and
        /// opens the main window on it with the backup selected.
        /// </summary>
        static FormMain OpenMainWindow(IList<string[]> files, IList<byte[]> contents)
        {
            string config = BackupFixture.NewFolder();
            // The backup sits in the MobileSync Backup layout under the new config folder, one
            // subfolder per backup.
            string folder = Path.Combine(config, "Apple Computer", "MobileSync", "Backup", "0123456789abcdef");
            Directory.CreateDirectory(folder);
            BackupFixture.WriteIos4Backup(folder, files, contents, null);

            // Mono reads ApplicationData from XDG_CONFIG_HOME each time, or from $HOME/.config.
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            FormMain form = new FormMain();
            try
            {
                form.LoadBackups();
            }
            finally
            {
                // This runs in finally, so the earlier value comes back even if loading throws; a
                // null value removes the variable when it was unset before.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            }
            // A single item shows the scan found the written backup and nothing else; the tests
            // read details and tree after this selection.
            Assert.Single(form.lstBackups.Items);
            form.lstBackups.SelectedIndex = 0;
            return form;
        }

        static TreeNode Node(TreeNodeCollection nodes, params string[] path)
        {
            // Single throws when no child, or more than one child, has that text, so a wrong or
            // ambiguous path fails the test here. For the path Media, DCIM, the first call finds
            // Media and recurses into its children with DCIM alone.
            TreeNode node = nodes.Cast<TreeNode>().Single(n => n.Text == path[0]);
            return path.Length == 1 ? node : Node(node.Nodes, path.Skip(1).ToArray());
        }

        [Fact]
        public void ListsTheBackupOfTheDefaultFolderAndShowsItsCounts()
        {
            // Three files give Files: 3, and only the camera roll image counts as a photo. With no
            // address book database the contact count is 0. The two bytes are a JPEG start marker.
            using (FormMain form = OpenMainWindow(
                new List<string[]>
                {
                    new[] { "HomeDomain", "Library/SMS/sms.db" },
                    new[] { "WirelessDomain", "Library/CallHistory/call_history.db" },
                    new[] { "CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG" },
                },
                new List<byte[]> { TestDatabases.Messages(3), TestDatabases.Calls(2), new byte[] { 0xFF, 0xD8 } }))
            {
                Assert.Equal("Test iPhone", ((IosBackup)form.lstBackups.Items[0]).DeviceName);
                string details = form.txtDetails.Text;
                Assert.Contains("Device name: Test iPhone", details);
                Assert.Contains("Messages: 3", details);
                Assert.Contains("Calls: 2", details);
                Assert.Contains("Contacts: 0", details);
                Assert.Contains("Photos: 1", details);
                Assert.Contains("Files: 3", details);
                // A leaf file node carries its BackupFile in Tag.
                Assert.IsType<App.Backup.BackupFile>(Node(form.treeFiles.Nodes, "Media", "DCIM", "100APPLE", "IMG_0001.JPG").Tag);
            }
        }

        [Fact]
        public void ContactFormShowsTheContactAndItsTextsAndCalls()
        {
            string folder = BackupFixture.NewFolder();
            BackupFixture.WriteIos4Backup(folder, new List<string[]>
            {
                new[] { "HomeDomain", "Library/AddressBook/AddressBook.sqlitedb" },
                new[] { "HomeDomain", "Library/SMS/sms.db" },
                new[] { "WirelessDomain", "Library/CallHistory/call_history.db" },
            }, new List<byte[]> { TestDatabases.Contacts(3), TestDatabases.Messages(3), TestDatabases.Calls(3) }, null);

            // Contact data is loaded before the form is constructed, and the form is then expected
            // to list all three contacts.
            FormMain.LoadContactData(new IosBackup(folder));
            using (ContactForm form = new ContactForm())
            {
                ComboBox contacts = (ComboBox)form.Controls["cmbActor"];
                Assert.Equal(3, contacts.Items.Count);
                // Index 1 is expected to be the second contact. Its message, row 2, has flags 3
                // and is a sent text, and its call lasts 2 minutes. Row 1's text and its 1-minute
                // call belong to another contact and must not appear.
                contacts.SelectedIndex = 1;

                Assert.Contains("+442079460002", form.Controls["txtDetails"].Text);
                string history = form.Controls["txtHistory"].Text;
                Assert.Contains("Sent text at", history);
                Assert.Contains("'Text 2'", history);
                Assert.DoesNotContain("Text 1", history);
                Assert.Contains("They called for 00:02:00", history);
                Assert.DoesNotContain("00:01:00", history);
            }
        }

        [Fact]
        public void RestoresOnlyTheCheckedFilesOfTheTree()
        {
            using (FormMain form = OpenMainWindow(
                new List<string[]>
                {
                    new[] { "CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG" },
                    new[] { "HomeDomain", "Library/Notes/readme.txt" },
                },
                new List<byte[]> { new byte[] { 1, 2, 3 }, new byte[] { 4 } }))
            {
                // Only the image node is checked; the note stays unchecked.
                Node(form.treeFiles.Nodes, "Media", "DCIM", "100APPLE", "IMG_0001.JPG").Checked = true;
                string output = BackupFixture.NewFolder();

                string message = FormMain.RestoreTo(form.SelectedBackup, form.GetCheckedFiles(), output);

                // The count 1 of 1 covers checked files alone, and the absent Library folder shows
                // the unchecked note was not written.
                Assert.StartsWith("1 of 1 files were restored", message);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(output, "Media", "DCIM", "100APPLE", "IMG_0001.JPG")));
                Assert.False(Directory.Exists(Path.Combine(output, "Library")));
            }
        }
    }
}
