/*
 * Lets the user build the list of users to move and choose default destination server, group, IT
 * policy and software configuration, plus PBX gateway and class of service when OptionMigrateMvs
 * is on and both databases have MVS. On Load, the default combo boxes and the grid's combo columns
 * are filled from DestinationDatabase. The user table then comes from ManifestModel, either for
 * the whole manifest or, in bulk mode, for the source server picked in bulkBESComboBox. Each
 * default combo box writes its choice into a dest* field, and those fields feed new rows, imported
 * users, the Apply buttons and, on Done, the manifest. UsersGridView keeps the grid's new row
 * unbound until its edit ends and hands the typed address to CellValuePushed, where the form adds
 * the user to usersTable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using Torrora.Enterprise.Brk.EnterpriseTransporter;
using Torrora.Enterprise.Brk.EnterpriseTransporterGUI.Properties;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    public partial class FormUserConfig : Form
    {
        /// <summary>
        /// Supplies the option flags and saved defaults on load, and on Done receives the new
        /// defaults and the grid's users.
        /// </summary>
        private ManifestModel manifestModel;
        /// <summary>
        /// In bulk mode, receives the source and destination server names chosen in
        /// bulkBESComboBox.
        /// </summary>
        private DatabaseModel databaseModel;
        /// <summary>
        /// Users shown by the grid, either bound directly or through a filtering DataView.
        /// Rows.Contains is called with an address, which a DataTable allows only when it has a
        /// primary key.
        /// </summary>
        private DataTable usersTable;
        /// <summary>
        /// Source server name to the destination server name with the same SRPid; filled by
        /// LoadBulkBES and read when a bulk server is selected.
        /// </summary>
        private Dictionary<string, string> bulkServerDictionary;
        /// <summary>
        /// Set when no default destination server could be chosen on load, so that Shown moves
        /// focus to that combo box.
        /// </summary>
        private bool focusComboboxServers;
        /// <summary>
        /// The current defaults. Each is empty while its combo box shows the placeholder item, and
        /// each is kept in step by that box's SelectedIndexChanged handler.
        /// </summary>
        private string destServiceName = string.Empty;
        private string destGroup = string.Empty;
        private string destITPolicy = string.Empty;
        private string destSWConfig = string.Empty;
        private string destPbxGateway = string.Empty;
        private string destClassOfService = string.Empty;

        /// <summary>
        /// One-pixel image shown in the Complete column for rows that are not complete, in place of
        /// the image column's default picture for a missing value.
        /// </summary>
        private Bitmap blankBitmap = new Bitmap(1, 1);

        /// <summary>
        /// Only stores the models; nothing is read from them or from the databases until the Load
        /// event.
        /// </summary>
        public FormUserConfig(ManifestModel manifestModel, DatabaseModel databaseModel)
        {
            this.manifestModel = manifestModel;
            this.databaseModel = databaseModel;
            InitializeComponent();
        }

        /// <summary>
        /// Shows the help view modally and disposes it once it is closed.
        /// </summary>
        private void Help_Click(object sender, EventArgs e)
        {
            FormOnlineHelpView form = new FormOnlineHelpView(OnlineHelp.OnlineHelpUriBuilder(OnlineHelp.HelpUserConfig));
            form.ShowDialog();
            form.Dispose();
        }

        /// <summary>
        /// Opens FormFindUsers on usersTable. The current defaults are passed only while "Use
        /// current defaults" is checked; otherwise six empty strings are passed, so found users get
        /// no preset targets.
        /// </summary>
        private void FindUser_Click(object sender, EventArgs e)
        {
            FormFindUsers dialog;
            if (checkBoxUseTargetsForNew.Checked)
            {
                dialog = new FormFindUsers(usersTable, destServiceName, destGroup, destITPolicy, destSWConfig, destPbxGateway, destClassOfService);
            }
            else
            {
                dialog = new FormFindUsers(usersTable, "", "", "", "", "", "");
            }

            // Index 0 is the "Select <Required>" placeholder. The dialog already exists, so it is
            // disposed before returning.
            if (manifestModel.OptionMigrateMvs)
            {
                if (comboBoxPbxGateway.SelectedIndex == 0 || comboBoxClassOfService.SelectedIndex == 0)
                {
                    MessageBox.Show("A PBX Gateway and Class of Service must be selected in order to add users.", "MVS Warning");
                    dialog.Dispose();
                    return;
                }
            }

            // Under mono a grid that starts empty begins a new row of its own when users are added to it
            dataGridViewManifest.AllowUserToAddRows = false;
            // ShowDialog blocks until the find dialog closes, so adding rows is switched back on
            // only after its users are in the table, and the count then includes them.
            dialog.ShowDialog();
            dialog.Dispose();
            dataGridViewManifest.AllowUserToAddRows = true;
            UpdateUserCount();
        }

        /// <summary>
        /// The group, policy and configuration lists are loaded in every mode. Without bulk mode,
        /// the destination servers and all of the manifest's users are loaded at once. In bulk
        /// mode, users load only after a source server is chosen in bulkBESComboBox.
        /// </summary>
        private void FormUserConfig_Load(object sender, EventArgs e)
        {
            dataGridViewManifest.Rows.Clear();

            // Index 0 is "(none)", whose handler disables the filter value box.
            comboBoxFilterType.SelectedIndex = 0;

            // These run before any user load: their SelectedIndex or SelectedItem assignments fire
            // the change handlers, which set destGroup, destITPolicy and destSWConfig to the saved
            // defaults that LoadUsers may write into blank cells.
            LoadDestDefaultGroups();
            LoadDestDefaultITPolicy();
            LoadDestDefaultSWConfig();

            if (!manifestModel.OptionBulk)
            {
                LoadDestDefaultBES();
                // Null asks GetUserDataTable for every user in the manifest rather than those of
                // one source server.
                LoadUsers(null);
            }
            else
            {
                // The users and their destination server come from the chosen bulk server, so
                // adding, deleting and editing of email or destination server are turned off.
                groupBoxAddUsers.Visible = false;

                buttonDelete.Enabled = false;
                comboBoxServers.Enabled = false;
                dataGridViewManifest.AllowUserToAddRows = false;
                dataGridViewManifest.AllowUserToDeleteRows = false;
                DestinationServer.ReadOnly = true;
                DestinationServer.DefaultCellStyle.ForeColor = Color.Gray;

                Email.ReadOnly = true;
                Email.DefaultCellStyle.ForeColor = Color.Gray;
                LoadBulkBES();
            }

            // The PBX gateway and class of service pickers appear only when the option is on and
            // both databases report MVS installed.
            if (manifestModel.OptionMigrateMvs & SourceDatabase.Instance.HasMvsInstalled && DestinationDatabase.Instance.HasMvsInstalled)
            {                                
                labelPbxGateway.Enabled = true;
                comboBoxPbxGateway.Enabled = true;
                labelClassOfService.Enabled = true;
                comboBoxClassOfService.Enabled = true;
                labelPbxGateway.Visible = true;
                comboBoxPbxGateway.Visible = true;
                labelClassOfService.Visible = true;
                comboBoxClassOfService.Visible = true;
                // The designer places the pickers past the right edge of the defaults box: widen it and move what stands beside it
                int pickersWidth = comboBoxPbxGateway.Right + 8 - groupBox4.Width;
                // With the designer's values, comboBoxPbxGateway.Right is 729 + 158 = 887, so
                // pickersWidth is 887 + 8 - 705 = 190. The box grows to 895 and the add-users box,
                // bulk box, Help button and form shift right by 190.
                groupBox4.Width += pickersWidth;
                groupBoxAddUsers.Left += pickersWidth;
                groupBoxBulk.Left += pickersWidth;
                buttonHelp.Left += pickersWidth;
                Width += pickersWidth;
                // These pickers are filled only here. When the option is on but either side lacks
                // MVS, they stay empty with SelectedIndex -1, so the index-0 checks in
                // FindUser_Click and buttonDone_Click do not stop the user.
                LoadDestDefaultPbxGateway();
                LoadDestDefaultClassOfService();
            }
        }

        /// <summary>
        /// Lists in bulkBESComboBox each source server that has a destination counterpart, and
        /// records the pairs in bulkServerDictionary. A Select filter is built with one clause per
        /// source server, matching on SRPid alone when IsDomino is true for either database, and on
        /// ServiceName and SRPid otherwise.
        /// </summary>
        private void LoadBulkBES()
        {
            DataTable srcBesTable = SourceDatabase.Instance.GetServers(false);
            DataRow[] srcBesArray = srcBesTable.Select();

            SourceDatabase srcDb = SourceDatabase.Instance;
            DestinationDatabase dstDb = DestinationDatabase.Instance;
            bulkServerDictionary = new Dictionary<string, string>();

            bool migratingToDomino = false;

            if (srcDb.IsDomino() || dstDb.IsDomino())
            {
                migratingToDomino = true;
            }

            string filter = "";

            for (int i = 0; i < srcBesArray.Length; i++)
            {
                if (i > 0)
                {
                    filter += " OR ";
                }

                if (migratingToDomino)
                {
                    // For example, source servers A with SRPid 1 and B with SRPid 2 give "(SRPid =
                    // '1') OR (SRPid = '2')" here, and "(ServiceName = 'A' AND SRPid = '1') OR
                    // ..." in the other branch.
                    filter += "(SRPid = '" + srcBesArray[i]["SRPid"].ToString() + "')";
                }
                else
                {
                    // Quotes in a server name are doubled, as DataTable expressions require inside
                    // string literals.
                    filter += "(ServiceName = '" + srcBesArray[i]["ServiceName"].ToString().Replace("'", "''") + "' AND SRPid = '" + srcBesArray[i]["SRPid"].ToString() + "')";
                }
            }

            DataTable dstBesTable = DestinationDatabase.Instance.GetServers(false);
            DataRow[] dstBesMatchArray = dstBesTable.Select(filter);

            bulkBESComboBox.Items.Clear();
            bulkBESComboBox.Items.Add("Select...");

            for (int i = 0; i < dstBesMatchArray.Length; i++)
            {
                // Each matching destination maps back to the first source row with its SRPid; the
                // source name becomes both the dictionary key and the combo box item.
                DataRow[] srcBesMatchArray = srcBesTable.Select("SRPid = '" + dstBesMatchArray[i]["SRPid"].ToString() + "'");
                if (srcBesMatchArray.Length > 0)
                {
                    try
                    {
                        // Dictionary.Add throws ArgumentException when a source name is already a
                        // key, for example when two destination servers share one SRPid. The list
                        // then stays as filled so far, and the selection step below is skipped.
                        bulkServerDictionary.Add(srcBesMatchArray[0]["ServiceName"].ToString(), dstBesMatchArray[i]["ServiceName"].ToString());
                        bulkBESComboBox.Items.Add(srcBesMatchArray[0]["ServiceName"]);
                    }
                    catch (ArgumentException ex)
                    {
                        MessageBox.Show("Unable to load source bulk server list.  See log for details.", "Bulk Mode Warning");
                        Log.Error("Exception loading source bulk server list: {0}", ex.ToString());
                        return;
                    }
                }
            }

            // Select the SourceBES based on what was saved in the manifest
            if (!string.IsNullOrEmpty(manifestModel.DefaultSourceServer) && bulkBESComboBox.Items.Contains(manifestModel.DefaultSourceServer))
            {
                // The handler fires and loads that server's users. Index 0 ("Select...") loads
                // nothing, because the handler acts only on index > 0.
                bulkBESComboBox.SelectedItem = manifestModel.DefaultSourceServer;
            }
            else
            {
                // Default the Select Box to the first element.
                bulkBESComboBox.SelectedIndex = 0;
            }            
        }

        /// <summary>
        /// Fills the default server box and the grid's DestinationServer column with every
        /// destination server name. The column gets an empty item first, so blank cells hold a
        /// valid value.
        /// </summary>
        private void LoadDestDefaultBES()
        {
            DataTable result = DestinationDatabase.Instance.GetServers(false);
            DataRow[] serversArray = result.Select();

            comboBoxServers.Items.Clear();
            comboBoxServers.Items.Add("Select <Required>");

            DestinationServer.Items.Add("");

            for (int i = 0; i < serversArray.Length; ++i)
            {
                comboBoxServers.Items.Add(serversArray[i]["ServiceName"]);
                DestinationServer.Items.Add(serversArray[i]["ServiceName"]);
            }

            if (!string.IsNullOrEmpty(manifestModel.DefaultDestinationServer))
            {
                comboBoxServers.SelectedItem = manifestModel.DefaultDestinationServer;
            }
            else if (comboBoxServers.Items.Count == 2)
            {
                comboBoxServers.SelectedIndex = 1;
            }
            else
            {
                // With no saved default and zero or several servers, the placeholder stays and the
                // focus flag is set for Shown.
                comboBoxServers.SelectedIndex = 0;
                focusComboboxServers = true;
            }
        }

        /// <summary>
        /// If any destination server has a BESVersion starting with 4.0, the groups box is disabled
        /// and neither it nor the DestinationGroup column is filled. Otherwise each group name is
        /// listed in both.
        /// </summary>
        private void LoadDestDefaultGroups()
        {
            DataTable result = DestinationDatabase.Instance.GetServers(false);
            // This gets all of the 4.0 BESs
            DataRow[] serversArray = result.Select("BESVersion LIKE '4.0%'");
            if (serversArray.Length > 0)
            {
                // some of these are 4.0, disable Groups
                comboBoxGroups.Enabled = false;
            }
            else
            {
                DataTable resultGroups = DestinationDatabase.Instance.GetGroups(false);
                DataRow[] groupArray = resultGroups.Select();

                comboBoxGroups.Items.Clear();
                comboBoxGroups.Items.Add("Select...");

                DestinationGroup.Items.Add("");

                // With HasBasInstalled, a group Id can have rows in several locales. en_US names
                // are listed first, then one name for each other Id. For example, rows (1, en_US,
                // Sales), (1, fr, Ventes) and (2, fr, Tech) list Sales and Tech, and skip Ventes
                // because Id 1 was already listed.
                if (DestinationDatabase.Instance.HasBasInstalled)
                {
                    List<int> processedRows = new List<int>();

                    foreach (DataRow row in groupArray)
                    {
                        if (row["GroupLocale"].ToString() == "en_US")
                        {
                            processedRows.Add((int)row["Id"]);

                            comboBoxGroups.Items.Add(row["GroupName"]);
                            DestinationGroup.Items.Add(row["GroupName"]);
                        }
                    }

                    foreach (DataRow row in groupArray)
                    {
                        if (!processedRows.Contains((int)row["Id"]))
                        {
                            processedRows.Add((int)row["Id"]);

                            comboBoxGroups.Items.Add(row["GroupName"]);
                            DestinationGroup.Items.Add(row["GroupName"]);
                        }
                    }
                }
                else
                {
                    foreach (DataRow row in groupArray)
                    {
                        comboBoxGroups.Items.Add(row["GroupName"]);
                        DestinationGroup.Items.Add(row["GroupName"]);
                    }
                }
            }

            // A disabled box gets no selection, its handler never runs, and destGroup stays empty.
            if (comboBoxGroups.Enabled && string.IsNullOrEmpty(manifestModel.DefaultDestinationGroup))
            {
                comboBoxGroups.SelectedIndex = 0;
            }
            else if (comboBoxGroups.Enabled)
            {
                comboBoxGroups.SelectedItem = manifestModel.DefaultDestinationGroup;
            }
        }

        /// <summary>
        /// Same pattern as the groups: placeholder at index 0 in the box, an empty item in the
        /// column, then every policy name, then the saved default or the placeholder.
        /// </summary>
        private void LoadDestDefaultITPolicy()
        {
            DataTable result = DestinationDatabase.Instance.GetITPolicies(false);
            DataRow[] policiesArray = result.Select();

            comboBoxPolicies.Items.Clear();
            comboBoxPolicies.Items.Add("Select...");

            DestinationPolicy.Items.Add("");

            for (int i = 0; i < policiesArray.Length; ++i)
            {
                comboBoxPolicies.Items.Add(policiesArray[i]["PolicyName"]);
                DestinationPolicy.Items.Add(policiesArray[i]["PolicyName"]);
            }

            if (string.IsNullOrEmpty(manifestModel.DefaultDestinationITPolicy))
            {
                comboBoxPolicies.SelectedIndex = 0;
            }
            else
            {
                comboBoxPolicies.SelectedItem = manifestModel.DefaultDestinationITPolicy;
            }
        }

        /// <summary>
        /// Same pattern for software configurations, using the Name column.
        /// </summary>
        private void LoadDestDefaultSWConfig()
        {
            DataTable result = DestinationDatabase.Instance.GetSWConfigurations(false);
            DataRow[] configsArray = result.Select();

            comboBoxConfigs.Items.Clear();
            comboBoxConfigs.Items.Add("Select...");

            DestinationSWConfig.Items.Add("");

            for (int i = 0; i < configsArray.Length; ++i)
            {
                comboBoxConfigs.Items.Add(configsArray[i]["Name"]);
                DestinationSWConfig.Items.Add(configsArray[i]["Name"]);
            }

            if (string.IsNullOrEmpty(manifestModel.DefaultDestinationSWConfig))
            {
                comboBoxConfigs.SelectedIndex = 0;
            }
            else
            {
                comboBoxConfigs.SelectedItem = manifestModel.DefaultDestinationSWConfig;
            }
        }

        /// <summary>
        /// Unlike the other defaults, these names are not added to any grid column, because the PBX
        /// and class of service columns stay hidden. The placeholder must be replaced before users
        /// can be added or the manifest saved.
        /// </summary>
        private void LoadDestDefaultPbxGateway()
        {
            DataTable result = DestinationDatabase.Instance.GetPbxGateways(false);
            DataRow[] pbxGatewayArray = result.Select();

            comboBoxPbxGateway.Items.Clear();
            comboBoxPbxGateway.Items.Add("Select <Required>");
            comboBoxPbxGateway.SelectedIndex = 0;

            for (int i = 0; i < pbxGatewayArray.Length; ++i)
            {
                comboBoxPbxGateway.Items.Add(pbxGatewayArray[i]["Name"]);
            }

            if (string.IsNullOrEmpty(manifestModel.DefaultDestinationPbxGateway))
            {
                comboBoxPbxGateway.SelectedIndex = 0;
            }
            else
            {
                comboBoxPbxGateway.SelectedItem = manifestModel.DefaultDestinationPbxGateway;
            }
        }

        /// <summary>
        /// Same pattern as the PBX gateways, for classes of service.
        /// </summary>
        private void LoadDestDefaultClassOfService()
        {
            DataTable result = DestinationDatabase.Instance.GetClassOfServices(false);
            DataRow[] cosArray = result.Select();

            comboBoxClassOfService.Items.Clear();
            comboBoxClassOfService.Items.Add("Select <Required>");
            comboBoxClassOfService.SelectedIndex = 0;

            for (int i = 0; i < cosArray.Length; ++i)
            {
                comboBoxClassOfService.Items.Add(cosArray[i]["Name"]);
            }

            if (string.IsNullOrEmpty(manifestModel.DefaultDestinationClassOfService))
            {
                comboBoxClassOfService.SelectedIndex = 0;
            }
            else
            {
                comboBoxClassOfService.SelectedItem = manifestModel.DefaultDestinationClassOfService;
            }
        }

        /// <summary>
        /// Loads and binds the users of one source server, or of the whole manifest when
        /// besServiceName is null.
        /// </summary>
        private void LoadUsers(string besServiceName)
        {
            BindingSource source = new BindingSource();

            usersTable = manifestModel.GetUserDataTable(besServiceName);

            // In bulk mode with the check box on, blank group, policy and configuration cells take
            // the current defaults. The server is left alone because bulk mode fixes it to the
            // chosen bulk server.
            if (manifestModel.OptionBulk && checkBoxUseTargetsForNew.Checked)
            {
                foreach (DataRow row in usersTable.Rows)
                {
                    if (string.IsNullOrEmpty(row["DestinationGroup"].ToString()))
                    {
                        row["DestinationGroup"] = destGroup;
                    }

                    if (string.IsNullOrEmpty(row["DestinationPolicy"].ToString()))
                    {
                        row["DestinationPolicy"] = destITPolicy;
                    }

                    if (string.IsNullOrEmpty(row["DestinationSWConfig"].ToString()))
                    {
                        row["DestinationSWConfig"] = destSWConfig;
                    }
                }
            }
            
            source.DataSource = usersTable;
            dataGridViewManifest.DataSource = source;
            // These two are not among the designer's columns, so they come from the bound table.
            // They stay hidden, while Apply to selected and Done still write their values.
            dataGridViewManifest.Columns["DestinationPBXGateway"].Visible = false;
            dataGridViewManifest.Columns["DestinationClassOfService"].Visible = false;
            UpdateUserCount();
        }

        /// <summary>
        /// Index 0 is the "Select..." placeholder and is ignored.
        /// </summary>
        private void bulkBESComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bulkBESComboBox.SelectedIndex > 0)
            {
                databaseModel.DestBulkServer = bulkServerDictionary[bulkBESComboBox.SelectedItem.ToString()];
                databaseModel.SrcBulkServer = bulkBESComboBox.SelectedItem.ToString();
                // In bulk mode LoadDestDefaultBES never runs, so this is how the read-only
                // DestinationServer combo column gets an item matching its cells. Each new
                // selection adds another item.
                DestinationServer.Items.Add(bulkServerDictionary[bulkBESComboBox.SelectedItem.ToString()]);
                manifestModel.DefaultDestinationServer = bulkServerDictionary[bulkBESComboBox.SelectedItem.ToString()];
                LoadUsers(bulkBESComboBox.SelectedItem.ToString());
            }
        }

        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            dataGridViewManifest.SelectAll();
            // mono's SelectAll selects each cell, not the rows that Apply to selected works on
            foreach (DataGridViewRow row in dataGridViewManifest.Rows)
            {
                row.Selected = true;
            }
        }

        private void buttonClearSelection_Click(object sender, EventArgs e)
        {
            dataGridViewManifest.ClearSelection();
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // DataRowView.Delete on each selected bound row removes it from usersTable, or marks
            // it deleted if it was already there when loaded.
            DataGridViewSelectedRowCollection rows = dataGridViewManifest.SelectedRows;
            foreach (DataGridViewRow row in rows)
            {
                // prevent the "new row" from being deleted, as it causes an exception.
                if (!row.IsNewRow)
                {
                    // mono's bound grid removes only its own row, not the user behind it
                    ((DataRowView)row.DataBoundItem).Delete();
                }
            }
            UpdateUserCount();
        }

        /// <summary>
        /// Shows the number of grid rows, which is the number of filtered rows while a filter view
        /// is bound. Outside bulk mode the grid's new row is subtracted: 5 users plus the new row
        /// show "5". Bulk mode turns off adding rows, so there is no new row to subtract.
        /// </summary>
        private void UpdateUserCount()
        {
            if (manifestModel.OptionBulk)
            {
                textBoxUserCount.Text = dataGridViewManifest.Rows.Count.ToString();
            }
            else
            {
                textBoxUserCount.Text = (dataGridViewManifest.Rows.Count - 1).ToString();  // -1 for the new row
            }
        }

        /// <summary>
        /// Refuses to save under OptionMigrateMvs while either MVS picker shows its placeholder.
        /// Otherwise it stores the defaults in the manifest, saves the users and closes with OK.
        /// Outside bulk mode, it first requires every user to have a destination server.
        /// </summary>
        private void buttonDone_Click(object sender, EventArgs e)
        {
            if (manifestModel.OptionMigrateMvs)
            {
                if (comboBoxPbxGateway.SelectedIndex == 0 || comboBoxClassOfService.SelectedIndex == 0)
                {
                    MessageBox.Show("A PBX Gateway and Class of Service must be selected in order to save the manifest.", "MVS Warning");
                    return;
                }
            }

            manifestModel.DefaultDestinationGroup = destGroup;
            manifestModel.DefaultDestinationITPolicy = destITPolicy;
            manifestModel.DefaultDestinationSWConfig = destSWConfig;
            manifestModel.DefaultDestinationPbxGateway = destPbxGateway;
            manifestModel.DefaultDestinationClassOfService = destClassOfService;

            if (manifestModel.OptionBulk)
            {
                manifestModel.UpdateUsersFromDataGrid(null);
                manifestModel.SetDestDefaults(databaseModel.DestBulkServer, destGroup, destITPolicy, destSWConfig,destPbxGateway, destClassOfService);
                manifestModel.SetSrcDefaultServer(databaseModel.SrcBulkServer);
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                bool EmptyDestinationTarget = false;

                // Binding the table itself drops any filter view, so every user is checked and
                // saved, not just the visible ones.
                dataGridViewManifest.DataSource = usersTable;

                int rows = dataGridViewManifest.RowCount;
                // The last row is the grid's new row and is skipped.
                for (int i = 0; i < rows - 1; i++)
                {
                    // Makes row i's DestinationServer cell the current cell and clears any red
                    // marking left by an earlier Done.
                    dataGridViewManifest.CurrentCell.Selected = false;
                    dataGridViewManifest.Rows[i].Cells["DestinationServer"].Selected = true;
                    dataGridViewManifest.CurrentCell = dataGridViewManifest.SelectedCells[0];
                    dataGridViewManifest.CurrentCell.Style.BackColor = Color.White;

                    // FormattedValue shows a null or DBNull cell as empty, so such a row counts as
                    // having no server.
                    if (dataGridViewManifest["DestinationServer", i].FormattedValue.ToString() == "")
                    {
                        dataGridViewManifest.CurrentCell.Selected = false;
                        dataGridViewManifest.Rows[i].Cells["DestinationServer"].Selected = true;
                        dataGridViewManifest.CurrentCell = dataGridViewManifest.SelectedCells[0];
                        dataGridViewManifest.CurrentCell.Style.BackColor = Color.DarkRed;
                        EmptyDestinationTarget = true;
                    }
                                       
                    if (manifestModel.OptionMigrateMvs)
                    {
                        // DBNull.ToString() is empty, so DBNull cells also take the default PBX
                        // gateway and class of service.
                        if (dataGridViewManifest.Rows[i].Cells["DestinationPBXGateway"].Value.ToString() == "")
                        {
                            dataGridViewManifest.Rows[i].Cells["DestinationPBXGateway"].Value = destPbxGateway;
                        }
                        if (dataGridViewManifest.Rows[i].Cells["DestinationClassOfService"].Value.ToString() == "")
                        {
                            dataGridViewManifest.Rows[i].Cells["DestinationClassOfService"].Value = destClassOfService;
                        }
                    }
                }

                // no users were found with a blank destination system, lets save the users
                if (EmptyDestinationTarget == false)
                {
                    manifestModel.SetDestDefaults(destServiceName, destGroup, destITPolicy, destSWConfig, destPbxGateway, destClassOfService);
                    manifestModel.UpdateUsersFromDataGrid(null);
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else if (EmptyDestinationTarget == true)
                {
                    dataGridViewManifest.CurrentCell.Selected = false;
                    dataGridViewManifest.Rows[0].Cells[0].Selected = true;
                    dataGridViewManifest.CurrentCell = dataGridViewManifest.SelectedCells[0];
                    MessageBox.Show("One or more users do not have a Destination Server Set.\nPlease fix blank Destination Servers marked in red.", "Warning");
                }
            }
        }

        /// <summary>
        /// Handling the event, even with no body, keeps the grid from showing its default error
        /// dialog, for example when a combo cell holds a value missing from its item list.
        /// </summary>
        private void dataGridViewManifest_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        private void buttonImportUsers_Click(object sender, EventArgs e)
        {
            openFileDialogImportUsers.Title = "Select User Import File...";
            openFileDialogImportUsers.FileName = "";
            openFileDialogImportUsers.Filter = "Text file (*.txt)|*.txt";
            openFileDialogImportUsers.InitialDirectory = ".";
            if (openFileDialogImportUsers.ShowDialog() == DialogResult.OK)
            {
                Regex regex = new Regex(@"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$");
                StreamReader file;
                int importedUsersCount, badLineFormatCount, duplicateLineCount;
                string readLine, emailLine;
                try
                {
                    file = new StreamReader(openFileDialogImportUsers.FileName);
                    importedUsersCount = 0;
                    badLineFormatCount = 0;
                    duplicateLineCount = 0;
                    // As with Find Users, the grid starts no new row of its own while users are added
                    dataGridViewManifest.AllowUserToAddRows = false;
                    while ((readLine = file.ReadLine()) != null)
                    {
                        emailLine = readLine.Trim("\n\t\r;, ".ToCharArray()).ToLower();
                        if (!regex.IsMatch(emailLine))
                        {
                            badLineFormatCount++;
                        }
                        else if (usersTable.Rows.Contains(emailLine))
                        {
                            duplicateLineCount++;
                        }
                        else
                        {
                            // Values go by column position: email, two nulls, then server, policy,
                            // group and configuration. CellValuePushed uses the same order, and
                            // the grid's own column order plays no part.
                            usersTable.Rows.Add(emailLine, null, null, destServiceName, destITPolicy, destGroup, destSWConfig);
                            importedUsersCount++;
                        }
                    }
                    dataGridViewManifest.AllowUserToAddRows = true;
                    file.Close();

                    UpdateUserCount();

                    string message = string.Format(" {0} Users imported \n {1} Duplicates ignored \n {2} Invalid lines skipped",
                        importedUsersCount, duplicateLineCount, badLineFormatCount);
                    MessageBox.Show(this, message, "Import Users Summary...", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (IOException ex)
                {
                    Log.Error("Exception opening import file: {0}", ex.ToString());
                    string message = string.Format("Failed to open user import file: {0}", openFileDialogImportUsers.FileName);
                    MessageBox.Show(this, message, "Import Users Failed...", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Each default box keeps its dest* field in step, mapping the placeholder to empty. These
        /// handlers also fire when the Load methods set SelectedIndex or SelectedItem, which is how
        /// saved defaults reach the fields.
        /// </summary>
        private void comboBoxServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxServers.SelectedItem.ToString() != "Select <Required>")
            {
                destServiceName = comboBoxServers.SelectedItem.ToString();
            }
            else destServiceName = string.Empty;
        }

        private void comboBoxGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxGroups.SelectedItem.ToString() != "Select...")
            {
                destGroup = comboBoxGroups.SelectedItem.ToString();
            }
            else destGroup = string.Empty;
        }

        private void comboBoxPolicies_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxPolicies.SelectedItem.ToString() != "Select...")
            {
                destITPolicy = comboBoxPolicies.SelectedItem.ToString();
            }
            else destITPolicy = string.Empty;
        }

        private void comboBoxConfigs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxConfigs.SelectedItem.ToString() != "Select...")
            {
                destSWConfig = comboBoxConfigs.SelectedItem.ToString();
            }
            else destSWConfig = string.Empty;
        }

        /// <summary>
        /// The MVS pickers follow the same rule, with "Select &lt;Required&gt;" as their
        /// placeholder.
        /// </summary>
        private void comboBoxPbxGateway_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxPbxGateway.SelectedItem.ToString() != "Select <Required>")
            {
                destPbxGateway = comboBoxPbxGateway.SelectedItem.ToString();
            }
            else destPbxGateway = string.Empty;
        }

        private void comboBoxClassOfService_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxClassOfService.SelectedItem.ToString() != "Select <Required>")
            {
                destClassOfService = comboBoxClassOfService.SelectedItem.ToString();
            }
            else destClassOfService = string.Empty;
        }

        /// <summary>
        /// Turns the Complete column's boolean into an image: true shows the green check mark,
        /// while false, null and any non-bool value show the blank bitmap.
        /// </summary>
        private void dataGridViewManifest_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (dataGridViewManifest.Columns[e.ColumnIndex].Name.Equals("Complete"))
            {
                if ((e.Value != null) && (e.Value.GetType() == typeof(bool)))
                {
                    bool value = (bool)e.Value;
                    if (value)
                    {
                        e.Value = Resources.Green_CheckMark;
                    }
                    else
                    {
                        e.Value = blankBitmap;
                    }
                }
                else
                {
                    e.Value = blankBitmap;
                }
            }
        }

        /// <summary>
        /// Overwrites every default cell in each selected bound row with the current defaults, even
        /// when a default is empty. The server is kept in bulk mode because the bulk selection
        /// fixes it.
        /// </summary>
        private void buttonApplyToSelected_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridViewManifest.SelectedRows)
            {
                if (!row.IsNewRow)
                {
                    if (!manifestModel.OptionBulk)
                    {
                        row.Cells["DestinationServer"].Value = destServiceName;
                    }
                    row.Cells["DestinationPolicy"].Value = destITPolicy;
                    row.Cells["DestinationGroup"].Value = destGroup;
                    row.Cells["DestinationSWConfig"].Value = destSWConfig;
                    row.Cells["DestinationPBXGateway"].Value = destPbxGateway;
                    row.Cells["DestinationClassOfService"].Value = destClassOfService;
                }
            }
        }

        /// <summary>
        /// Switches the filter value box between typing (Email, DisplayName), a list (Status) and
        /// disabled ((none)). The actual filtering happens in the value box's TextChanged or
        /// SelectedIndexChanged handlers.
        /// </summary>
        private void comboBoxFilterType_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboBoxFilterValue.Enabled = true;
            comboBoxFilterValue.Text = null;            
            switch (comboBoxFilterType.SelectedItem.ToString())
            {
                case "Email":
                case "DisplayName":
                    {
                        comboBoxFilterValue.DropDownStyle = ComboBoxStyle.Simple;
                        break;
                    }
                case "Status":
                    {
                        comboBoxFilterValue.DropDownStyle = ComboBoxStyle.DropDownList;
                        comboBoxFilterValue.Items.Clear();
                        comboBoxFilterValue.Items.Add("All");
                        // The list is "All" followed by the BlackBerryUserStatus names. Setting
                        // index 0 raises comboBoxFilter_SelectedIndexChanged, which binds the
                        // whole table.
                        comboBoxFilterValue.Items.AddRange(Enum.GetNames(typeof(BlackBerryUserStatus)));
                        comboBoxFilterValue.SelectedIndex = 0;
                        break;
                    }
                case "(none)":
                default:
                    {
                        comboBoxFilterValue.DropDownStyle = ComboBoxStyle.Simple;
                        comboBoxFilterValue.Enabled = false;
                        // Rebinds the full table only when a filter view is bound, so choosing
                        // (none) twice does not rebind.
                        if (dataGridViewManifest.DataSource != usersTable)
                        {
                            dataGridViewManifest.DataSource = usersTable;
                            UpdateUserCount();
                        }
                        break;
                    }
            }
            comboBoxFilterValue.Focus();
        }

        /// <summary>
        /// Acts only for the Status filter. A status name binds a new DataView with RowFilter
        /// "Status = 'name'", and "All" at index 0 binds the table itself.
        /// </summary>
        private void comboBoxFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxFilterType.SelectedItem.ToString() == "Status")
            {
                if (comboBoxFilterValue.SelectedIndex > 0)
                {
                    DataView view = new DataView(usersTable);
                    view.RowFilter = "Status = '" + comboBoxFilterValue.SelectedItem.ToString() + "'";
                    dataGridViewManifest.DataSource = view;
                }
                else
                {
                    dataGridViewManifest.DataSource = usersTable;
                }
                UpdateUserCount();
            }
        }

        /// <summary>
        /// Prefix filter: typing "jo" with Email chosen gives RowFilter "Email like 'jo%'". Quotes
        /// in the typed text are doubled so they cannot end the literal.
        /// </summary>
        private void comboBoxFilterValue_TextChanged(object sender, EventArgs e)
        {
            if (comboBoxFilterType.SelectedItem.ToString() == "Email" || comboBoxFilterType.SelectedItem.ToString() == "DisplayName")
            {
                DataView view = new DataView(usersTable);
                view.RowFilter = comboBoxFilterType.SelectedItem.ToString() + " like '" + comboBoxFilterValue.Text.Replace("'", "''") + "%'";
                dataGridViewManifest.DataSource = view;
                UpdateUserCount();
            }
        }

        /// <summary>
        /// Fills only blank server, policy, group and configuration cells with the current
        /// defaults. A row with server S1 and no policy gets just the policy. PBX and class of
        /// service are left for Done to fill.
        /// </summary>
        private void buttonApplyToBlank_Click(object sender, EventArgs e)
        {
            int rows = dataGridViewManifest.RowCount;
            if (!manifestModel.OptionBulk)
            {
                // Outside bulk mode the grid's new row is last and must not receive values.
                rows--; // -1 for the new row
            }

            for (int i = 0; i < rows; i++)
            {
                if (dataGridViewManifest.Rows[i].Cells["DestinationServer"].FormattedValue.ToString() == "")
                {
                    dataGridViewManifest.Rows[i].Cells["DestinationServer"].Value = destServiceName;
                }
                if (dataGridViewManifest.Rows[i].Cells["DestinationPolicy"].FormattedValue.ToString() == "")
                {
                    dataGridViewManifest.Rows[i].Cells["DestinationPolicy"].Value = destITPolicy;
                }
                if (dataGridViewManifest.Rows[i].Cells["DestinationGroup"].FormattedValue.ToString() == "")
                {
                    dataGridViewManifest.Rows[i].Cells["DestinationGroup"].Value = destGroup;
                }
                if (dataGridViewManifest.Rows[i].Cells["DestinationSWConfig"].FormattedValue.ToString() == "")
                {
                    dataGridViewManifest.Rows[i].Cells["DestinationSWConfig"].Value = destSWConfig;
                }
            }
        }

        private void dataGridViewManifest_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Clears the dark red marking that Done put on a blank destination server once the
            // user starts editing that cell.
            dataGridViewManifest[e.ColumnIndex, e.RowIndex].Style.BackColor = Color.White;
        }

        /// <summary>
        /// Focus is moved here rather than in Load, since a control can only take focus once the
        /// form is visible.
        /// </summary>
        private void FormUserConfig_Shown(object sender, EventArgs e)
        {
            if (focusComboboxServers)
            {
                comboBoxServers.Focus();
            }
        }

        /// <summary>
        /// Raised because the designer sets VirtualMode. With the check box on, the new row's
        /// server, policy, group and configuration cells start with the current defaults.
        /// </summary>
        private void dataGridViewManifest_NewRowNeeded(object sender, DataGridViewRowEventArgs e)
        {
            if (checkBoxUseTargetsForNew.Checked)
            {
                e.Row.Cells["DestinationServer"].Value = destServiceName;
                e.Row.Cells["DestinationPolicy"].Value = destITPolicy;
                e.Row.Cells["DestinationGroup"].Value = destGroup;
                e.Row.Cells["DestinationSWConfig"].Value = destSWConfig;
            }
        }

        /// <summary>
        /// Raised by UsersGridView.PushNewRowValue, or by the grid itself in virtual mode. Only a
        /// non-empty Email value that is not already a key in usersTable adds a user.
        /// </summary>
        private void dataGridViewManifest_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            // an address typed into the grid's new row while that row is the grid's own (mono): add the user
            string email = e.Value as string;
            // Unlike import, the address is taken as typed, with no trimming, lowercasing or
            // format check.
            if (e.ColumnIndex == Email.Index && !string.IsNullOrEmpty(email) && !usersTable.Rows.Contains(email))
            {
                if (checkBoxUseTargetsForNew.Checked)
                {
                    usersTable.Rows.Add(email, null, null, destServiceName, destITPolicy, destGroup, destSWConfig);
                }
                else
                {
                    usersTable.Rows.Add(email);
                }
                UpdateUserCount();
            }
        }
    }

    /// <summary>
    /// The grid of users.  Mono's DataGridView adds a row to the bound list as soon as its new row is entered,
    /// and loses or commits it empty as the current cell moves.  Here the new row stays the grid's own until
    /// its edit ends; the typed value then goes to CellValuePushed.  On .NET the new row is bound as soon as
    /// it is entered, so nothing is pushed there.
    /// </summary>
    internal class UsersGridView : DataGridView
    {
        /// <summary>
        /// UserAddedRow is passed on only once the row is bound. A new row still held unbound by
        /// this grid raises nothing, and its value arrives later through CellValuePushed.
        /// </summary>
        protected override void OnUserAddedRow(DataGridViewRowEventArgs e)
        {
            if (e.Row.DataBoundItem != null)
            {
                base.OnUserAddedRow(e);
            }
        }

        /// <summary>
        /// Before the current cell moves, any pending edit of the unbound new row is pushed.
        /// </summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            PushNewRowValue(true);
            // For example, with 3 users the new row is index 3, so the list position is set to 2
            // first. With an empty list the new row is index 0, and nothing comes before it.
            if (rowIndex > 0 && rowIndex == NewRowIndex && DataSource != null)
            {
                // the new row has no place in the list: go to the last user first, as entering the new row
                // moves the list there and the grid follows the list to that user
                BindingContext[DataSource, DataMember].Position = rowIndex - 1;
            }
            return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
        }

        /// <summary>
        /// The pending new-row value is pushed before the click can move the current cell or start
        /// another edit.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            PushNewRowValue(true);
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Focus is leaving the grid, so it is not taken back while the value is pushed.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            PushNewRowValue(false);
            base.OnLeave(e);
        }

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            // Return during a pending new-row edit pushes the value and consumes the key, so the
            // grid's own Return handling does not run as well.
            if (e.KeyCode == Keys.Return && PushNewRowValue(true))
            {
                return true;
            }
            return base.ProcessDataGridViewKey(e);
        }

        /// <summary>
        /// Ends the edit of the grid's own new row and pushes the typed value.
        /// </summary>
        /// <param name="focus">whether the grid keeps the focus that its editing control had</param>
        /// <returns>true when there was such an edit</returns>
        private bool PushNewRowValue(bool focus)
        {
            // Acts only while a cell is being edited on the new row and that row has no bound item
            // yet, which is the case this grid creates.
            if (!IsCurrentCellInEditMode || CurrentCell.RowIndex != NewRowIndex || CurrentRow.DataBoundItem != null)
            {
                return false;
            }
            DataGridViewCellValueEventArgs e = new DataGridViewCellValueEventArgs(CurrentCell.ColumnIndex, CurrentCell.RowIndex);
            // The edited text is read before CancelEdit, which discards it.
            e.Value = CurrentCell.EditedFormattedValue;
            CancelEdit();
            if (focus)
            {
                // CancelEdit removes the editing control that held the focus, so the grid takes
                // the focus back when asked.
                Focus();
            }
            // Raises CellValuePushed with the typed value; the form's handler adds the user to
            // usersTable.
            OnCellValuePushed(e);
            return true;
        }
    }
}
