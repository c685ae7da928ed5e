/*
 * Drives the GUI dialogs as a user would. The helpers find a control by name anywhere in a form,
 * set its text or click it and then pump pending Windows Forms messages, and WhenShown drives a
 * modal dialog from a timer while answering any other modal form that shows meanwhile. Each test
 * then checks what the dialog left in PropertiesModel, the application configuration, the manifest
 * or the DataTable it was handed. Shared state such as the configuration file and the Notes
 * registry value is restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Torrora.Enterprise.Brk.EnterpriseTransporterGUI;
using Xunit;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter.Tests
{
    /// <summary>
    /// The dialogs that FormMainDialog and FormUserConfig open, driven through their own controls.
    /// </summary>
    public class DialogTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            // Find with searchAllChildren true looks inside group boxes and panels; Single throws
            // when the name is missing or used twice, so a renamed control fails the test at once.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
            // DoEvents runs whatever the click queued before the test inspects the result.
            Application.DoEvents();
        }

        private static void Type(Form form, string textBox, string text)
        {
            // Setting Text raises TextChanged, so handlers that react to typing, such as one
            // enabling a button, run as well.
            Find<TextBox>(form, textBox).Text = text;
        }

        [Fact]
        public void DatabaseDialogKeepsAndSelectsAConnection()
        {
            // Under mono a configuration file never loses its last connection string, so one more stays
            Domains.Connection("Destination", "Data Source=127.0.0.1,1433;Initial Catalog=BESDest");
            ManifestModel manifest = new ManifestModel();
            manifest.Load(Domains.Manifest(), Domains.Xsd);
            using (FormDBConf form = new FormDBConf(manifest, new DatabaseModel(), true))
            {
                form.Show();
                Type(form, "textBoxLabel", "Dialog Source");
                Type(form, "textBoxServer", "127.0.0.1,1433");
                Type(form, "textBoxDatabase", "BESSource");
                Type(form, "textBoxUser", "sa");
                Type(form, "textBoxPassword", "pw");
                Click(form, "buttonSave");
                // Save stores the entry under its label in the connection list, with the database
                // box as its Initial Catalog.
                Assert.Contains("Initial Catalog=BESSource", PropertiesModel.GetDBList()["Dialog Source"]);

                Find<ListBox>(form, "listBoxConnections").SelectedItem = "Dialog Source";
                Click(form, "buttonSelect");
                // Select records the chosen label both in PropertiesModel under srcDbLabel and in
                // the manifest as SourceLabel.
                Assert.Equal("Dialog Source", PropertiesModel.Instance["srcDbLabel"]);
                Assert.Equal("Dialog Source", manifest.SourceLabel);
            }

            using (FormDBConf form = new FormDBConf(manifest, new DatabaseModel(), true))
            {
                form.Show();
                // A second dialog on the same manifest shows the saved source, so the selection
                // outlived the first dialog.
                Assert.Equal("BESSource", Find<TextBox>(form, "textBoxDatabase").Text);
                Click(form, "buttonDelete");
                Assert.False(PropertiesModel.GetDBList().ContainsKey("Dialog Source"));
                // Delete removes the entry and also clears srcDbLabel, so no label points at a
                // connection that is gone.
                Assert.Null(PropertiesModel.Instance["srcDbLabel"]);
            }
        }

        [Fact]
        public void FindUsersAddsSourceUsersOnce()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                // FormFindUsers searches the source instance, so it is initialized first.
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                DataTable users = new ManifestModel().GetUserDataTable(null);
                // The strings are the defaults given to each user added: destination server,
                // group, policy, software configuration and two blanks.
                using (FormFindUsers form = new FormFindUsers(users, "BES-DST-01", "Sales", "Executives", "Standard", "", ""))
                {
                    form.Show();
                    Type(form, "textBoxSearch", "carol");
                    Click(form, "buttonSearch");
                    ListView found = Find<ListView>(form, "listViewUsers");
                    Assert.Equal(1, found.Items.Count);
                    found.Items[0].Selected = true;
                    Click(form, "buttonAdd");
                    // The same user is added a second time; the result below is still a single
                    // row.
                    found.Items[0].Selected = true;
                    Click(form, "buttonAdd");
                }
                // Rows.Find works only on a table with a primary key, so GetUserDataTable keys the
                // rows by address.
                DataRow row = users.Rows.Find("carol@example.com");
                Assert.Equal(1, users.Rows.Count);
                // SourceServer comes from the source database, not from the defaults passed in.
                Assert.Equal("BES-SRC-01", row["SourceServer"]);
                Assert.Equal("Sales", row["DestinationGroup"]);
                Assert.Equal("Executives", row["DestinationPolicy"]);
            }
        }

        [Fact]
        public void EmailSettingsAreKeptForTheNextRun()
        {
            // The settings go back as they were, so that later runs send no e-mail
            string configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            // The file is read as text first so the finally block can put back its exact content
            // whatever the dialog writes.
            string saved = File.ReadAllText(configFile);
            try
            {
                using (FormEmailConfig form = new FormEmailConfig())
                {
                    form.Show();
                    Find<CheckBox>(form, "checkBoxEnabled").Checked = true;
                    Type(form, "textBoxsmtpServer", "127.0.0.1");
                    Type(form, "textBoxsmtpPort", "2525");
                    // Enter in the body is a line break, not the OK button
                    TextBox body = Find<TextBox>(form, "textBoxnoticeSmtpBody");
                    // 0x100 is the Windows key-down message; PreProcessMessage returning false
                    // means Enter is left to the text box and not taken by the form.
                    Message enter = Message.Create(body.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
                    Assert.False(body.PreProcessMessage(ref enter));
                    Type(form, "textBoxnoticeSmtpBody", "Moved to %DEST_BES_NAME%");
                    Click(form, "buttonOK");
                }
                // The new values reach PropertiesModel in memory and, checked below, the saved
                // configuration file.
                Assert.Equal("127.0.0.1", PropertiesModel.Instance["smtpServer"]);
                Assert.Equal("2525", PropertiesModel.Instance["smtpPort"]);
                Assert.Equal("true", PropertiesModel.Instance["noticeEmailEnabled"]);
                // Opened again rather than reused, so the values are read from the file the dialog
                // saved.
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                Assert.Equal("2525", config.AppSettings.Settings["smtpPort"].Value);
                Assert.Equal("Moved to %DEST_BES_NAME%", config.AppSettings.Settings["noticeSmtpBody"].Value);
                // The dialog stores encryptConnectionStrings as false along with the e-mail
                // settings.
                Assert.Equal("false", config.AppSettings.Settings["encryptConnectionStrings"].Value);
            }
            finally
            {
                File.WriteAllText(configFile, saved);
                // RefreshSection drops the cached appSettings so later reads see the restored
                // file.
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        [Fact]
        public void DominoDialogNeedsAPasswordAndFindsNotes()
        {
            // Install sets the Notes registry value the dialog looks for; the finally block
            // empties Path again.
            NotesTests.Install();
            try
            {
                // Password and ini path are cleared so the dialog starts empty and has to find the
                // ini itself.
                PropertiesModel.Instance.Remove("dominoPassword");
                Notes.NotesIniPath = null;
                using (FormDominoConfig form = new FormDominoConfig(false))
                {
                    form.Show();
                    // OK stays disabled until a password is typed.
                    Assert.False(Find<Button>(form, "buttonOK").Enabled);
                    Type(form, "textBoxPassword", "secret");
                    Assert.True(Find<Button>(form, "buttonOK").Enabled);
                    Click(form, "buttonOK");
                }
                Assert.Equal("secret", PropertiesModel.Instance["dominoPassword"]);
                // After OK, NotesIniPath is set and InitNotesSession returns a session.
                Assert.NotNull(Notes.NotesIniPath);
                Assert.NotNull(Notes.InitNotesSession());
            }
            finally
            {
                Registry.SetValue(NotesTests.NotesKey, "Path", "");
            }
        }

        [Fact]
        public void InformationDialogsShowWhatTheyAreGiven()
        {
            // The address comes from the GUI's own OnlineHelp builder, so the test compares with
            // what the application itself would show.
            Uri help = OnlineHelpUri();
            using (FormOnlineHelpView form = new FormOnlineHelpView(help))
            {
                form.Show();
                Assert.Equal(help.ToString(), Find<TextBox>(form, "textBoxAddress").Text);
            }
            using (AboutBox form = new AboutBox())
            {
                form.Show();
                // The label reads "Version " followed by the assembly version as Version.ToString
                // gives it.
                Assert.Equal("Version " + typeof(AboutBox).Assembly.GetName().Version, Find<Label>(form, "labelVersion").Text);
                Assert.Contains("Copyright", Find<Label>(form, "labelCopyright").Text);
            }
            // The first argument goes to the message label and the second to the details box
            // unchanged.
            using (ExceptionMessageBox form = new ExceptionMessageBox("Something failed", "System.Exception: details"))
            {
                form.Show();
                Assert.Equal("Something failed", Find<Label>(form, "labelMessage").Text);
                Assert.Equal("System.Exception: details", Find<TextBox>(form, "textBoxDetails").Text);
            }
        }

        /// <summary>
        /// Drives the next modal dialog of type T once it shows, as a user would; any other dialog that
        /// shows meanwhile (a message box) is noted and answered OK, so that a test fails instead of waiting
        /// </summary>
        private static List<string> WhenShown<T>(Action<T> drive) where T : Form
        {
            List<string> others = new List<string>();
            bool driven = false;
            // A Windows Forms timer ticks on the UI thread, so it keeps running inside the modal
            // loop of ShowDialog and may touch forms directly.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                List<Form> open = Application.OpenForms.Cast<Form>().ToList();
                // Each other modal form is recorded by the text of its controls and closed by
                // setting DialogResult OK, which ends its modal loop.
                foreach (Form other in open.Where(f => f.Modal && !(f is T)))
                {
                    others.Add(string.Join(" ", other.Controls.Cast<Control>().Select(c => c.Text)));
                    other.DialogResult = DialogResult.OK;
                }
                // Only a visible T counts, so a form created but not yet shown is not driven.
                T dialog = open.OfType<T>().FirstOrDefault(f => f.Visible);
                // driven makes drive run once; after that the timer waits for T to disappear.
                if (!driven && dialog != null)
                {
                    driven = true;
                    // Posted, so that this tick ends and the timer goes on answering message boxes
                    dialog.BeginInvoke((Action)(() => drive(dialog)));
                }
                else if (driven && dialog == null)
                {
                    // Once the driven dialog is gone the timer stops itself.
                    timer.Dispose();
                }
            };
            timer.Start();
            // The list is returned at once and filled by later ticks, so the caller reads it only
            // after the dialog has closed.
            return others;
        }

        [Fact]
        public void ManifestDetailsSavesFoundUsersWithTheDefaultsAppliedToAllButTheDeletedOne()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                ManifestModel manifest = new ManifestModel();
                manifest.Load(Domains.Manifest(), Domains.Xsd);
                string deleted;
                using (FormUserConfig form = new FormUserConfig(manifest, new DatabaseModel()))
                {
                    form.Show();
                    // Arranged before the click, because buttonFindUsers opens FormFindUsers
                    // modally and the click returns only once it closes.
                    WhenShown<FormFindUsers>(find =>
                    {
                        // example.com matches all three source users, who are all selected and
                        // added with one click.
                        Type(find, "textBoxSearch", "example.com");
                        Click(find, "buttonSearch");
                        foreach (ListViewItem item in Find<ListView>(find, "listViewUsers").Items)
                        {
                            item.Selected = true;
                        }
                        Click(find, "buttonAdd");
                        // Close ends the modal loop so the click on buttonFindUsers can return.
                        find.Close();
                    });
                    Click(form, "buttonFindUsers");

                    // Under mono the grid of an empty manifest began a row of its own and hid the last user found
                    DataGridView grid = Find<DataGridView>(form, "dataGridViewManifest");
                    // Four rows: the three users found plus the grid's row for a new user.
                    Assert.Equal(4, grid.Rows.Count);
                    Find<ComboBox>(form, "comboBoxGroups").SelectedItem = "Sales";
                    Click(form, "buttonSelectAll");
                    // With every row selected, Sales is applied as each user's destination group,
                    // checked at the end.
                    Click(form, "buttonApplyToSelected");
                    // Under mono Delete Selected took another user off the grid and kept the selected one
                    deleted = grid.Rows[0].Cells["Email"].Value.ToString();
                    // ClearSelection undoes Select All, so only row 0 is removed.
                    grid.ClearSelection();
                    grid.Rows[0].Selected = true;
                    Click(form, "buttonDelete");
                    Click(form, "buttonDone");
                    // Done returns OK after writing the grid back to the manifest that GetUsers
                    // reads below.
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }
                // The expected addresses are already in alphabetical order, matching the OrderBy
                // on the actual ones.
                Assert.Equal(new[] { "alice@example.com", "bob@example.com", "carol@example.com" }.Where(e => e != deleted),
                             manifest.GetUsers(null).Select(u => u.Email).OrderBy(e => e));
                Assert.All(manifest.GetUsers(null), u => Assert.Equal("Sales", u.DestGroup));
            }
        }

        [Fact]
        public void ManifestDetailsAddsTheUsersTypedIntoTheNewRowAndDropsAnEmptyOne()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                ManifestModel manifest = new ManifestModel();
                manifest.Load(Domains.Manifest(), Domains.Xsd);
                using (FormUserConfig form = new FormUserConfig(manifest, new DatabaseModel()))
                {
                    form.Show();
                    // Under mono entering the new row of an empty grid ended the program (NoNullAllowedException on Email)
                    DataGridView grid = Find<DataGridView>(form, "dataGridViewManifest");
                    foreach (string email in new[] { "dana@north.test", "eli@north.test", "fay@north.test" })
                    {
                        // Under mono the grid followed the list from the first user to the last one and the address replaced it
                        grid.CurrentCell = grid["Email", 0];
                        grid.CurrentCell = grid["Email", grid.NewRowIndex];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = email;
                        // Leaving the cell for DestinationServer commits the typed address as a
                        // new user, who gets BES-DST-01 without any server typed.
                        grid.CurrentCell = grid["DestinationServer", grid.NewRowIndex];
                    }
                    // Entering the new row once more and leaving it for row 0 starts an empty row
                    // that must be neither counted nor saved.
                    grid.CurrentCell = grid["Email", grid.NewRowIndex];
                    grid.CurrentCell = grid["Email", 0];
                    // The count box shows 3, without the empty row.
                    Assert.Equal("3", Find<TextBox>(form, "textBoxUserCount").Text);
                    Click(form, "buttonDone");
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }
                Assert.Equal(new[] { "dana@north.test", "eli@north.test", "fay@north.test" }, manifest.GetUsers(null).Select(u => u.Email).OrderBy(e => e));
                Assert.All(manifest.GetUsers(null), u => Assert.Equal("BES-DST-01", u.DestServiceName));
            }
        }

        [Fact]
        public void ManifestDetailsShowsTheMvsPickersInsideTheDefaults()
        {
            // Both domains get the SQL in MigrationTests.Mvs; the destination also gets one PBX
            // gateway and one class of service to list.
            using (SqlServerStandIn sql = new SqlServerStandIn("BESSource", MigrationTests.Mvs, "BESDest", MigrationTests.Mvs +
                "INSERT INTO PBXGateways (Id, Name) VALUES (7, 'PBX-East'); INSERT INTO ClassOfServices (Id, Name) VALUES (8, 'Standard Voice');"))
            {
                Assert.True(SourceDatabase.Instance.Initialize(sql.ConnectionString("BESSource")));
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                ManifestModel manifest = new ManifestModel();
                manifest.Load(Domains.Manifest(), Domains.Xsd);
                // With this option set the form shows the PBX gateway and class of service
                // pickers.
                manifest.SetMigrateMvsOption(true);
                using (FormUserConfig form = new FormUserConfig(manifest, new DatabaseModel()))
                {
                    form.Show();
                    GroupBox defaults = Find<GroupBox>(form, "groupBox4");
                    foreach (string name in new[] { "comboBoxPbxGateway", "comboBoxClassOfService" })
                    {
                        ComboBox picker = Find<ComboBox>(form, name);
                        // Right is in the parent's coordinates, so comparing it with the group
                        // box's client width shows the picker is not cut off; the message reports
                        // where it ends.
                        Assert.True(picker.Visible && picker.Right <= defaults.ClientSize.Width, name + " ends at " + picker.Right);
                    }
                    // The defaults box must end before the Add Users box begins, so the two do not
                    // overlap.
                    Assert.True(defaults.Right <= Find<GroupBox>(form, "groupBoxAddUsers").Left);
                    Assert.Contains("PBX-East", Find<ComboBox>(form, "comboBoxPbxGateway").Items.Cast<object>());
                }
            }
        }

        [Fact]
        public void BasCredentialsAreKeptWithoutAWarning()
        {
            using (SqlServerStandIn sql = new SqlServerStandIn())
            {
                Assert.True(DestinationDatabase.Instance.Initialize(sql.ConnectionString("BESDest")));
                // Removed so the dialog starts with no stored credentials.
                PropertiesModel.Instance.Remove("basusername");
                PropertiesModel.Instance.Remove("baspassword");
                List<string> warnings;
                using (BASConfig form = new BASConfig(new DatabaseModel()))
                {
                    // WhenShown is set up before ShowDialog, which blocks; the timer drives the
                    // dialog from inside that modal loop.
                    warnings = WhenShown<BASConfig>(dialog =>
                    {
                        Type(dialog, "basUsernameTextBox", "admin");
                        Type(dialog, "basPasswordTextBox", "secret");
                        // With a domain filled in, the auth type stored below is ad_auth.
                        Type(dialog, "basDomainTextBox", "EXAMPLE");
                        Click(dialog, "buttonOK");
                    });
                    Assert.Equal(DialogResult.OK, form.ShowDialog());
                }
                // Empty means no other modal form, such as a warning, showed while the dialog was
                // driven.
                Assert.Empty(warnings);
                Assert.Equal("admin", PropertiesModel.Instance["basusername"]);
                Assert.Equal("secret", PropertiesModel.Instance["baspassword"]);
                Assert.Equal("ad_auth", PropertiesModel.Instance["basauthtype"]);
            }
        }

        private static Uri OnlineHelpUri()
        {
            Type onlineHelp = typeof(AboutBox).Assembly.GetType("Torrora.Enterprise.Brk.EnterpriseTransporterGUI.OnlineHelp");
            // OnlineHelp is found by full name in the GUI assembly, and its static
            // OnlineHelpUriBuilder is invoked with the topic path /DBConfig.
            return (Uri)onlineHelp.GetMethod("OnlineHelpUriBuilder", new[] { typeof(string) }).Invoke(null, new object[] { "/DBConfig" });
        }
    }
}
