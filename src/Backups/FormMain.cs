/*
 * Runs the main window, which lists the backup folders and shows the details and file tree of the
 * chosen one. On load it checks network access, then fills the list. Selecting a backup first
 * tries to unlock it if it is encrypted, then writes its counts and builds a checkable tree whose
 * leaf Tags hold BackupFile objects. Export items go through RunExport, which asks for a
 * destination and applies the licence limit. Restore items go through RestoreFiles and RestoreTo,
 * the checked-files restore reading the tree. The contacts view fills static lists on AppStartup
 * before it opens ContactForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using App.Backup;
using App.Backup.Errors;
using App.Data;
using App.Export;
using App.Resources;
using Calendar;
using ContactModels;
using Exporters;

namespace Backups
{
    /// <summary>
    /// The main window: the backups found in the default folder, the details and files of the
    /// selected one, and the menus that export its databases and restore its files.
    /// </summary>
    class FormMain : Form
    {
        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        public ToolStripMenuItem registerToolStripMenuItem;
        public ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem exportToolStripMenuItem;
        private ToolStripMenuItem exportMessagesToolStripMenuItem;
        private ToolStripMenuItem exportCallsToolStripMenuItem;
        private ToolStripMenuItem exportContactsCsvToolStripMenuItem;
        private ToolStripMenuItem exportContactsVcfToolStripMenuItem;
        private ToolStripMenuItem exportContactPhotosToolStripMenuItem;
        private ToolStripMenuItem exportCalendarToolStripMenuItem;
        private ToolStripMenuItem exportEventsToolStripMenuItem;
        private ToolStripMenuItem exportNotesToolStripMenuItem;
        private ToolStripMenuItem exportCellLocationsToolStripMenuItem;
        private ToolStripMenuItem exportCdmaCellLocationsToolStripMenuItem;
        private ToolStripMenuItem restoreToolStripMenuItem;
        private ToolStripMenuItem restorePhotosToolStripMenuItem;
        private ToolStripMenuItem restoreVideosToolStripMenuItem;
        private ToolStripMenuItem restoreRecordingsToolStripMenuItem;
        private ToolStripMenuItem restoreVoicemailToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem restoreCheckedToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem checkAllToolStripMenuItem;
        private ToolStripMenuItem checkNoneToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem contactsToolStripMenuItem;
        private ToolStripMenuItem calendarToolStripMenuItem;
        private Label lblBackups;
        /// <summary>
        /// Each item is an IosBackup object, and its text in the list is whatever that object's
        /// ToString gives.
        /// </summary>
        internal ListBox lstBackups;
        public Button btnRegister;
        private PictureBox picDevice;
        internal TextBox txtDetails;
        private Label lblFiles;
        /// <summary>
        /// Folder nodes have a null Tag and file nodes carry their BackupFile; GetCheckedFiles
        /// depends on that difference.
        /// </summary>
        internal TreeView treeFiles;

        public FormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as cast gives null when nothing is selected, and every menu handler checks for that
        /// before it acts.
        /// </summary>
        internal IosBackup SelectedBackup
        {
            get { return lstBackups.SelectedItem as IosBackup; }
        }

        /// <summary>
        /// The network check runs before LoadBackups, so the backup list is filled only after it
        /// returns.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            AppStartup.CheckNetworkAccess();
            LoadBackups();
        }

        /// <summary>
        /// Lists every folder of the default backup folder as a backup; a missing folder lists
        /// nothing.
        /// </summary>
        internal void LoadBackups()
        {
            // Cleared first so that calling it again does not add duplicates; if the folder is
            // missing, the list stays empty.
            lstBackups.Items.Clear();
            string root = IosBackup.GetDefaultBackupPath();
            if (!Directory.Exists(root))
                return;

            List<IosBackup> backups = new List<IosBackup>();
            foreach (string folder in Directory.GetDirectories(root))
                backups.Add(new IosBackup(folder.TrimEnd(Path.DirectorySeparatorChar)));
            // Uses IosBackup's own ordering, so the list order is decided by that type.
            backups.Sort();
            lstBackups.Items.AddRange(backups.ToArray());
        }

        private void lstBackups_SelectedIndexChanged(object sender, EventArgs e)
        {
            IosBackup backup = SelectedBackup;
            // With no selection, the details, picture and tree are cleared so nothing from the
            // previous backup stays on screen.
            if (backup == null)
            {
                txtDetails.Text = "";
                picDevice.Image = null;
                treeFiles.Nodes.Clear();
                return;
            }

            // Unlocking runs before ShowBackup, which still runs after a cancelled or refused
            // prompt, so a locked backup is listed the same way.
            if (backup.Encrypted)
                UnlockBackup(backup);

            ShowBackup(backup);
        }

        /// <summary>
        /// Asks for the password until the key bag opens or the user cancels; without Pro it only
        /// says that encrypted backups need it.
        /// </summary>
        private void UnlockBackup(IosBackup backup)
        {
            // With isPro false the user only sees the message, and the key bag stays closed for
            // the rest of the session.
            if (!AppStartup.isPro)
            {
                MessageBox.Show(this, AppStartup.ProUpsellMessage, "iPhone Backup Extractor");
                return;
            }

            // Without a key bag in Manifest.plist there is nothing a password could open.
            BackupKeys keys = backup.KeyBag as BackupKeys;
            if (keys == null)
                return;

            string prompt = String.Format("The backup of {0} is encrypted. Enter its password:", backup.DeviceName);
            // Each wrong password opens a new dialog; the loop ends only on a successful unlock or
            // when the dialog is not confirmed with OK.
            while (true)
            {
                using (PasswordForm form = new PasswordForm(prompt))
                {
                    // Unlock is called only after OK because of the short-circuit, and the using
                    // block disposes each dialog before the next one opens.
                    if (form.ShowDialog(this) != DialogResult.OK || keys.Unlock(form.Password))
                        return;
                }
            }
        }

        private void ShowBackup(IosBackup backup)
        {
            // Lines are joined with \r\n because a multiline TextBox needs CRLF to break a line.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Device name: {0}\r\n", backup.DeviceName);
            sb.AppendFormat("Product type: {0}\r\n", backup.ProductType);
            sb.AppendFormat("Product version: {0}\r\n", backup.ProductVersion);
            sb.AppendFormat("Serial number: {0}\r\n", backup.SerialNumber);
            sb.AppendFormat("IMEI: {0}\r\n", backup.Imei);
            sb.AppendFormat("Last backup: {0}\r\n", backup.LastBackupDate);
            sb.AppendFormat("Encrypted: {0}\r\n", backup.Encrypted ? "Yes" : "No");
            sb.AppendFormat("Backup completed: {0}\r\n\r\n", backup.BackupSucceeded ? "Yes" : "No");
            sb.AppendFormat("Messages: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetMessageCount()));
            sb.AppendFormat("Calls: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetCallCount()));
            sb.AppendFormat("Contacts: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetContactCount()));
            sb.AppendFormat("Calendar events: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetEventCount()));
            sb.AppendFormat("Notes: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetNoteCount()));
            sb.AppendFormat("Cell locations: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetCellLocationCount()));
            sb.AppendFormat("Photos: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetPhotoCount()));
            sb.AppendFormat("Videos: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetVideoCount()));
            sb.AppendFormat("Recordings: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetRecordingCount()));
            sb.AppendFormat("Voicemails: {0}\r\n", StringAndFileHelpers.FormatCount(backup.GetVoicemailCount()));
            sb.AppendFormat("Files: {0}", StringAndFileHelpers.FormatCount(backup.GetFileCount()));
            txtDetails.Text = sb.ToString();

            // The same picture is shown for every backup, whatever its product type.
            picDevice.Image = Resources2.Iphone4HiresSmall;

            FillTree(backup);
        }

        /// <summary>
        /// One node per segment of each file's relative path, the file itself in the leaf's Tag.
        /// </summary>
        private void FillTree(IosBackup backup)
        {
            // Sorting by relative path, ignoring case, puts sibling files together, so each folder
            // node is added before its files and in alphabetical order.
            List<BackupFile> files = new List<BackupFile>(backup.LoadFiles().Values);
            files.Sort(delegate(BackupFile a, BackupFile b) { return string.Compare(a.relativePath, b.relativePath, StringComparison.OrdinalIgnoreCase); });

            // Folder nodes by their path, so each folder is made once.
            Dictionary<string, TreeNode> folders = new Dictionary<string, TreeNode>(StringComparer.Ordinal);

            // BeginUpdate holds back repainting while thousands of nodes may be added, and
            // EndUpdate draws them once.
            treeFiles.BeginUpdate();
            treeFiles.Nodes.Clear();
            foreach (BackupFile file in files)
            {
                // For "Media/DCIM/IMG_1.JPG" the segments are Media, DCIM and IMG_1.JPG, giving
                // folder keys "Media/" and "Media/DCIM/" and a leaf IMG_1.JPG; a path with no
                // slash becomes a top-level leaf.
                string[] segments = file.relativePath.Split('/');
                TreeNodeCollection parent = treeFiles.Nodes;
                string path = "";
                for (int i = 0; i < segments.Length - 1; i++)
                {
                    path += segments[i] + "/";
                    TreeNode folder;
                    if (!folders.TryGetValue(path, out folder))
                    {
                        folder = parent.Add(segments[i]);
                        folders.Add(path, folder);
                    }
                    parent = folder.Nodes;
                }
                // The leaf holds the BackupFile, and two files with the same path become two
                // separate leaves.
                parent.Add(segments[segments.Length - 1]).Tag = file;
            }
            treeFiles.EndUpdate();
        }

        /// <summary>
        /// Walks the tree depth first, parent before children; a checked folder adds nothing by
        /// itself, only checked leaves that carry a BackupFile are collected.
        /// </summary>
        internal List<BackupFile> GetCheckedFiles()
        {
            List<BackupFile> files = new List<BackupFile>();
            AddCheckedFiles(treeFiles.Nodes, files);
            return files;
        }

        private static void AddCheckedFiles(TreeNodeCollection nodes, List<BackupFile> files)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked && node.Tag is BackupFile)
                    files.Add((BackupFile)node.Tag);
                AddCheckedFiles(node.Nodes, files);
            }
        }

        #region Export

        /// <summary>
        /// Returns null when the dialog is cancelled, which RunExport reads as "do nothing".
        /// </summary>
        private string AskSaveFile(string filter, string fileName)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = filter;
                dialog.FileName = fileName;
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        private string AskFolder()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Asks where, runs the export with the limit of the licence, and tells an unregistered
        /// user that only the first entries were written.
        /// </summary>
        private void RunExport(Func<string> askDestination, Action<IosBackup, string, int> export)
        {
            IosBackup backup = SelectedBackup;
            if (backup == null)
                return;
            string destination = askDestination();
            if (destination == null)
                return;

            try
            {
                // A registered user gets UnlimitedLimit; anyone else gets FreeRestoreLimit, and
                // the notice that follows appears only if the export returned without throwing.
                export(backup, destination, AppStartup.isRegistered ? AppStartup.UnlimitedLimit : AppStartup.FreeRestoreLimit);
                if (!AppStartup.isRegistered)
                    MessageBox.Show(this, AppStartup.FreeRestoreMessage, "iPhone Backup Extractor");
            }
            catch (Exception ex)
            {
                // Errors from the export are shown to the user here, so none of them reaches the
                // menu's click event.
                FileHelper.ShowError(ex);
            }
        }

        private const string CsvFilter = "CSV files (*.csv)|*.csv";
        /// <summary>
        /// Both location exports offer CSV and KML, and the chosen path is passed on unchanged.
        /// </summary>
        private const string LocationFilter = "CSV files (*.csv)|*.csv|KML files (*.kml)|*.kml";

        private void exportMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile(CsvFilter, "messages.csv"), (b, d, n) => b.ExportMessages(d, n));
        }

        private void exportCallsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile(CsvFilter, "calls.csv"), (b, d, n) => b.ExportCallHistory(d, n));
        }

        private void exportContactsCsvToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile(CsvFilter, "contacts.csv"), (b, d, n) => b.ExportContacts(d, n));
        }

        private void exportContactsVcfToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile("vCard files (*.vcf)|*.vcf", "contacts.vcf"), (b, d, n) => b.ExportContactsVcf(d, n));
        }

        private void exportContactPhotosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Contact photos go to a folder, so the destination comes from AskFolder rather than a
            // save dialog.
            RunExport(AskFolder, (b, d, n) => b.ExportContactPhotos(d, n));
        }

        private void exportCalendarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile("iCalendar files (*.ics)|*.ics", "calendar.ics"), (b, d, n) => b.ExportCalendarItems(d, n));
        }

        private void exportEventsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile(CsvFilter, "calendar.csv"), (b, d, n) => b.ExportEvents(d, n));
        }

        private void exportNotesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile(CsvFilter, "notes.csv"), (b, d, n) => b.ExportNotes(d, n));
        }

        private void exportCellLocationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile(LocationFilter, "cell-locations.csv"), (b, d, n) => b.ExportCellLocations(d, n));
        }

        private void exportCdmaCellLocationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunExport(() => AskSaveFile(LocationFilter, "cdma-cell-locations.csv"), (b, d, n) => b.ExportCdmaCellLocations(d, n));
        }

        #endregion

        #region Restore

        private void RestoreFiles(Func<IosBackup, List<BackupFile>> selectFiles)
        {
            IosBackup backup = SelectedBackup;
            if (backup == null)
                return;
            // The files are chosen before the folder is asked for, and the summary is still shown
            // when the list is empty, as "0 of 0 files".
            List<BackupFile> files = selectFiles(backup);
            string folder = AskFolder();
            if (folder == null)
                return;

            MessageBox.Show(this, RestoreTo(backup, files, folder), "Restore");
        }

        /// <summary>
        /// Restores each file on its own, so one failure does not stop the rest, and returns the
        /// summary to show.
        /// </summary>
        internal static string RestoreTo(IosBackup backup, IList<BackupFile> files, string folder)
        {
            // Only ExtractionException is collected; any other exception leaves the loop and
            // reaches the caller. With 5 files and 2 failures the text is "3 of 5 files were
            // restored to <folder>." followed by "2 could not be restored:" and one line per
            // message.
            int restored = 0;
            List<string> failures = new List<string>();
            foreach (BackupFile file in files)
            {
                try
                {
                    // The backup's key bag goes with every file, so an encrypted backup that was
                    // unlocked on selection can be restored.
                    FileHelper.RestoreFile(file, folder, backup.KeyBag);
                    restored++;
                }
                catch (ExtractionException ex)
                {
                    failures.Add(ex.Message);
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} of {1} files were restored to {2}.", restored, files.Count, folder);
            if (failures.Count > 0)
            {
                sb.AppendFormat("\n\n{0} could not be restored:", failures.Count);
                foreach (string failure in failures)
                    sb.Append("\n").Append(failure);
            }
            return sb.ToString();
        }

        private void restorePhotosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreFiles(b => b.GetPhotoFiles());
        }

        private void restoreVideosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreFiles(b => b.GetVideoFiles());
        }

        private void restoreRecordingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreFiles(b => b.GetRecordingFiles());
        }

        private void restoreVoicemailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreFiles(b => b.GetVoicemailFiles());
        }

        private void restoreCheckedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The backup argument is ignored, because the tree already holds the files of the
            // selected backup.
            RestoreFiles(b => GetCheckedFiles());
        }

        private void checkAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checks every node in the tree, folders and files alike, so a restore of checked
            // files that follows takes in every file.
            if (SelectedBackup != null)
                FileHelper.SetNodesChecked(treeFiles.Nodes, true, null);
        }

        private void checkNoneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SelectedBackup != null)
                FileHelper.SetNodesChecked(treeFiles.Nodes, false, null);
        }

        #endregion

        #region View

        /// <summary>
        /// Fills the lists ContactForm reads from the backup's contact, message and call databases.
        /// </summary>
        internal static void LoadContactData(IosBackup backup)
        {
            // These static fields are shared with ContactForm; if a later read throws, the lists
            // already assigned keep their new contents.
            AppStartup.contacts = ReadDatabase(backup, backup.HasContactDatabase(), backup.GetContactFile, ContactReader.ReadContacts);
            AppStartup.messages = ReadDatabase(backup, backup.HasMessageDatabase(), backup.GetMessageFile, MessageExporter.ReadMessages);
            AppStartup.calls = ReadDatabase(backup, backup.HasCallDatabase(), backup.GetCallFile, CallExporter.ReadCalls);
        }

        /// <summary>
        /// Reads a database through a temp copy that is deleted afterwards; an empty array when the
        /// backup has no such database.
        /// </summary>
        private static T[] ReadDatabase<T>(IosBackup backup, bool present, Func<BackupFile> getFile, Func<string, T[]> read)
        {
            // The file delegate is called only when the database is present, so a backup without
            // one never asks for its file.
            return present ? Database.ReadExtracted(getFile(), backup.KeyBag, read) : new T[0];
        }

        private void contactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IosBackup backup = SelectedBackup;
            if (backup == null)
                return;
            try
            {
                // If loading fails, the error is shown and the contacts window does not open.
                LoadContactData(backup);
            }
            catch (Exception ex)
            {
                FileHelper.ShowError(ex);
                return;
            }
            using (ContactForm form = new ContactForm())
            {
                form.ShowDialog(this);
            }
        }

        private void calendarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SelectedBackup == null)
                return;
            // Nothing from the selected backup is passed here; the check above only keeps the
            // window from opening with no backup selected.
            using (CalendarForm form = new CalendarForm())
            {
                form.ShowDialog(this);
            }
        }

        #endregion

        private void register_Click(object sender, EventArgs e)
        {
            // Both the Register menu item and the Register button lead here.
            using (RegisterForm form = new RegisterForm())
            {
                form.ShowDialog(this);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.registerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportCallsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportContactsCsvToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportContactsVcfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportContactPhotosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportCalendarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportNotesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportCellLocationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportCdmaCellLocationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restorePhotosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreVideosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreRecordingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreVoicemailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.restoreCheckedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.checkAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkNoneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contactsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.calendarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lblBackups = new System.Windows.Forms.Label();
            this.lstBackups = new System.Windows.Forms.ListBox();
            this.btnRegister = new System.Windows.Forms.Button();
            this.picDevice = new System.Windows.Forms.PictureBox();
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.lblFiles = new System.Windows.Forms.Label();
            this.treeFiles = new System.Windows.Forms.TreeView();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picDevice)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.restoreToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(800, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.registerToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // registerToolStripMenuItem
            // 
            this.registerToolStripMenuItem.Name = "registerToolStripMenuItem";
            this.registerToolStripMenuItem.Text = "&Register";
            this.registerToolStripMenuItem.Click += new System.EventHandler(this.register_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportMessagesToolStripMenuItem,
            this.exportCallsToolStripMenuItem,
            this.exportContactsCsvToolStripMenuItem,
            this.exportContactsVcfToolStripMenuItem,
            this.exportContactPhotosToolStripMenuItem,
            this.exportCalendarToolStripMenuItem,
            this.exportEventsToolStripMenuItem,
            this.exportNotesToolStripMenuItem,
            this.exportCellLocationsToolStripMenuItem,
            this.exportCdmaCellLocationsToolStripMenuItem});
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Text = "&Export";
            // 
            // exportMessagesToolStripMenuItem
            // 
            this.exportMessagesToolStripMenuItem.Name = "exportMessagesToolStripMenuItem";
            this.exportMessagesToolStripMenuItem.Text = "&Messages (CSV)...";
            this.exportMessagesToolStripMenuItem.Click += new System.EventHandler(this.exportMessagesToolStripMenuItem_Click);
            // 
            // exportCallsToolStripMenuItem
            // 
            this.exportCallsToolStripMenuItem.Name = "exportCallsToolStripMenuItem";
            this.exportCallsToolStripMenuItem.Text = "C&alls (CSV)...";
            this.exportCallsToolStripMenuItem.Click += new System.EventHandler(this.exportCallsToolStripMenuItem_Click);
            // 
            // exportContactsCsvToolStripMenuItem
            // 
            this.exportContactsCsvToolStripMenuItem.Name = "exportContactsCsvToolStripMenuItem";
            this.exportContactsCsvToolStripMenuItem.Text = "&Contacts (CSV)...";
            this.exportContactsCsvToolStripMenuItem.Click += new System.EventHandler(this.exportContactsCsvToolStripMenuItem_Click);
            // 
            // exportContactsVcfToolStripMenuItem
            // 
            this.exportContactsVcfToolStripMenuItem.Name = "exportContactsVcfToolStripMenuItem";
            this.exportContactsVcfToolStripMenuItem.Text = "Contacts (&vCard)...";
            this.exportContactsVcfToolStripMenuItem.Click += new System.EventHandler(this.exportContactsVcfToolStripMenuItem_Click);
            // 
            // exportContactPhotosToolStripMenuItem
            // 
            this.exportContactPhotosToolStripMenuItem.Name = "exportContactPhotosToolStripMenuItem";
            this.exportContactPhotosToolStripMenuItem.Text = "Contact &photos (folder)...";
            this.exportContactPhotosToolStripMenuItem.Click += new System.EventHandler(this.exportContactPhotosToolStripMenuItem_Click);
            // 
            // exportCalendarToolStripMenuItem
            // 
            this.exportCalendarToolStripMenuItem.Name = "exportCalendarToolStripMenuItem";
            this.exportCalendarToolStripMenuItem.Text = "Calendar (&iCalendar)...";
            this.exportCalendarToolStripMenuItem.Click += new System.EventHandler(this.exportCalendarToolStripMenuItem_Click);
            // 
            // exportEventsToolStripMenuItem
            // 
            this.exportEventsToolStripMenuItem.Name = "exportEventsToolStripMenuItem";
            this.exportEventsToolStripMenuItem.Text = "Calendar &events (CSV)...";
            this.exportEventsToolStripMenuItem.Click += new System.EventHandler(this.exportEventsToolStripMenuItem_Click);
            // 
            // exportNotesToolStripMenuItem
            // 
            this.exportNotesToolStripMenuItem.Name = "exportNotesToolStripMenuItem";
            this.exportNotesToolStripMenuItem.Text = "&Notes (CSV)...";
            this.exportNotesToolStripMenuItem.Click += new System.EventHandler(this.exportNotesToolStripMenuItem_Click);
            // 
            // exportCellLocationsToolStripMenuItem
            // 
            this.exportCellLocationsToolStripMenuItem.Name = "exportCellLocationsToolStripMenuItem";
            this.exportCellLocationsToolStripMenuItem.Text = "Cell &locations (CSV or KML)...";
            this.exportCellLocationsToolStripMenuItem.Click += new System.EventHandler(this.exportCellLocationsToolStripMenuItem_Click);
            // 
            // exportCdmaCellLocationsToolStripMenuItem
            // 
            this.exportCdmaCellLocationsToolStripMenuItem.Name = "exportCdmaCellLocationsToolStripMenuItem";
            this.exportCdmaCellLocationsToolStripMenuItem.Text = "C&DMA cell locations (CSV or KML)...";
            this.exportCdmaCellLocationsToolStripMenuItem.Click += new System.EventHandler(this.exportCdmaCellLocationsToolStripMenuItem_Click);
            // 
            // restoreToolStripMenuItem
            // 
            this.restoreToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restorePhotosToolStripMenuItem,
            this.restoreVideosToolStripMenuItem,
            this.restoreRecordingsToolStripMenuItem,
            this.restoreVoicemailToolStripMenuItem,
            this.toolStripSeparator1,
            this.restoreCheckedToolStripMenuItem,
            this.toolStripSeparator3,
            this.checkAllToolStripMenuItem,
            this.checkNoneToolStripMenuItem});
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            this.restoreToolStripMenuItem.Text = "&Restore";
            // 
            // restorePhotosToolStripMenuItem
            // 
            this.restorePhotosToolStripMenuItem.Name = "restorePhotosToolStripMenuItem";
            this.restorePhotosToolStripMenuItem.Text = "&Photos...";
            this.restorePhotosToolStripMenuItem.Click += new System.EventHandler(this.restorePhotosToolStripMenuItem_Click);
            // 
            // restoreVideosToolStripMenuItem
            // 
            this.restoreVideosToolStripMenuItem.Name = "restoreVideosToolStripMenuItem";
            this.restoreVideosToolStripMenuItem.Text = "&Videos...";
            this.restoreVideosToolStripMenuItem.Click += new System.EventHandler(this.restoreVideosToolStripMenuItem_Click);
            // 
            // restoreRecordingsToolStripMenuItem
            // 
            this.restoreRecordingsToolStripMenuItem.Name = "restoreRecordingsToolStripMenuItem";
            this.restoreRecordingsToolStripMenuItem.Text = "&Recordings...";
            this.restoreRecordingsToolStripMenuItem.Click += new System.EventHandler(this.restoreRecordingsToolStripMenuItem_Click);
            // 
            // restoreVoicemailToolStripMenuItem
            // 
            this.restoreVoicemailToolStripMenuItem.Name = "restoreVoicemailToolStripMenuItem";
            this.restoreVoicemailToolStripMenuItem.Text = "Voice&mail...";
            this.restoreVoicemailToolStripMenuItem.Click += new System.EventHandler(this.restoreVoicemailToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // restoreCheckedToolStripMenuItem
            // 
            this.restoreCheckedToolStripMenuItem.Name = "restoreCheckedToolStripMenuItem";
            this.restoreCheckedToolStripMenuItem.Text = "C&hecked files...";
            this.restoreCheckedToolStripMenuItem.Click += new System.EventHandler(this.restoreCheckedToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // checkAllToolStripMenuItem
            // 
            this.checkAllToolStripMenuItem.Name = "checkAllToolStripMenuItem";
            this.checkAllToolStripMenuItem.Text = "Check &all";
            this.checkAllToolStripMenuItem.Click += new System.EventHandler(this.checkAllToolStripMenuItem_Click);
            // 
            // checkNoneToolStripMenuItem
            // 
            this.checkNoneToolStripMenuItem.Name = "checkNoneToolStripMenuItem";
            this.checkNoneToolStripMenuItem.Text = "Check &none";
            this.checkNoneToolStripMenuItem.Click += new System.EventHandler(this.checkNoneToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contactsToolStripMenuItem,
            this.calendarToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Text = "&View";
            // 
            // contactsToolStripMenuItem
            // 
            this.contactsToolStripMenuItem.Name = "contactsToolStripMenuItem";
            this.contactsToolStripMenuItem.Text = "&Contacts...";
            this.contactsToolStripMenuItem.Click += new System.EventHandler(this.contactsToolStripMenuItem_Click);
            // 
            // calendarToolStripMenuItem
            // 
            this.calendarToolStripMenuItem.Name = "calendarToolStripMenuItem";
            this.calendarToolStripMenuItem.Text = "C&alendar...";
            this.calendarToolStripMenuItem.Click += new System.EventHandler(this.calendarToolStripMenuItem_Click);
            // 
            // lblBackups
            // 
            this.lblBackups.AutoSize = true;
            this.lblBackups.Location = new System.Drawing.Point(12, 33);
            this.lblBackups.Name = "lblBackups";
            this.lblBackups.Size = new System.Drawing.Size(52, 13);
            this.lblBackups.TabIndex = 1;
            this.lblBackups.Text = "&Backups:";
            // 
            // lstBackups
            // 
            this.lstBackups.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lstBackups.FormattingEnabled = true;
            this.lstBackups.IntegralHeight = false;
            this.lstBackups.Location = new System.Drawing.Point(12, 50);
            this.lstBackups.Name = "lstBackups";
            this.lstBackups.Size = new System.Drawing.Size(240, 503);
            this.lstBackups.TabIndex = 2;
            this.lstBackups.SelectedIndexChanged += new System.EventHandler(this.lstBackups_SelectedIndexChanged);
            // 
            // btnRegister
            // 
            this.btnRegister.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRegister.Location = new System.Drawing.Point(12, 561);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(240, 27);
            this.btnRegister.TabIndex = 3;
            this.btnRegister.Text = "&Register";
            this.btnRegister.UseVisualStyleBackColor = true;
            this.btnRegister.Click += new System.EventHandler(this.register_Click);
            // 
            // picDevice
            // 
            this.picDevice.Location = new System.Drawing.Point(264, 50);
            this.picDevice.Name = "picDevice";
            this.picDevice.Size = new System.Drawing.Size(96, 144);
            this.picDevice.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picDevice.TabIndex = 4;
            this.picDevice.TabStop = false;
            // 
            // txtDetails
            // 
            this.txtDetails.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDetails.Location = new System.Drawing.Point(372, 50);
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDetails.Size = new System.Drawing.Size(416, 276);
            this.txtDetails.TabIndex = 5;
            // 
            // lblFiles
            // 
            this.lblFiles.AutoSize = true;
            this.lblFiles.Location = new System.Drawing.Point(264, 336);
            this.lblFiles.Name = "lblFiles";
            this.lblFiles.Size = new System.Drawing.Size(31, 13);
            this.lblFiles.TabIndex = 6;
            this.lblFiles.Text = "F&iles:";
            // 
            // treeFiles
            // 
            this.treeFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeFiles.CheckBoxes = true;
            this.treeFiles.Location = new System.Drawing.Point(264, 353);
            this.treeFiles.Name = "treeFiles";
            this.treeFiles.Size = new System.Drawing.Size(524, 235);
            this.treeFiles.TabIndex = 7;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.treeFiles);
            this.Controls.Add(this.lblFiles);
            this.Controls.Add(this.txtDetails);
            this.Controls.Add(this.picDevice);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.lstBackups);
            this.Controls.Add(this.lblBackups);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "iPhone Backup Extractor";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picDevice)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
