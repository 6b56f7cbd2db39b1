/*
 * Checks startup helpers through their static entry points: the unregistered state of the main
 * window, refusal of a wrong license key by the register form, version comparison, row keying in
 * QueryParser and quoted-printable encoding in VCardText. The registration tests assign
 * AppStartup.mainForm first, because the code under test updates that form and the assertions read
 * it back.
 */
using System.Windows.Forms;
using Backups;
using CalendarExport;
using Exporters;
using Xunit;

// The forms share one WinForms driver and AppStartup's static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backups.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartsUnregisteredWithTheRegisterButton()
        {
            // mainForm must be set before UpdateRegistrationUi, whose effects are read from that
            // form below.
            AppStartup.mainForm = new FormMain();
            AppStartup.UpdateRegistrationUi();
            Assert.False(AppStartup.isRegistered);
            Assert.Contains("[UNREGISTERED]", AppStartup.mainForm.Text);
            Assert.Equal("&Register", AppStartup.mainForm.btnRegister.Text);
            Assert.True(AppStartup.mainForm.registerToolStripMenuItem.Available);
        }

        [Theory]
        [InlineData("Made Up", "ipbe2 not a key ==")]
        [InlineData("", "")]
        public void AWrongKeyIsRefusedAndCleared(string name, string key)
        {
            // This runs once with a made-up name and key and once with both blank.
            AppStartup.mainForm = new FormMain();
            // Application.ProductName names the assembly that asks: the program's, not the tests'.
            RegistryValueStore registry = new RegistryValueStore("Backups");
            string written = null;
            string refusal = null;
            RegisterForm form = new RegisterForm();
            form.Show();
            form.txtName.Text = name;
            form.txtLicense.Text = key;
            // The refusal is a modal message box: note what was stored while it shows, then close it.
            Timer timer = new Timer { Interval = 50 };
            // A WinForms timer ticks on the UI thread, so it fires inside the modal box's message
            // loop. Any open form other than the two known ones is taken to be that box. Stopping
            // the timer before closing it keeps the timer from acting on a later form.
            timer.Tick += (sender, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open != form && open != AppStartup.mainForm)
                    {
                        written = registry.ReadValue("resu");
                        refusal = open.Text;
                        timer.Stop();
                        open.Close();
                        break;
                    }
                }
            };
            registry.WriteValue("user", "someone");
            timer.Start();
            // PerformClick returns only after the timer has closed the modal refusal box.
            form.btnOK.PerformClick();
            form.Close();
            Assert.Equal("Register", refusal);
            // A null read and an empty value both count as nothing stored.
            Assert.True(string.IsNullOrEmpty(written));
            Assert.False(AppStartup.isRegistered);
            Assert.Contains("[UNREGISTERED]", AppStartup.mainForm.Text);
        }

        [Fact]
        public void VersionCompareIsTrueOnlyForANewerVersion()
        {
            // Components compare as numbers, so 1.10.0 is newer than 1.2.0 even though it sorts
            // lower as text. Equal, older and unparsable versions all give false.
            Assert.True(VersionChecker.VersionCompare("1.2.0", "1.10.0"));
            Assert.False(VersionChecker.VersionCompare("1.2.0", "1.2.0"));
            Assert.False(VersionChecker.VersionCompare("1.2.0", "1.1.9"));
            Assert.False(VersionChecker.VersionCompare("1.2.0", "die"));
            // The program's own version, as AppStartup.CheckNetworkAccess passes it.
            string own = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(AppStartup).Assembly.Location).ProductVersion;
            // 99.0 is above the program's own version, so this checks that the real version string
            // parses and compares.
            Assert.True(VersionChecker.VersionCompare(own, "99.0"));
        }

        [Fact]
        public void GetRowsKeysRowsByTheirFirstColumn()
        {
            var table = new System.Collections.Generic.Dictionary<int, string[]>
            {
                { 0, new[] { "7", "a" } }, { 1, new[] { "", "b" } }, { 2, new[] { "7", "c" } },
            };
            // Rows are keyed by their first column as a number. Row 1's blank first column gives
            // key 0. The two rows with 7 share one key, and the later row, c, is kept, leaving two
            // entries.
            var rows = QueryParser.GetRows(table);
            Assert.Equal(2, rows.Count);
            Assert.Equal("c", rows[7][1]);
            Assert.Equal("b", rows[0][1]);
        }

        [Fact]
        public void EncodeWritesQuotedPrintableUtf8()
        {
            // Each = becomes =3D and the newline becomes =0A. é is written as its two UTF-8 bytes,
            // C3 and A9, after the ENCODING=QUOTED-PRINTABLE: prefix.
            Assert.Equal("ENCODING=QUOTED-PRINTABLE:a=3Db=0A=C3=A9", VCardText.Encode("a=b\né"));
        }
    }
}
