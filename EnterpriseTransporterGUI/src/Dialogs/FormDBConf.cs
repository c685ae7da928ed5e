/*
 * Edits the saved, named SQL Server connections and picks one for the source or the destination
 * side, as chosen by isSource at construction. Picking a name parses its stored connection string
 * back into the fields, and Save builds a string from the fields and stores it. Test and Select
 * both run Impersonate first, which sets this side's Windows logon on databaseModel. Test then
 * opens a throwaway connection and records whether it worked. Select writes the name to
 * databaseModel, manifestModel and PropertiesModel and closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Keeps the named database connections and selects the source or destination domain's one.
    /// </summary>
    public class FormDBConf : Form
    {
        /// <summary>
        /// These captions are both the combo box items and the values compared with SelectedItem,
        /// so renaming one changes how stored strings are shown and built.
        /// </summary>
        private const string sqlAuthentication = "SQL Server Authentication";
        private const string windowsAuthentication = "Windows Authentication";

        // LogonUser: LOGON32_LOGON_NEW_CREDENTIALS with LOGON32_PROVIDER_WINNT50, credentials for the network only
        private const int logOnType = 9;
        private const int logOnProvider = 3;

        private IContainer components;
        private ListBox listBoxConnections;
        private GroupBox groupBox1;
        private Label label1;
        private TextBox textBoxLabel;
        private Label label2;
        private TextBox textBoxServer;
        private Label label3;
        private TextBox textBoxDatabase;
        private Label label4;
        private ComboBox comboBoxAuthentication;
        private Label label5;
        private TextBox textBoxUser;
        private Label label6;
        private TextBox textBoxPassword;
        private Button buttonNew;
        private Button buttonSave;
        private Button buttonDelete;
        private Button buttonTest;
        private Button buttonHelp;
        private Button buttonSelect;
        private Button buttonClose;
        private ManifestModel manifestModel;
        private DatabaseModel databaseModel;
        /// <summary>
        /// Chooses the side that every read and write in this form goes to: the srcDbLabel or
        /// destDbLabel property, and the source or destination members of the models.
        /// </summary>
        private bool isSource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The group box rows are placed 27 pixels apart, so row i sits at y = 25 + 27i and the
        /// Password row, i = 5, lands at y = 160. The four action buttons step 77 pixels from x =
        /// 180, giving 180, 257, 334 and 411.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBoxConnections = new ListBox();
            this.groupBox1 = new GroupBox();
            this.label1 = new Label();
            this.textBoxLabel = new TextBox();
            this.label2 = new Label();
            this.textBoxServer = new TextBox();
            this.label3 = new Label();
            this.textBoxDatabase = new TextBox();
            this.label4 = new Label();
            this.comboBoxAuthentication = new ComboBox();
            this.label5 = new Label();
            this.textBoxUser = new TextBox();
            this.label6 = new Label();
            this.textBoxPassword = new TextBox();
            this.buttonNew = new Button();
            this.buttonSave = new Button();
            this.buttonDelete = new Button();
            this.buttonTest = new Button();
            this.buttonHelp = new Button();
            this.buttonSelect = new Button();
            this.buttonClose = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // listBoxConnections
            //
            this.listBoxConnections.Location = new Point(12, 12);
            this.listBoxConnections.Name = "listBoxConnections";
            this.listBoxConnections.Size = new Size(160, 212);
            this.listBoxConnections.TabIndex = 0;
            this.listBoxConnections.SelectedIndexChanged += new EventHandler(this.listBoxConnections_SelectedIndexChanged);
            //
            // labels and fields
            //
            Label[] labels = { this.label1, this.label2, this.label3, this.label4, this.label5, this.label6 };
            string[] captions = { "Name:", "SQL Server:", "Database:", "Authentication:", "User name:", "Password:" };
            Control[] fields = { this.textBoxLabel, this.textBoxServer, this.textBoxDatabase, this.comboBoxAuthentication, this.textBoxUser, this.textBoxPassword };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(7, 25 + i * 27);
                labels[i].Name = "label" + (i + 1);
                labels[i].Text = captions[i];
                fields[i].Location = new Point(95, 22 + i * 27);
                fields[i].Size = new Size(200, 20);
                fields[i].TabIndex = i;
                this.groupBox1.Controls.Add(labels[i]);
                this.groupBox1.Controls.Add(fields[i]);
            }
            this.textBoxLabel.Name = "textBoxLabel";
            this.textBoxServer.Name = "textBoxServer";
            this.textBoxDatabase.Name = "textBoxDatabase";
            this.comboBoxAuthentication.Name = "comboBoxAuthentication";
            this.comboBoxAuthentication.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxAuthentication.Items.AddRange(new object[] { sqlAuthentication, windowsAuthentication });
            this.comboBoxAuthentication.SelectedIndex = 0;
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            //
            // groupBox1
            //
            this.groupBox1.Location = new Point(180, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(305, 185);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection";
            //
            // buttons
            //
            Button[] buttons = { this.buttonNew, this.buttonSave, this.buttonDelete, this.buttonTest };
            string[] texts = { "New", "Save", "Delete", "Test" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Location = new Point(180 + i * 77, 199);
                buttons[i].Name = "button" + texts[i];
                buttons[i].Size = new Size(75, 23);
                buttons[i].TabIndex = 2 + i;
                buttons[i].Text = texts[i];
                buttons[i].UseVisualStyleBackColor = true;
            }
            this.buttonNew.Click += new EventHandler(this.buttonNew_Click);
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            this.buttonTest.Click += new EventHandler(this.buttonTest_Click);
            //
            // buttonHelp
            //
            this.buttonHelp.Location = new Point(12, 238);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new Size(75, 23);
            this.buttonHelp.TabIndex = 8;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new EventHandler(this.buttonHelp_Click);
            //
            // buttonSelect
            //
            this.buttonSelect.Location = new Point(329, 238);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new Size(75, 23);
            this.buttonSelect.TabIndex = 6;
            this.buttonSelect.Text = "Select";
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new EventHandler(this.buttonSelect_Click);
            //
            // buttonClose
            //
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(410, 238);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 7;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            //
            // FormDBConf
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(497, 270);
            this.Controls.Add(this.listBoxConnections);
            this.Controls.Add(this.groupBox1);
            this.Controls.AddRange(buttons);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonSelect);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDBConf";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <param name="isSource">true to configure the source domain, false for the destination</param>
        public FormDBConf(ManifestModel manifestModel, DatabaseModel databaseModel, bool isSource)
        {
            this.manifestModel = manifestModel;
            this.databaseModel = databaseModel;
            this.isSource = isSource;
            // InitializeComponent must come before LoadConnections, which needs the list box.
            // Selecting the stored name there raises SelectedIndexChanged, which fills the fields.
            InitializeComponent();
            this.Text = isSource ? "Source Database Configuration" : "Destination Database Configuration";
            LoadConnections(PropertiesModel.Instance[isSource ? "srcDbLabel" : "destDbLabel"]);
        }

        /// <summary>
        /// Lists the named connections and selects one
        /// </summary>
        private void LoadConnections(string label)
        {
            // Clearing first keeps repeated reloads from duplicating names. The dictionary is
            // sorted, so the names appear in key order.
            this.listBoxConnections.Items.Clear();
            foreach (string name in PropertiesModel.GetDBList().Keys)
            {
                this.listBoxConnections.Items.Add(name);
            }
            // A null or unknown label leaves nothing selected and the fields untouched.
            this.listBoxConnections.SelectedItem = label;
        }

        private void listBoxConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            string label = this.listBoxConnections.SelectedItem as string;
            SortedDictionary<string, string> dbList = PropertiesModel.GetDBList();
            // Also reached with no item when the selection is cleared, as New does, so the fields
            // keep what they hold.
            if (label == null || !dbList.ContainsKey(label))
            {
                return;
            }
            // The stored string is parsed afresh each time. For example, "Data Source=srv;Initial
            // Catalog=db;Integrated Security=True" gives server srv, database db, Windows
            // authentication, and an empty user and password.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(dbList[label]);
            this.textBoxLabel.Text = label;
            this.textBoxServer.Text = builder.DataSource;
            this.textBoxDatabase.Text = builder.InitialCatalog;
            this.comboBoxAuthentication.SelectedItem = builder.IntegratedSecurity ? windowsAuthentication : sqlAuthentication;
            this.textBoxUser.Text = builder.UserID;
            this.textBoxPassword.Text = builder.Password;
        }

        /// <summary>
        /// The connection string of the fields; Windows authentication keeps no user and password
        /// </summary>
        private string BuildConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // Server, database and user are trimmed but the password is not, so any spaces in it
            // are kept.
            builder.DataSource = this.textBoxServer.Text.Trim();
            builder.InitialCatalog = this.textBoxDatabase.Text.Trim();
            if ((string)this.comboBoxAuthentication.SelectedItem == windowsAuthentication)
            {
                // For server srv and database db this yields "Data Source=srv;Initial
                // Catalog=db;Integrated Security=True".
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = this.textBoxUser.Text.Trim();
                builder.Password = this.textBoxPassword.Text;
            }
            return builder.ConnectionString;
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
            // Clearing the selection raises SelectedIndexChanged with no item, which returns
            // early, so the blanking below is not overwritten.
            this.listBoxConnections.ClearSelected();
            this.textBoxLabel.Clear();
            this.textBoxServer.Clear();
            this.textBoxDatabase.Clear();
            this.textBoxUser.Clear();
            this.textBoxPassword.Clear();
            this.comboBoxAuthentication.SelectedIndex = 0;
            this.textBoxLabel.Focus();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            string label = this.textBoxLabel.Text.Trim();
            // Only the name, server and database are required; the user and password may be empty.
            if (label.Length == 0 || this.textBoxServer.Text.Trim().Length == 0 || this.textBoxDatabase.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "A connection needs a name, a SQL Server and a database.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string connectionString = BuildConnectionString();
            // There are three cases: a new name is added; a name equal to this side's selected
            // connection goes through the side-specific update; any other existing name is updated
            // generally.
            if (!PropertiesModel.GetDBList().ContainsKey(label))
            {
                PropertiesModel.AddDBConnection(label, connectionString);
            }
            else if (label == PropertiesModel.Instance[isSource ? "srcDbLabel" : "destDbLabel"])
            {
                if (isSource)
                {
                    PropertiesModel.Instance.UpdateSourceDBConnection(label, connectionString);
                }
                else
                {
                    PropertiesModel.Instance.UpdateDestinationDBConnection(label, connectionString);
                }
            }
            else
            {
                PropertiesModel.UpdateDBConnection(label, connectionString);
            }
            // Reloading and reselecting the saved name refills the fields from the stored string,
            // so they show what was actually kept.
            LoadConnections(label);
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            string label = this.listBoxConnections.SelectedItem as string;
            if (label == null)
            {
                return;
            }

            // Deleting clears this side's selection; a selection of another name stays
            string selected = PropertiesModel.Instance[isSource ? "srcDbLabel" : "destDbLabel"];
            if (isSource)
            {
                PropertiesModel.Instance.DeleteSourceDBConnection(label);
            }
            else
            {
                PropertiesModel.Instance.DeleteDestinationDBConnection(label);
            }
            // When another name was selected, it is written back for this side after the delete.
            // When none was selected, neither branch runs.
            if (selected != null && selected != label)
            {
                if (isSource)
                {
                    PropertiesModel.Instance.UpdateSourceDBConnectionName(selected);
                }
                else
                {
                    PropertiesModel.Instance.UpdateDestinationDBConnectionName(selected);
                }
            }
            else if (selected == label)
            {
                // The removed name was this side's selection, so the manifest's label for this
                // side is cleared.
                if (isSource)
                {
                    manifestModel.SetSrcDBLabel(null);
                }
                else
                {
                    manifestModel.SetDestDBLabel(null);
                }
            }
            buttonNew_Click(sender, e);
            LoadConnections(null);
        }

        /// <summary>
        /// Logs on the Windows user of the fields for this side's connections, if one is given
        /// </summary>
        private bool Impersonate()
        {
            // Impersonation applies only to Windows authentication with a user name typed. With no
            // name, integrated security uses the account the program runs under.
            bool impersonate = (string)this.comboBoxAuthentication.SelectedItem == windowsAuthentication && this.textBoxUser.Text.Trim().Length > 0;
            if (impersonate)
            {
                string[] user = this.textBoxUser.Text.Trim().Split(new char[] { '\\' }, 2);
                string domain = user.Length > 1 ? user[0] : ".";
                string name = user[user.Length - 1];
                bool loggedOn = isSource ?
                    databaseModel.GetSourceImpersonationAccessToken(name, domain, this.textBoxPassword.Text, logOnType, logOnProvider) :
                    databaseModel.GetDestinationImpersonationAccessToken(name, domain, this.textBoxPassword.Text, logOnType, logOnProvider);
                // On a failed logon, this side's impersonation flag is left as it was and the
                // caller stops.
                if (!loggedOn)
                {
                    MessageBox.Show(this, "Windows logon failed for " + this.textBoxUser.Text.Trim() + ".", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            // The flag is written even when false, so switching to SQL Server authentication turns
            // impersonation off for this side.
            if (isSource)
            {
                databaseModel.ImpersonateSourceConnection = impersonate;
            }
            else
            {
                databaseModel.ImpersonateDestinationConnection = impersonate;
            }
            return true;
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            // Impersonate runs first so that this side's logon token and flag are in place before
            // the connection opens.
            if (!Impersonate())
            {
                return;
            }

            BesDatabase database = isSource ? (BesDatabase)SourceDatabase.Instance : DestinationDatabase.Instance;
            bool tested = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                using (SqlConnection connection = new SqlConnection(BuildConnectionString()))
                {
                    database.OpenConnection(connection);
                    tested = true;
                }
                MessageBox.Show(this, "The connection succeeded.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Only SQL errors, malformed connection strings and invalid operations count as a
                // failed test. Any other exception is rethrown with its stack intact, and the
                // tested flag is not updated.
                if (!(ex is SqlException || ex is ArgumentException || ex is InvalidOperationException))
                {
                    throw;
                }
                Log.Error("Database connection test failed: {0}", ex.Message);
                MessageBox.Show(this, "The connection failed:\n\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // A handled failure records false, so an earlier success for this side does not
            // outlive a failed retest.
            if (isSource)
            {
                databaseModel.SrcDBConnTested = tested;
            }
            else
            {
                databaseModel.DestDBConnTested = tested;
            }
        }

        /// <summary>
        /// Uses the chosen connection for this side of the migration
        /// </summary>
        private void buttonSelect_Click(object sender, EventArgs e)
        {
            // The name comes from the list's selection, but Impersonate reads the fields, which
            // may hold unsaved edits.
            string label = this.listBoxConnections.SelectedItem as string;
            if (label == null)
            {
                MessageBox.Show(this, "Select a connection first.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!Impersonate())
            {
                return;
            }

            // The name goes to all three stores for this side: the database model, the manifest
            // and the saved properties.
            if (isSource)
            {
                databaseModel.SrcDBLabel = label;
                manifestModel.SetSrcDBLabel(label);
                PropertiesModel.Instance.UpdateSourceDBConnectionName(label);
            }
            else
            {
                databaseModel.DestDBLabel = label;
                manifestModel.SetDestDBLabel(label);
                PropertiesModel.Instance.UpdateDestinationDBConnectionName(label);
            }
            // Setting DialogResult makes the caller's ShowDialog return OK; Close then ends the
            // modal loop.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // ShowDialog does not dispose a form, so it is disposed once the help window closes.
            FormOnlineHelpView form = new FormOnlineHelpView(OnlineHelp.OnlineHelpUriBuilder(OnlineHelp.HelpDbConfig));
            form.ShowDialog();
            form.Dispose();
        }
    }
}
