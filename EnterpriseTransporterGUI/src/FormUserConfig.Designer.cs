namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    partial class FormUserConfig
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUserConfig));
            this.dataGridViewManifest = new UsersGridView();
            this.Email = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SourceServer = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DestinationServer = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DestinationGroup = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DestinationPolicy = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DestinationSWConfig = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Complete = new System.Windows.Forms.DataGridViewImageColumn();
            this.Desc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonDone = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.textBoxUserCount = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxServers = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.comboBoxGroups = new System.Windows.Forms.ComboBox();
            this.label19 = new System.Windows.Forms.Label();
            this.comboBoxPolicies = new System.Windows.Forms.ComboBox();
            this.label20 = new System.Windows.Forms.Label();
            this.comboBoxConfigs = new System.Windows.Forms.ComboBox();
            this.label21 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.labelClassOfService = new System.Windows.Forms.Label();
            this.comboBoxClassOfService = new System.Windows.Forms.ComboBox();
            this.labelPbxGateway = new System.Windows.Forms.Label();
            this.comboBoxPbxGateway = new System.Windows.Forms.ComboBox();
            this.buttonApplyToBlank = new System.Windows.Forms.Button();
            this.checkBoxUseTargetsForNew = new System.Windows.Forms.CheckBox();
            this.buttonApplyToSelected = new System.Windows.Forms.Button();
            this.buttonSelectAll = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.groupBoxBulk = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.bulkBESComboBox = new System.Windows.Forms.ComboBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxFilterValue = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.openFileDialogImportUsers = new System.Windows.Forms.OpenFileDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.buttonImportUsers = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.comboBoxFilterType = new System.Windows.Forms.ComboBox();
            this.buttonFindUsers = new System.Windows.Forms.Button();
            this.groupBoxAddUsers = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewManifest)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.groupBoxBulk.SuspendLayout();
            this.groupBoxAddUsers.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewManifest
            // 
            this.dataGridViewManifest.AllowUserToOrderColumns = true;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewManifest.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewManifest.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewManifest.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Email,
            this.DisplayName,
            this.SourceServer,
            this.DestinationServer,
            this.DestinationGroup,
            this.DestinationPolicy,
            this.DestinationSWConfig,
            this.Status,
            this.Complete,
            this.Desc});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewManifest.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewManifest.Location = new System.Drawing.Point(7, 114);
            this.dataGridViewManifest.Name = "dataGridViewManifest";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewManifest.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewManifest.Size = new System.Drawing.Size(1005, 459);
            this.dataGridViewManifest.TabIndex = 0;
            this.dataGridViewManifest.VirtualMode = true;
            this.dataGridViewManifest.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridViewManifest_CellBeginEdit);
            this.dataGridViewManifest.CellValuePushed += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dataGridViewManifest_CellValuePushed);
            this.dataGridViewManifest.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridViewManifest_CellFormatting);
            this.dataGridViewManifest.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridViewManifest_DataError);
            this.dataGridViewManifest.NewRowNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.dataGridViewManifest_NewRowNeeded);
            // 
            // Email
            // 
            this.Email.DataPropertyName = "Email";
            this.Email.HeaderText = "Email";
            this.Email.Name = "Email";
            // 
            // DisplayName
            // 
            this.DisplayName.DataPropertyName = "DisplayName";
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Gray;
            this.DisplayName.DefaultCellStyle = dataGridViewCellStyle4;
            this.DisplayName.HeaderText = "Display Name";
            this.DisplayName.Name = "DisplayName";
            this.DisplayName.ReadOnly = true;
            // 
            // SourceServer
            // 
            this.SourceServer.DataPropertyName = "SourceServer";
            dataGridViewCellStyle5.ForeColor = System.Drawing.Color.Gray;
            this.SourceServer.DefaultCellStyle = dataGridViewCellStyle5;
            this.SourceServer.HeaderText = "Source Server";
            this.SourceServer.Name = "SourceServer";
            this.SourceServer.ReadOnly = true;
            // 
            // DestinationServer
            // 
            this.DestinationServer.DataPropertyName = "DestinationServer";
            this.DestinationServer.DisplayStyleForCurrentCellOnly = true;
            this.DestinationServer.HeaderText = "Dest Server";
            this.DestinationServer.Name = "DestinationServer";
            this.DestinationServer.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // DestinationGroup
            // 
            this.DestinationGroup.DataPropertyName = "DestinationGroup";
            this.DestinationGroup.DisplayStyleForCurrentCellOnly = true;
            this.DestinationGroup.HeaderText = "Dest Group";
            this.DestinationGroup.Name = "DestinationGroup";
            this.DestinationGroup.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // DestinationPolicy
            // 
            this.DestinationPolicy.DataPropertyName = "DestinationPolicy";
            this.DestinationPolicy.DisplayStyleForCurrentCellOnly = true;
            this.DestinationPolicy.HeaderText = "Dest Policy";
            this.DestinationPolicy.Name = "DestinationPolicy";
            this.DestinationPolicy.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // DestinationSWConfig
            // 
            this.DestinationSWConfig.DataPropertyName = "DestinationSWConfig";
            this.DestinationSWConfig.DisplayStyleForCurrentCellOnly = true;
            this.DestinationSWConfig.HeaderText = "Dest SW Config";
            this.DestinationSWConfig.Name = "DestinationSWConfig";
            this.DestinationSWConfig.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // Status
            // 
            this.Status.DataPropertyName = "Status";
            dataGridViewCellStyle6.ForeColor = System.Drawing.Color.Gray;
            this.Status.DefaultCellStyle = dataGridViewCellStyle6;
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            // 
            // Complete
            // 
            this.Complete.DataPropertyName = "Complete";
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.Complete.DefaultCellStyle = dataGridViewCellStyle7;
            this.Complete.HeaderText = "Complete";
            this.Complete.Name = "Complete";
            this.Complete.ReadOnly = true;
            this.Complete.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Complete.Width = 60;
            // 
            // Desc
            // 
            this.Desc.DataPropertyName = "Desc";
            dataGridViewCellStyle8.ForeColor = System.Drawing.Color.Gray;
            this.Desc.DefaultCellStyle = dataGridViewCellStyle8;
            this.Desc.HeaderText = "Details";
            this.Desc.Name = "Desc";
            this.Desc.ReadOnly = true;
            // 
            // buttonDone
            // 
            this.buttonDone.Location = new System.Drawing.Point(836, 588);
            this.buttonDone.Name = "buttonDone";
            this.buttonDone.Size = new System.Drawing.Size(83, 23);
            this.buttonDone.TabIndex = 1;
            this.buttonDone.Text = "Done";
            this.buttonDone.UseVisualStyleBackColor = true;
            this.buttonDone.Click += new System.EventHandler(this.buttonDone_Click);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(931, 45);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(75, 23);
            this.buttonHelp.TabIndex = 2;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.Help_Click);
            // 
            // textBoxUserCount
            // 
            this.textBoxUserCount.Location = new System.Drawing.Point(773, 590);
            this.textBoxUserCount.Name = "textBoxUserCount";
            this.textBoxUserCount.ReadOnly = true;
            this.textBoxUserCount.Size = new System.Drawing.Size(54, 20);
            this.textBoxUserCount.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(677, 593);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "Total User Count:";
            // 
            // comboBoxServers
            // 
            this.comboBoxServers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxServers.FormattingEnabled = true;
            this.comboBoxServers.Location = new System.Drawing.Point(9, 33);
            this.comboBoxServers.Name = "comboBoxServers";
            this.comboBoxServers.Size = new System.Drawing.Size(160, 21);
            this.comboBoxServers.TabIndex = 0;
            this.toolTip1.SetToolTip(this.comboBoxServers, "Default destination server that will apply to all new users added to the manifest, \r\nor any that do not have one specified");
            this.comboBoxServers.SelectedIndexChanged += new System.EventHandler(this.comboBoxServers_SelectedIndexChanged);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(6, 17);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(41, 13);
            this.label18.TabIndex = 20;
            this.label18.Text = "Server:";
            // 
            // comboBoxGroups
            // 
            this.comboBoxGroups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxGroups.FormattingEnabled = true;
            this.comboBoxGroups.Location = new System.Drawing.Point(181, 33);
            this.comboBoxGroups.Name = "comboBoxGroups";
            this.comboBoxGroups.Size = new System.Drawing.Size(158, 21);
            this.comboBoxGroups.TabIndex = 21;
            this.toolTip1.SetToolTip(this.comboBoxGroups, resources.GetString("comboBoxGroups.ToolTip"));
            this.comboBoxGroups.SelectedIndexChanged += new System.EventHandler(this.comboBoxGroups_SelectedIndexChanged);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(169, 17);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(39, 13);
            this.label19.TabIndex = 22;
            this.label19.Text = "Group:";
            // 
            // comboBoxPolicies
            // 
            this.comboBoxPolicies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPolicies.FormattingEnabled = true;
            this.comboBoxPolicies.Location = new System.Drawing.Point(355, 33);
            this.comboBoxPolicies.Name = "comboBoxPolicies";
            this.comboBoxPolicies.Size = new System.Drawing.Size(158, 21);
            this.comboBoxPolicies.TabIndex = 23;
            this.toolTip1.SetToolTip(this.comboBoxPolicies, resources.GetString("comboBoxPolicies.ToolTip"));
            this.comboBoxPolicies.SelectedIndexChanged += new System.EventHandler(this.comboBoxPolicies_SelectedIndexChanged);
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(352, 17);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(51, 13);
            this.label20.TabIndex = 24;
            this.label20.Text = "IT Policy:";
            // 
            // comboBoxConfigs
            // 
            this.comboBoxConfigs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxConfigs.FormattingEnabled = true;
            this.comboBoxConfigs.Location = new System.Drawing.Point(530, 33);
            this.comboBoxConfigs.Name = "comboBoxConfigs";
            this.comboBoxConfigs.Size = new System.Drawing.Size(157, 21);
            this.comboBoxConfigs.TabIndex = 25;
            this.toolTip1.SetToolTip(this.comboBoxConfigs, resources.GetString("comboBoxConfigs.ToolTip"));
            this.comboBoxConfigs.SelectedIndexChanged += new System.EventHandler(this.comboBoxConfigs_SelectedIndexChanged);
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(527, 17);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(61, 13);
            this.label21.TabIndex = 26;
            this.label21.Text = "SW Config:";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.comboBoxConfigs);
            this.groupBox4.Controls.Add(this.labelClassOfService);
            this.groupBox4.Controls.Add(this.comboBoxClassOfService);
            this.groupBox4.Controls.Add(this.comboBoxPbxGateway);
            this.groupBox4.Controls.Add(this.buttonApplyToBlank);
            this.groupBox4.Controls.Add(this.checkBoxUseTargetsForNew);
            this.groupBox4.Controls.Add(this.buttonApplyToSelected);
            this.groupBox4.Controls.Add(this.label21);
            this.groupBox4.Controls.Add(this.label20);
            this.groupBox4.Controls.Add(this.comboBoxPolicies);
            this.groupBox4.Controls.Add(this.label19);
            this.groupBox4.Controls.Add(this.comboBoxGroups);
            this.groupBox4.Controls.Add(this.label18);
            this.groupBox4.Controls.Add(this.comboBoxServers);
            this.groupBox4.Controls.Add(this.labelPbxGateway);
            this.groupBox4.Location = new System.Drawing.Point(12, 12);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(705, 96);
            this.groupBox4.TabIndex = 15;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Default Destination Assignments";
            // 
            // labelClassOfService
            // 
            this.labelClassOfService.AutoSize = true;
            this.labelClassOfService.Enabled = false;
            this.labelClassOfService.Location = new System.Drawing.Point(732, 56);
            this.labelClassOfService.Name = "labelClassOfService";
            this.labelClassOfService.Size = new System.Drawing.Size(86, 13);
            this.labelClassOfService.TabIndex = 34;
            this.labelClassOfService.Text = "Class of Service:";
            this.labelClassOfService.Visible = false;
            // 
            // comboBoxClassOfService
            // 
            this.comboBoxClassOfService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxClassOfService.Enabled = false;
            this.comboBoxClassOfService.FormattingEnabled = true;
            this.comboBoxClassOfService.Location = new System.Drawing.Point(727, 71);
            this.comboBoxClassOfService.Name = "comboBoxClassOfService";
            this.comboBoxClassOfService.Size = new System.Drawing.Size(158, 21);
            this.comboBoxClassOfService.TabIndex = 33;
            this.toolTip1.SetToolTip(this.comboBoxClassOfService, "Assign the user to an existing MVS Class of Service on the destination domain. \r\nPlease consult the documentation prior to using this option to ensure that device users are not impacted.");
            this.comboBoxClassOfService.Visible = false;
            this.comboBoxClassOfService.SelectedIndexChanged += new System.EventHandler(this.comboBoxClassOfService_SelectedIndexChanged);
            // 
            // labelPbxGateway
            // 
            this.labelPbxGateway.AutoSize = true;
            this.labelPbxGateway.Enabled = false;
            this.labelPbxGateway.Location = new System.Drawing.Point(739, 16);
            this.labelPbxGateway.Name = "labelPbxGateway";
            this.labelPbxGateway.Size = new System.Drawing.Size(76, 13);
            this.labelPbxGateway.TabIndex = 32;
            this.labelPbxGateway.Text = "PBX Gateway:";
            this.labelPbxGateway.Visible = false;
            // 
            // comboBoxPbxGateway
            // 
            this.comboBoxPbxGateway.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPbxGateway.Enabled = false;
            this.comboBoxPbxGateway.FormattingEnabled = true;
            this.comboBoxPbxGateway.Location = new System.Drawing.Point(729, 33);
            this.comboBoxPbxGateway.Name = "comboBoxPbxGateway";
            this.comboBoxPbxGateway.Size = new System.Drawing.Size(158, 21);
            this.comboBoxPbxGateway.TabIndex = 31;
            this.toolTip1.SetToolTip(this.comboBoxPbxGateway, "Assign the user to an existing MVS PBX Gateway on the destination domain. \r\nPlease consult the documentation prior to using this option to ensure that device users are not impacted.");
            this.comboBoxPbxGateway.Visible = false;
            this.comboBoxPbxGateway.SelectedIndexChanged += new System.EventHandler(this.comboBoxPbxGateway_SelectedIndexChanged);
            // 
            // buttonApplyToBlank
            // 
            this.buttonApplyToBlank.Location = new System.Drawing.Point(138, 61);
            this.buttonApplyToBlank.Name = "buttonApplyToBlank";
            this.buttonApplyToBlank.Size = new System.Drawing.Size(112, 23);
            this.buttonApplyToBlank.TabIndex = 30;
            this.buttonApplyToBlank.Text = "Apply to blank cells";
            this.buttonApplyToBlank.UseVisualStyleBackColor = true;
            this.buttonApplyToBlank.Click += new System.EventHandler(this.buttonApplyToBlank_Click);
            // 
            // checkBoxUseTargetsForNew
            // 
            this.checkBoxUseTargetsForNew.AutoSize = true;
            this.checkBoxUseTargetsForNew.Checked = true;
            this.checkBoxUseTargetsForNew.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxUseTargetsForNew.Location = new System.Drawing.Point(276, 65);
            this.checkBoxUseTargetsForNew.Name = "checkBoxUseTargetsForNew";
            this.checkBoxUseTargetsForNew.Size = new System.Drawing.Size(206, 17);
            this.checkBoxUseTargetsForNew.TabIndex = 28;
            this.checkBoxUseTargetsForNew.Text = "Use current defaults for all new entries";
            this.checkBoxUseTargetsForNew.UseVisualStyleBackColor = true;
            // 
            // buttonApplyToSelected
            // 
            this.buttonApplyToSelected.Location = new System.Drawing.Point(9, 61);
            this.buttonApplyToSelected.Name = "buttonApplyToSelected";
            this.buttonApplyToSelected.Size = new System.Drawing.Size(112, 23);
            this.buttonApplyToSelected.TabIndex = 27;
            this.buttonApplyToSelected.Text = "Apply to selected";
            this.buttonApplyToSelected.UseVisualStyleBackColor = true;
            this.buttonApplyToSelected.Click += new System.EventHandler(this.buttonApplyToSelected_Click);
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Location = new System.Drawing.Point(12, 587);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(75, 23);
            this.buttonSelectAll.TabIndex = 31;
            this.buttonSelectAll.Text = "Select All";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(93, 587);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(93, 23);
            this.buttonDelete.TabIndex = 33;
            this.buttonDelete.Text = "Delete Selected";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // groupBoxBulk
            // 
            this.groupBoxBulk.Controls.Add(this.label5);
            this.groupBoxBulk.Controls.Add(this.bulkBESComboBox);
            this.groupBoxBulk.Location = new System.Drawing.Point(732, 12);
            this.groupBoxBulk.Name = "groupBoxBulk";
            this.groupBoxBulk.Size = new System.Drawing.Size(172, 96);
            this.groupBoxBulk.TabIndex = 34;
            this.groupBoxBulk.TabStop = false;
            this.groupBoxBulk.Text = "Bulk Mode";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 17);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(78, 13);
            this.label5.TabIndex = 20;
            this.label5.Text = "Source Server:";
            // 
            // bulkBESComboBox
            // 
            this.bulkBESComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.bulkBESComboBox.FormattingEnabled = true;
            this.bulkBESComboBox.Location = new System.Drawing.Point(9, 33);
            this.bulkBESComboBox.Name = "bulkBESComboBox";
            this.bulkBESComboBox.Size = new System.Drawing.Size(157, 21);
            this.bulkBESComboBox.TabIndex = 19;
            this.toolTip1.SetToolTip(this.bulkBESComboBox, "Selects the source & destination server. \r\nIn bulk mode, they must have the same SRPID");
            this.bulkBESComboBox.SelectedIndexChanged += new System.EventHandler(this.bulkBESComboBox_SelectedIndexChanged);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(925, 588);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(83, 23);
            this.buttonCancel.TabIndex = 35;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // comboBoxFilterValue
            // 
            this.comboBoxFilterValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            this.comboBoxFilterValue.Enabled = false;
            this.comboBoxFilterValue.Location = new System.Drawing.Point(438, 589);
            this.comboBoxFilterValue.Name = "comboBoxFilterValue";
            this.comboBoxFilterValue.Size = new System.Drawing.Size(177, 21);
            this.comboBoxFilterValue.TabIndex = 38;
            this.comboBoxFilterValue.SelectedIndexChanged += new System.EventHandler(this.comboBoxFilter_SelectedIndexChanged);
            this.comboBoxFilterValue.TextChanged += new System.EventHandler(this.comboBoxFilterValue_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(242, 592);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 36;
            this.label1.Text = "Filter Display By:";
            // 
            // openFileDialogImportUsers
            // 
            this.openFileDialogImportUsers.FileName = "openFileDialogImportUsers";
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 10000;
            this.toolTip1.InitialDelay = 1000;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 100;
            // 
            // buttonImportUsers
            // 
            this.buttonImportUsers.Location = new System.Drawing.Point(53, 55);
            this.buttonImportUsers.Name = "buttonImportUsers";
            this.buttonImportUsers.Size = new System.Drawing.Size(83, 23);
            this.buttonImportUsers.TabIndex = 30;
            this.buttonImportUsers.Text = "Import Users";
            this.toolTip1.SetToolTip(this.buttonImportUsers, "Import a list of users from a plain text file containing email addresses\r\n");
            this.buttonImportUsers.UseVisualStyleBackColor = true;
            this.buttonImportUsers.Click += new System.EventHandler(this.buttonImportUsers_Click);
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = "EnterpriseTransporterHelp.chm";
            // 
            // comboBoxFilterType
            // 
            this.comboBoxFilterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFilterType.FormattingEnabled = true;
            this.comboBoxFilterType.Items.AddRange(new object[] {
            "(none)",
            "Email",
            "DisplayName",
            "Status"});
            this.comboBoxFilterType.Location = new System.Drawing.Point(332, 589);
            this.comboBoxFilterType.Name = "comboBoxFilterType";
            this.comboBoxFilterType.Size = new System.Drawing.Size(100, 21);
            this.comboBoxFilterType.TabIndex = 37;
            this.comboBoxFilterType.SelectedIndexChanged += new System.EventHandler(this.comboBoxFilterType_SelectedIndexChanged);
            // 
            // buttonFindUsers
            // 
            this.buttonFindUsers.Location = new System.Drawing.Point(53, 26);
            this.buttonFindUsers.Name = "buttonFindUsers";
            this.buttonFindUsers.Size = new System.Drawing.Size(83, 23);
            this.buttonFindUsers.TabIndex = 3;
            this.buttonFindUsers.Text = "Find Users";
            this.buttonFindUsers.UseVisualStyleBackColor = true;
            this.buttonFindUsers.Click += new System.EventHandler(this.FindUser_Click);
            // 
            // groupBoxAddUsers
            // 
            this.groupBoxAddUsers.Controls.Add(this.buttonFindUsers);
            this.groupBoxAddUsers.Controls.Add(this.buttonImportUsers);
            this.groupBoxAddUsers.Location = new System.Drawing.Point(732, 12);
            this.groupBoxAddUsers.Name = "groupBoxAddUsers";
            this.groupBoxAddUsers.Size = new System.Drawing.Size(186, 96);
            this.groupBoxAddUsers.TabIndex = 21;
            this.groupBoxAddUsers.TabStop = false;
            this.groupBoxAddUsers.Text = "Add Users";
            // 
            // FormUserConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1018, 620);
            this.Controls.Add(this.comboBoxFilterType);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxFilterValue);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonSelectAll);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonDone);
            this.Controls.Add(this.dataGridViewManifest);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxUserCount);
            this.Controls.Add(this.groupBoxAddUsers);
            this.Controls.Add(this.groupBoxBulk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.helpProvider1.SetHelpKeyword(this, "Manifest Details");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUserConfig";
            this.helpProvider1.SetShowHelp(this, true);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User Manifest Configuration";
            this.Load += new System.EventHandler(this.FormUserConfig_Load);
            this.Shown += new System.EventHandler(this.FormUserConfig_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewManifest)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBoxBulk.ResumeLayout(false);
            this.groupBoxBulk.PerformLayout();
            this.groupBoxAddUsers.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonDone;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.TextBox textBoxUserCount;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxServers;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.ComboBox comboBoxGroups;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.ComboBox comboBoxPolicies;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox comboBoxConfigs;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button buttonSelectAll;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.GroupBox groupBoxBulk;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox bulkBESComboBox;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboBoxFilterValue;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.DataGridView dataGridViewManifest;
        private System.Windows.Forms.OpenFileDialog openFileDialogImportUsers;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.CheckBox checkBoxUseTargetsForNew;
        private System.Windows.Forms.Button buttonApplyToSelected;
        private System.Windows.Forms.ComboBox comboBoxFilterType;
        private System.Windows.Forms.Button buttonImportUsers;
        private System.Windows.Forms.Button buttonFindUsers;
        private System.Windows.Forms.GroupBox groupBoxAddUsers;
        private System.Windows.Forms.DataGridViewTextBoxColumn Email;
        private System.Windows.Forms.DataGridViewTextBoxColumn DisplayName;
        private System.Windows.Forms.DataGridViewTextBoxColumn SourceServer;
        private System.Windows.Forms.DataGridViewComboBoxColumn DestinationServer;
        private System.Windows.Forms.DataGridViewComboBoxColumn DestinationGroup;
        private System.Windows.Forms.DataGridViewComboBoxColumn DestinationPolicy;
        private System.Windows.Forms.DataGridViewComboBoxColumn DestinationSWConfig;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewImageColumn Complete;
        private System.Windows.Forms.DataGridViewTextBoxColumn Desc;
        private System.Windows.Forms.Button buttonApplyToBlank;
        private System.Windows.Forms.ComboBox comboBoxPbxGateway;
        private System.Windows.Forms.Label labelPbxGateway;
        private System.Windows.Forms.ComboBox comboBoxClassOfService;
        private System.Windows.Forms.Label labelClassOfService;
    }
}
