/*
 * Dialog that searches the source database's cached user table and copies chosen users into a
 * DataTable owned by the caller. Search filters SourceDatabase.Instance.GetUsers with a
 * DataTable.Select expression and lists the matches. Add appends each selected user not already
 * present, filling the destination columns from the defaults given to the constructor. The
 * caller's table is changed in place, so the new rows show at once in anything bound to it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Finds users of the source domain by name or address and adds them to the manifest's user table.
    /// </summary>
    public class FormFindUsers : Form
    {
        private IContainer components;
        private Label label1;
        private TextBox textBoxSearch;
        private Button buttonSearch;
        private ListView listViewUsers;
        private ColumnHeader columnName;
        private ColumnHeader columnEmail;
        private ColumnHeader columnServer;
        private Button buttonAdd;
        private Button buttonClose;
        private Button buttonHelp;
        /// <summary>
        /// Rows.Contains needs this table to have a primary key, and buttonAdd_Click passes the
        /// e-mail address as that key.
        /// </summary>
        private DataTable usersTable;
        private string destServer;
        private string destGroup;
        private string destITPolicy;
        private string destSWConfig;
        private string destPbxGateway;
        private string destClassOfService;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBoxSearch = new TextBox();
            this.buttonSearch = new Button();
            this.listViewUsers = new ListView();
            this.columnName = new ColumnHeader();
            this.columnEmail = new ColumnHeader();
            this.columnServer = new ColumnHeader();
            this.buttonAdd = new Button();
            this.buttonClose = new Button();
            this.buttonHelp = new Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(130, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name or email address:";
            //
            // textBoxSearch
            //
            this.textBoxSearch.Location = new Point(140, 12);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new Size(300, 20);
            this.textBoxSearch.TabIndex = 1;
            //
            // buttonSearch
            //
            this.buttonSearch.Location = new Point(446, 10);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new Size(75, 23);
            this.buttonSearch.TabIndex = 2;
            this.buttonSearch.Text = "Search";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new EventHandler(this.buttonSearch_Click);
            //
            // listViewUsers
            //
            this.columnName.Text = "Display Name";
            this.columnName.Width = 170;
            this.columnEmail.Text = "Email Address";
            this.columnEmail.Width = 200;
            this.columnServer.Text = "BlackBerry Server";
            this.columnServer.Width = 130;
            this.listViewUsers.Columns.AddRange(new ColumnHeader[] { this.columnName, this.columnEmail, this.columnServer });
            this.listViewUsers.FullRowSelect = true;
            this.listViewUsers.HideSelection = false;
            this.listViewUsers.Location = new Point(12, 40);
            this.listViewUsers.Name = "listViewUsers";
            this.listViewUsers.Size = new Size(509, 250);
            this.listViewUsers.TabIndex = 3;
            this.listViewUsers.View = View.Details;
            //
            // buttonHelp
            //
            this.buttonHelp.Location = new Point(12, 298);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new Size(75, 23);
            this.buttonHelp.TabIndex = 6;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new EventHandler(this.buttonHelp_Click);
            //
            // buttonAdd
            //
            this.buttonAdd.Location = new Point(365, 298);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(75, 23);
            this.buttonAdd.TabIndex = 4;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            //
            // buttonClose
            //
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(446, 298);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            //
            // FormFindUsers
            //
            this.AcceptButton = this.buttonSearch;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(533, 330);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxSearch);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.listViewUsers);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormFindUsers";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Find Users";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FormFindUsers(DataTable usersTable, string destServer, string destGroup, string destITPolicy,
                             string destSWConfig, string destPbxGateway, string destClassOfService)
        {
            this.usersTable = usersTable;
            this.destServer = destServer;
            this.destGroup = destGroup;
            this.destITPolicy = destITPolicy;
            this.destSWConfig = destSWConfig;
            this.destPbxGateway = destPbxGateway;
            this.destClassOfService = destClassOfService;
            InitializeComponent();
        }

        /// <summary>
        /// Lists the source users whose display name or address contains the search text
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            // Escapes the text for a DataColumn expression: a quote is doubled, and [, * and % are
            // each wrapped in brackets so they match literally. "[" is replaced first so the
            // brackets added for * and % are not escaped again; for example "50%" becomes "50[%]".
            // Empty text gives LIKE '%%', which lists every user.
            string text = this.textBoxSearch.Text.Trim().Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
            // Reads the cached table, so no query reaches the database here; matches come back
            // sorted by DisplayName.
            DataRow[] rows = SourceDatabase.Instance.GetUsers(false).Select(
                "DisplayName LIKE '%" + text + "%' OR MailboxSMTPAddr LIKE '%" + text + "%'", "DisplayName");

            this.listViewUsers.BeginUpdate();
            this.listViewUsers.Items.Clear();
            foreach (DataRow row in rows)
            {
                ListViewItem item = new ListViewItem(row["DisplayName"].ToString());
                item.SubItems.Add(row["MailboxSMTPAddr"].ToString());
                // Users whose server row is missing have DBNull here, which ToString turns into an
                // empty column.
                item.SubItems.Add(row["ServiceName"].ToString());
                this.listViewUsers.Items.Add(item);
            }
            this.listViewUsers.EndUpdate();
        }

        /// <summary>
        /// Adds the selected users that the table does not hold yet, with the destination defaults
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.listViewUsers.SelectedItems)
            {
                string email = item.SubItems[1].Text;
                // Users already in the table are skipped and keep whatever destination values were
                // set for them there.
                if (!this.usersTable.Rows.Contains(email))
                {
                    // Values follow the table's column order: address, name, source server, then
                    // destination server, IT policy, group, software configuration, PBX gateway
                    // and class of service. Policy comes before group here, unlike the
                    // constructor's parameter order.
                    this.usersTable.Rows.Add(email, item.Text, item.SubItems[2].Text, destServer, destITPolicy, destGroup,
                                             destSWConfig, destPbxGateway, destClassOfService);
                }
            }
            // A grid showing the table may have started a new row of its own meanwhile: nobody typed in it
            foreach (DataRowView view in this.usersTable.DefaultView)
            {
                if (view.IsNew)
                {
                    // Cancelling removes the pending row instead of committing it empty.
                    view.CancelEdit();
                }
            }
            this.listViewUsers.SelectedItems.Clear();
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            FormOnlineHelpView form = new FormOnlineHelpView(OnlineHelp.OnlineHelpUriBuilder(OnlineHelp.HelpFindUsers));
            // The help dialog is modal, and a form shown with ShowDialog is not disposed when it
            // closes, hence the explicit Dispose.
            form.ShowDialog();
            form.Dispose();
        }
    }
}
