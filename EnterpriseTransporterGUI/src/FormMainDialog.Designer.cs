using System;
using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    partial class FormMainDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMainDialog));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.groupBoxStep5 = new System.Windows.Forms.GroupBox();
            this.labelMigrationSkipped = new System.Windows.Forms.Label();
            this.textBoxMigSkipped = new System.Windows.Forms.TextBox();
            this.pictureBoxMigCompleted = new System.Windows.Forms.PictureBox();
            this.labelMigrationCompleted = new System.Windows.Forms.Label();
            this.labelMigrationActive = new System.Windows.Forms.Label();
            this.textBoxMigMovedMaybe = new System.Windows.Forms.TextBox();
            this.checkBoxIgnoreWarnings = new System.Windows.Forms.CheckBox();
            this.labelMigrationElapsedTime = new System.Windows.Forms.Label();
            this.textBoxMigElapsed = new System.Windows.Forms.TextBox();
            this.textBoxMigWarnings = new System.Windows.Forms.TextBox();
            this.labelMigrationWarnings = new System.Windows.Forms.Label();
            this.buttonMigrateAbort = new System.Windows.Forms.Button();
            this.labelMigrationMoved = new System.Windows.Forms.Label();
            this.labelMigrationProcessed = new System.Windows.Forms.Label();
            this.textBoxMigFailed = new System.Windows.Forms.TextBox();
            this.labelMigrationFailed = new System.Windows.Forms.Label();
            this.textBoxMigMoved = new System.Windows.Forms.TextBox();
            this.textBoxMigProcessed = new System.Windows.Forms.TextBox();
            this.buttonMigrate = new System.Windows.Forms.Button();
            this.checkBoxTriggerSlowSync = new System.Windows.Forms.CheckBox();
            this.checkBoxTurboMode = new System.Windows.Forms.CheckBox();
            this.labelMaxMoves = new System.Windows.Forms.Label();
            this.label34 = new System.Windows.Forms.Label();
            this.labelMostUsers = new System.Windows.Forms.Label();
            this.label32 = new System.Windows.Forms.Label();
            this.labelTotSvrCount = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.labelTotUserCount = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxBulkServerMode = new System.Windows.Forms.CheckBox();
            this.groupBoxStep2 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.labelSrcDbLabel = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.buttonConfigSrc = new System.Windows.Forms.Button();
            this.labelSrcDbSchema = new System.Windows.Forms.Label();
            this.labelSrcSqlServer = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.labelDestDbLabel = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.labelDestDbSchema = new System.Windows.Forms.Label();
            this.labelDestSqlServer = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.buttonConfigDest = new System.Windows.Forms.Button();
            this.textBoxPreInvalid = new System.Windows.Forms.TextBox();
            this.buttonPreview = new System.Windows.Forms.Button();
            this.labelPreviewInvalid = new System.Windows.Forms.Label();
            this.textBoxPreValid = new System.Windows.Forms.TextBox();
            this.labelPreviewValid = new System.Windows.Forms.Label();
            this.textBoxPreProcessed = new System.Windows.Forms.TextBox();
            this.labelPreviewProcessed = new System.Windows.Forms.Label();
            this.labelDefaultDestServer = new System.Windows.Forms.Label();
            this.labelITPolicy = new System.Windows.Forms.Label();
            this.labelSoftwareConfig = new System.Windows.Forms.Label();
            this.labelPreviewElapsedTime = new System.Windows.Forms.Label();
            this.textBoxPreElapsed = new System.Windows.Forms.TextBox();
            this.textBoxPreWarnings = new System.Windows.Forms.TextBox();
            this.labelPreviewWarnings = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonPreviewAbort = new System.Windows.Forms.Button();
            this.checkBoxMigrateWlan = new System.Windows.Forms.CheckBox();
            this.labelBulkServerMode = new System.Windows.Forms.Label();
            this.textBoxPreSkipped = new System.Windows.Forms.TextBox();
            this.labelPreviewSkipped = new System.Windows.Forms.Label();
            this.checkBoxMigrateMvs = new System.Windows.Forms.CheckBox();
            this.labelMigrateMvs = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBoxStep3 = new System.Windows.Forms.GroupBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.labelMigrateWlan = new System.Windows.Forms.Label();
            this.labelTriggerSlowSync = new System.Windows.Forms.Label();
            this.labelDefaultDestGroup = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.labelTurboMode = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.buttonManifestDetail = new System.Windows.Forms.Button();
            this.groupBoxStep1 = new System.Windows.Forms.GroupBox();
            this.buttonFileNew = new System.Windows.Forms.Button();
            this.textBoxManifestFilePath = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonFileBrowse = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dataGridViewReport = new System.Windows.Forms.DataGridView();
            this.Email = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Complete = new System.Windows.Forms.DataGridViewImageColumn();
            this.Details = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.textBoxConsole = new System.Windows.Forms.TextBox();
            this.groupBoxStep4 = new System.Windows.Forms.GroupBox();
            this.pictureBoxPreCompleted = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.timerMain = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.applicationDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyConsoleToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.blackBerryAdministationServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lotusNotesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.emailConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelpTopics = new System.Windows.Forms.ToolStripMenuItem();
            this.viewLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1.SuspendLayout();
            this.groupBoxStep5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMigCompleted)).BeginInit();
            this.groupBoxStep2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBoxStep3.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBoxStep1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewReport)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.groupBoxStep4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreCompleted)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.SizingGrip = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");

			this.openFileDialog1.FileName = "openFileDialog1";
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// groupBoxStep5
			// 
			resources.ApplyResources(this.groupBoxStep5, "groupBoxStep5");
			this.groupBoxStep5.Controls.Add(this.labelMigrationSkipped);
			this.groupBoxStep5.Controls.Add(this.textBoxMigSkipped);
			this.groupBoxStep5.Controls.Add(this.pictureBoxMigCompleted);
			this.groupBoxStep5.Controls.Add(this.labelMigrationCompleted);
			this.groupBoxStep5.Controls.Add(this.labelMigrationActive);
			this.groupBoxStep5.Controls.Add(this.textBoxMigMovedMaybe);
			this.groupBoxStep5.Controls.Add(this.checkBoxIgnoreWarnings);
			this.groupBoxStep5.Controls.Add(this.labelMigrationElapsedTime);
			this.groupBoxStep5.Controls.Add(this.textBoxMigElapsed);
			this.groupBoxStep5.Controls.Add(this.textBoxMigWarnings);
			this.groupBoxStep5.Controls.Add(this.labelMigrationWarnings);
			this.groupBoxStep5.Controls.Add(this.buttonMigrateAbort);
			this.groupBoxStep5.Controls.Add(this.labelMigrationMoved);
			this.groupBoxStep5.Controls.Add(this.labelMigrationProcessed);
			this.groupBoxStep5.Controls.Add(this.textBoxMigFailed);
			this.groupBoxStep5.Controls.Add(this.labelMigrationFailed);
			this.groupBoxStep5.Controls.Add(this.textBoxMigMoved);
			this.groupBoxStep5.Controls.Add(this.textBoxMigProcessed);
			this.groupBoxStep5.Controls.Add(this.buttonMigrate);
			this.groupBoxStep5.Name = "groupBoxStep5";
			this.helpProvider1.SetShowHelp(this.groupBoxStep5, ((bool)(resources.GetObject("groupBoxStep5.ShowHelp"))));
			this.groupBoxStep5.TabStop = false;
			// 
			// labelMigrationSkipped
			// 
			resources.ApplyResources(this.labelMigrationSkipped, "labelMigrationSkipped");
			this.labelMigrationSkipped.Name = "labelMigrationSkipped";
			this.helpProvider1.SetShowHelp(this.labelMigrationSkipped, ((bool)(resources.GetObject("labelMigrationSkipped.ShowHelp"))));
			// 
			// textBoxMigSkipped
			// 
			resources.ApplyResources(this.textBoxMigSkipped, "textBoxMigSkipped");
			this.textBoxMigSkipped.Name = "textBoxMigSkipped";
			this.textBoxMigSkipped.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxMigSkipped, ((bool)(resources.GetObject("textBoxMigSkipped.ShowHelp"))));
			// 
			// pictureBoxMigCompleted
			// 
			this.pictureBoxMigCompleted.Image = global::Torrora.Enterprise.Brk.EnterpriseTransporterGUI.Properties.Resources.Green_CheckMark;
			resources.ApplyResources(this.pictureBoxMigCompleted, "pictureBoxMigCompleted");
			this.pictureBoxMigCompleted.Name = "pictureBoxMigCompleted";
			this.helpProvider1.SetShowHelp(this.pictureBoxMigCompleted, ((bool)(resources.GetObject("pictureBoxMigCompleted.ShowHelp"))));
			this.pictureBoxMigCompleted.TabStop = false;
			// 
			// labelMigrationCompleted
			// 
			resources.ApplyResources(this.labelMigrationCompleted, "labelMigrationCompleted");
			this.labelMigrationCompleted.Name = "labelMigrationCompleted";
			this.helpProvider1.SetShowHelp(this.labelMigrationCompleted, ((bool)(resources.GetObject("labelMigrationCompleted.ShowHelp"))));
			// 
			// labelMigrationActive
			// 
			resources.ApplyResources(this.labelMigrationActive, "labelMigrationActive");
			this.labelMigrationActive.Name = "labelMigrationActive";
			this.helpProvider1.SetShowHelp(this.labelMigrationActive, ((bool)(resources.GetObject("labelMigrationActive.ShowHelp"))));
			// 
			// textBoxMigMovedMaybe
			// 
			resources.ApplyResources(this.textBoxMigMovedMaybe, "textBoxMigMovedMaybe");
			this.textBoxMigMovedMaybe.Name = "textBoxMigMovedMaybe";
			this.textBoxMigMovedMaybe.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxMigMovedMaybe, ((bool)(resources.GetObject("textBoxMigMovedMaybe.ShowHelp"))));
			// 
			// checkBoxIgnoreWarnings
			// 
			resources.ApplyResources(this.checkBoxIgnoreWarnings, "checkBoxIgnoreWarnings");
			this.checkBoxIgnoreWarnings.Name = "checkBoxIgnoreWarnings";
			this.helpProvider1.SetShowHelp(this.checkBoxIgnoreWarnings, ((bool)(resources.GetObject("checkBoxIgnoreWarnings.ShowHelp"))));
			this.toolTip1.SetToolTip(this.checkBoxIgnoreWarnings, resources.GetString("checkBoxIgnoreWarnings.ToolTip"));
			this.checkBoxIgnoreWarnings.UseVisualStyleBackColor = true;
			this.checkBoxIgnoreWarnings.CheckedChanged += new System.EventHandler(this.checkBoxIgnoreWarnings_CheckedChanged);
			// 
			// labelMigrationElapsedTime
			// 
			resources.ApplyResources(this.labelMigrationElapsedTime, "labelMigrationElapsedTime");
			this.labelMigrationElapsedTime.Name = "labelMigrationElapsedTime";
			this.helpProvider1.SetShowHelp(this.labelMigrationElapsedTime, ((bool)(resources.GetObject("labelMigrationElapsedTime.ShowHelp"))));
			// 
			// textBoxMigElapsed
			// 
			resources.ApplyResources(this.textBoxMigElapsed, "textBoxMigElapsed");
			this.textBoxMigElapsed.Name = "textBoxMigElapsed";
			this.textBoxMigElapsed.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxMigElapsed, ((bool)(resources.GetObject("textBoxMigElapsed.ShowHelp"))));
			// 
			// textBoxMigWarnings
			// 
			resources.ApplyResources(this.textBoxMigWarnings, "textBoxMigWarnings");
			this.textBoxMigWarnings.Name = "textBoxMigWarnings";
			this.textBoxMigWarnings.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxMigWarnings, ((bool)(resources.GetObject("textBoxMigWarnings.ShowHelp"))));
			this.toolTip1.SetToolTip(this.textBoxMigWarnings, resources.GetString("textBoxMigWarnings.ToolTip"));
			// 
			// labelMigrationWarnings
			// 
			resources.ApplyResources(this.labelMigrationWarnings, "labelMigrationWarnings");
			this.labelMigrationWarnings.Name = "labelMigrationWarnings";
			this.helpProvider1.SetShowHelp(this.labelMigrationWarnings, ((bool)(resources.GetObject("labelMigrationWarnings.ShowHelp"))));
			this.toolTip1.SetToolTip(this.labelMigrationWarnings, resources.GetString("labelMigrationWarnings.ToolTip"));
			// 
			// buttonMigrateAbort
			// 
			resources.ApplyResources(this.buttonMigrateAbort, "buttonMigrateAbort");
			this.buttonMigrateAbort.Name = "buttonMigrateAbort";
			this.helpProvider1.SetShowHelp(this.buttonMigrateAbort, ((bool)(resources.GetObject("buttonMigrateAbort.ShowHelp"))));
			this.toolTip1.SetToolTip(this.buttonMigrateAbort, resources.GetString("buttonMigrateAbort.ToolTip"));
			this.buttonMigrateAbort.UseVisualStyleBackColor = true;
			this.buttonMigrateAbort.Click += new System.EventHandler(this.buttonMigrateAbort_Click);
			// 
			// labelMigrationMoved
			// 
			resources.ApplyResources(this.labelMigrationMoved, "labelMigrationMoved");
			this.labelMigrationMoved.Name = "labelMigrationMoved";
			this.helpProvider1.SetShowHelp(this.labelMigrationMoved, ((bool)(resources.GetObject("labelMigrationMoved.ShowHelp"))));
			this.toolTip1.SetToolTip(this.labelMigrationMoved, resources.GetString("labelMigrationMoved.ToolTip"));
			// 
			// labelMigrationProcessed
			// 
			resources.ApplyResources(this.labelMigrationProcessed, "labelMigrationProcessed");
			this.labelMigrationProcessed.Name = "labelMigrationProcessed";
			this.helpProvider1.SetShowHelp(this.labelMigrationProcessed, ((bool)(resources.GetObject("labelMigrationProcessed.ShowHelp"))));
			// 
			// textBoxMigFailed
			// 
			resources.ApplyResources(this.textBoxMigFailed, "textBoxMigFailed");
			this.textBoxMigFailed.Name = "textBoxMigFailed";
			this.textBoxMigFailed.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxMigFailed, ((bool)(resources.GetObject("textBoxMigFailed.ShowHelp"))));
			// 
			// labelMigrationFailed
			// 
			resources.ApplyResources(this.labelMigrationFailed, "labelMigrationFailed");
			this.labelMigrationFailed.Name = "labelMigrationFailed";
			this.helpProvider1.SetShowHelp(this.labelMigrationFailed, ((bool)(resources.GetObject("labelMigrationFailed.ShowHelp"))));
			// 
			// textBoxMigMoved
			// 
			resources.ApplyResources(this.textBoxMigMoved, "textBoxMigMoved");
			this.textBoxMigMoved.Name = "textBoxMigMoved";
			this.textBoxMigMoved.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxMigMoved, ((bool)(resources.GetObject("textBoxMigMoved.ShowHelp"))));
			this.toolTip1.SetToolTip(this.textBoxMigMoved, resources.GetString("textBoxMigMoved.ToolTip"));
			// 
			// textBoxMigProcessed
			// 
			resources.ApplyResources(this.textBoxMigProcessed, "textBoxMigProcessed");
			this.textBoxMigProcessed.Name = "textBoxMigProcessed";
			this.textBoxMigProcessed.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxMigProcessed, ((bool)(resources.GetObject("textBoxMigProcessed.ShowHelp"))));
			// 
			// buttonMigrate
			// 
			resources.ApplyResources(this.buttonMigrate, "buttonMigrate");
			this.buttonMigrate.Name = "buttonMigrate";
			this.helpProvider1.SetShowHelp(this.buttonMigrate, ((bool)(resources.GetObject("buttonMigrate.ShowHelp"))));
			this.toolTip1.SetToolTip(this.buttonMigrate, resources.GetString("buttonMigrate.ToolTip"));
			this.buttonMigrate.UseVisualStyleBackColor = true;
			this.buttonMigrate.Click += new System.EventHandler(this.buttonMigrate_Click);
			// 
			// checkBoxTriggerSlowSync
			// 
			resources.ApplyResources(this.checkBoxTriggerSlowSync, "checkBoxTriggerSlowSync");
			this.checkBoxTriggerSlowSync.BackColor = System.Drawing.Color.Transparent;
			this.checkBoxTriggerSlowSync.ForeColor = System.Drawing.Color.Transparent;
			this.checkBoxTriggerSlowSync.Name = "checkBoxTriggerSlowSync";
			this.helpProvider1.SetShowHelp(this.checkBoxTriggerSlowSync, ((bool)(resources.GetObject("checkBoxTriggerSlowSync.ShowHelp"))));
			this.toolTip1.SetToolTip(this.checkBoxTriggerSlowSync, resources.GetString("checkBoxTriggerSlowSync.ToolTip"));
			this.checkBoxTriggerSlowSync.UseVisualStyleBackColor = false;
			this.checkBoxTriggerSlowSync.CheckedChanged += new System.EventHandler(this.checkBoxTriggerSlowSync_CheckedChanged);
			// 
			// checkBoxTurboMode
			// 
			resources.ApplyResources(this.checkBoxTurboMode, "checkBoxTurboMode");
			this.checkBoxTurboMode.ForeColor = System.Drawing.Color.Transparent;
			this.checkBoxTurboMode.Name = "checkBoxTurboMode";
			this.helpProvider1.SetShowHelp(this.checkBoxTurboMode, ((bool)(resources.GetObject("checkBoxTurboMode.ShowHelp"))));
			this.toolTip1.SetToolTip(this.checkBoxTurboMode, resources.GetString("checkBoxTurboMode.ToolTip"));
			this.checkBoxTurboMode.UseVisualStyleBackColor = true;
			this.checkBoxTurboMode.CheckedChanged += new System.EventHandler(this.checkBoxTurboMode_CheckedChanged);
			// 
			// labelMaxMoves
			// 
			resources.ApplyResources(this.labelMaxMoves, "labelMaxMoves");
			this.labelMaxMoves.Name = "labelMaxMoves";
			this.helpProvider1.SetShowHelp(this.labelMaxMoves, ((bool)(resources.GetObject("labelMaxMoves.ShowHelp"))));
			// 
			// label34
			// 
			resources.ApplyResources(this.label34, "label34");
			this.label34.Name = "label34";
			this.helpProvider1.SetShowHelp(this.label34, ((bool)(resources.GetObject("label34.ShowHelp"))));
			this.toolTip1.SetToolTip(this.label34, resources.GetString("label34.ToolTip"));
			// 
			// labelMostUsers
			// 
			resources.ApplyResources(this.labelMostUsers, "labelMostUsers");
			this.labelMostUsers.Name = "labelMostUsers";
			this.helpProvider1.SetShowHelp(this.labelMostUsers, ((bool)(resources.GetObject("labelMostUsers.ShowHelp"))));
			// 
			// label32
			// 
			resources.ApplyResources(this.label32, "label32");
			this.label32.Name = "label32";
			this.helpProvider1.SetShowHelp(this.label32, ((bool)(resources.GetObject("label32.ShowHelp"))));
			this.toolTip1.SetToolTip(this.label32, resources.GetString("label32.ToolTip"));
			// 
			// labelTotSvrCount
			// 
			resources.ApplyResources(this.labelTotSvrCount, "labelTotSvrCount");
			this.labelTotSvrCount.Name = "labelTotSvrCount";
			this.helpProvider1.SetShowHelp(this.labelTotSvrCount, ((bool)(resources.GetObject("labelTotSvrCount.ShowHelp"))));
			// 
			// label30
			// 
			resources.ApplyResources(this.label30, "label30");
			this.label30.Name = "label30";
			this.helpProvider1.SetShowHelp(this.label30, ((bool)(resources.GetObject("label30.ShowHelp"))));
			this.toolTip1.SetToolTip(this.label30, resources.GetString("label30.ToolTip"));
			// 
			// labelTotUserCount
			// 
			resources.ApplyResources(this.labelTotUserCount, "labelTotUserCount");
			this.labelTotUserCount.Name = "labelTotUserCount";
			this.helpProvider1.SetShowHelp(this.labelTotUserCount, ((bool)(resources.GetObject("labelTotUserCount.ShowHelp"))));
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.helpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
			this.toolTip1.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
			// 
			// checkBoxBulkServerMode
			// 
			resources.ApplyResources(this.checkBoxBulkServerMode, "checkBoxBulkServerMode");
			this.checkBoxBulkServerMode.ForeColor = System.Drawing.Color.Transparent;
			this.checkBoxBulkServerMode.Name = "checkBoxBulkServerMode";
			this.helpProvider1.SetShowHelp(this.checkBoxBulkServerMode, ((bool)(resources.GetObject("checkBoxBulkServerMode.ShowHelp"))));
			this.toolTip1.SetToolTip(this.checkBoxBulkServerMode, resources.GetString("checkBoxBulkServerMode.ToolTip"));
			this.checkBoxBulkServerMode.UseVisualStyleBackColor = true;
			this.checkBoxBulkServerMode.CheckedChanged += new System.EventHandler(this.checkBoxBulkServerMode_CheckedChanged);
			// 
			// groupBoxStep2
			// 
			this.groupBoxStep2.Controls.Add(this.groupBox2);
			this.groupBoxStep2.Controls.Add(this.groupBox3);
			resources.ApplyResources(this.groupBoxStep2, "groupBoxStep2");
			this.groupBoxStep2.Name = "groupBoxStep2";
			this.helpProvider1.SetShowHelp(this.groupBoxStep2, ((bool)(resources.GetObject("groupBoxStep2.ShowHelp"))));
			this.groupBoxStep2.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.BackColor = System.Drawing.Color.Transparent;
			this.groupBox2.Controls.Add(this.labelSrcDbLabel);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.buttonConfigSrc);
			this.groupBox2.Controls.Add(this.labelSrcDbSchema);
			this.groupBox2.Controls.Add(this.labelSrcSqlServer);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.label6);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// labelSrcDbLabel
			// 
			this.labelSrcDbLabel.AutoEllipsis = true;
			resources.ApplyResources(this.labelSrcDbLabel, "labelSrcDbLabel");
			this.labelSrcDbLabel.Name = "labelSrcDbLabel";
			this.helpProvider1.SetShowHelp(this.labelSrcDbLabel, ((bool)(resources.GetObject("labelSrcDbLabel.ShowHelp"))));
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			this.helpProvider1.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));
			// 
			// buttonConfigSrc
			// 
			this.buttonConfigSrc.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.buttonConfigSrc, "buttonConfigSrc");
			this.buttonConfigSrc.Name = "buttonConfigSrc";
			this.toolTip1.SetToolTip(this.buttonConfigSrc, resources.GetString("buttonConfigSrc.ToolTip"));
			this.buttonConfigSrc.UseVisualStyleBackColor = false;
			this.buttonConfigSrc.Click += new System.EventHandler(this.buttonConfigSrc_Click);
			// 
			// labelSrcDbSchema
			// 
			this.labelSrcDbSchema.AutoEllipsis = true;
			resources.ApplyResources(this.labelSrcDbSchema, "labelSrcDbSchema");
			this.labelSrcDbSchema.Name = "labelSrcDbSchema";
			// 
			// labelSrcSqlServer
			// 
			this.labelSrcSqlServer.AutoEllipsis = true;
			resources.ApplyResources(this.labelSrcSqlServer, "labelSrcSqlServer");
			this.labelSrcSqlServer.Name = "labelSrcSqlServer";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.labelDestDbLabel);
			this.groupBox3.Controls.Add(this.label10);
			this.groupBox3.Controls.Add(this.labelDestDbSchema);
			this.groupBox3.Controls.Add(this.labelDestSqlServer);
			this.groupBox3.Controls.Add(this.label17);
			this.groupBox3.Controls.Add(this.label23);
			this.groupBox3.Controls.Add(this.buttonConfigDest);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// labelDestDbLabel
			// 
			this.labelDestDbLabel.AutoEllipsis = true;
			resources.ApplyResources(this.labelDestDbLabel, "labelDestDbLabel");
			this.labelDestDbLabel.Name = "labelDestDbLabel";
			this.helpProvider1.SetShowHelp(this.labelDestDbLabel, ((bool)(resources.GetObject("labelDestDbLabel.ShowHelp"))));
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			this.helpProvider1.SetShowHelp(this.label10, ((bool)(resources.GetObject("label10.ShowHelp"))));
			// 
			// labelDestDbSchema
			// 
			this.labelDestDbSchema.AutoEllipsis = true;
			resources.ApplyResources(this.labelDestDbSchema, "labelDestDbSchema");
			this.labelDestDbSchema.Name = "labelDestDbSchema";
			// 
			// labelDestSqlServer
			// 
			this.labelDestSqlServer.AutoEllipsis = true;
			resources.ApplyResources(this.labelDestSqlServer, "labelDestSqlServer");
			this.labelDestSqlServer.Name = "labelDestSqlServer";
			// 
			// label17
			// 
			resources.ApplyResources(this.label17, "label17");
			this.label17.Name = "label17";
			// 
			// label23
			// 
			resources.ApplyResources(this.label23, "label23");
			this.label23.Name = "label23";
			// 
			// buttonConfigDest
			// 
			resources.ApplyResources(this.buttonConfigDest, "buttonConfigDest");
			this.buttonConfigDest.Name = "buttonConfigDest";
			this.toolTip1.SetToolTip(this.buttonConfigDest, resources.GetString("buttonConfigDest.ToolTip"));
			this.buttonConfigDest.UseVisualStyleBackColor = true;
			this.buttonConfigDest.Click += new System.EventHandler(this.buttonConfigDest_Click);
			// 
			// textBoxPreInvalid
			// 
			resources.ApplyResources(this.textBoxPreInvalid, "textBoxPreInvalid");
			this.textBoxPreInvalid.Name = "textBoxPreInvalid";
			this.textBoxPreInvalid.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxPreInvalid, ((bool)(resources.GetObject("textBoxPreInvalid.ShowHelp"))));
			// 
			// buttonPreview
			// 
			resources.ApplyResources(this.buttonPreview, "buttonPreview");
			this.buttonPreview.Name = "buttonPreview";
			this.helpProvider1.SetShowHelp(this.buttonPreview, ((bool)(resources.GetObject("buttonPreview.ShowHelp"))));
			this.toolTip1.SetToolTip(this.buttonPreview, resources.GetString("buttonPreview.ToolTip"));
			this.buttonPreview.UseVisualStyleBackColor = true;
			this.buttonPreview.Click += new System.EventHandler(this.buttonPreview_Click);
			// 
			// labelPreviewInvalid
			// 
			resources.ApplyResources(this.labelPreviewInvalid, "labelPreviewInvalid");
			this.labelPreviewInvalid.Name = "labelPreviewInvalid";
			this.helpProvider1.SetShowHelp(this.labelPreviewInvalid, ((bool)(resources.GetObject("labelPreviewInvalid.ShowHelp"))));
			// 
			// textBoxPreValid
			// 
			resources.ApplyResources(this.textBoxPreValid, "textBoxPreValid");
			this.textBoxPreValid.Name = "textBoxPreValid";
			this.textBoxPreValid.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxPreValid, ((bool)(resources.GetObject("textBoxPreValid.ShowHelp"))));
			// 
			// labelPreviewValid
			// 
			resources.ApplyResources(this.labelPreviewValid, "labelPreviewValid");
			this.labelPreviewValid.Name = "labelPreviewValid";
			this.helpProvider1.SetShowHelp(this.labelPreviewValid, ((bool)(resources.GetObject("labelPreviewValid.ShowHelp"))));
			// 
			// textBoxPreProcessed
			// 
			resources.ApplyResources(this.textBoxPreProcessed, "textBoxPreProcessed");
			this.textBoxPreProcessed.Name = "textBoxPreProcessed";
			this.textBoxPreProcessed.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxPreProcessed, ((bool)(resources.GetObject("textBoxPreProcessed.ShowHelp"))));
			// 
			// labelPreviewProcessed
			// 
			resources.ApplyResources(this.labelPreviewProcessed, "labelPreviewProcessed");
			this.labelPreviewProcessed.Name = "labelPreviewProcessed";
			this.helpProvider1.SetShowHelp(this.labelPreviewProcessed, ((bool)(resources.GetObject("labelPreviewProcessed.ShowHelp"))));
			// 
			// labelDefaultDestServer
			// 
			resources.ApplyResources(this.labelDefaultDestServer, "labelDefaultDestServer");
			this.labelDefaultDestServer.Name = "labelDefaultDestServer";
			this.helpProvider1.SetShowHelp(this.labelDefaultDestServer, ((bool)(resources.GetObject("labelDefaultDestServer.ShowHelp"))));
			// 
			// labelITPolicy
			// 
			resources.ApplyResources(this.labelITPolicy, "labelITPolicy");
			this.labelITPolicy.Name = "labelITPolicy";
			this.helpProvider1.SetShowHelp(this.labelITPolicy, ((bool)(resources.GetObject("labelITPolicy.ShowHelp"))));
			// 
			// labelSoftwareConfig
			// 
			resources.ApplyResources(this.labelSoftwareConfig, "labelSoftwareConfig");
			this.labelSoftwareConfig.Name = "labelSoftwareConfig";
			this.helpProvider1.SetShowHelp(this.labelSoftwareConfig, ((bool)(resources.GetObject("labelSoftwareConfig.ShowHelp"))));
			// 
			// labelPreviewElapsedTime
			// 
			resources.ApplyResources(this.labelPreviewElapsedTime, "labelPreviewElapsedTime");
			this.labelPreviewElapsedTime.Name = "labelPreviewElapsedTime";
			this.helpProvider1.SetShowHelp(this.labelPreviewElapsedTime, ((bool)(resources.GetObject("labelPreviewElapsedTime.ShowHelp"))));
			// 
			// textBoxPreElapsed
			// 
			resources.ApplyResources(this.textBoxPreElapsed, "textBoxPreElapsed");
			this.textBoxPreElapsed.Name = "textBoxPreElapsed";
			this.textBoxPreElapsed.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxPreElapsed, ((bool)(resources.GetObject("textBoxPreElapsed.ShowHelp"))));
			// 
			// textBoxPreWarnings
			// 
			resources.ApplyResources(this.textBoxPreWarnings, "textBoxPreWarnings");
			this.textBoxPreWarnings.Name = "textBoxPreWarnings";
			this.textBoxPreWarnings.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxPreWarnings, ((bool)(resources.GetObject("textBoxPreWarnings.ShowHelp"))));
			// 
			// labelPreviewWarnings
			// 
			resources.ApplyResources(this.labelPreviewWarnings, "labelPreviewWarnings");
			this.labelPreviewWarnings.Name = "labelPreviewWarnings";
			this.helpProvider1.SetShowHelp(this.labelPreviewWarnings, ((bool)(resources.GetObject("labelPreviewWarnings.ShowHelp"))));
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.helpProvider1.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.ForeColor = System.Drawing.Color.SteelBlue;
			this.progressBar1.Maximum = 199;
			this.progressBar1.Name = "progressBar1";
			this.helpProvider1.SetShowHelp(this.progressBar1, ((bool)(resources.GetObject("progressBar1.ShowHelp"))));
			this.progressBar1.Step = 1;
			// 
			// buttonPreviewAbort
			// 
			resources.ApplyResources(this.buttonPreviewAbort, "buttonPreviewAbort");
			this.buttonPreviewAbort.Name = "buttonPreviewAbort";
			this.helpProvider1.SetShowHelp(this.buttonPreviewAbort, ((bool)(resources.GetObject("buttonPreviewAbort.ShowHelp"))));
			this.toolTip1.SetToolTip(this.buttonPreviewAbort, resources.GetString("buttonPreviewAbort.ToolTip"));
			this.buttonPreviewAbort.UseVisualStyleBackColor = true;
			this.buttonPreviewAbort.Click += new System.EventHandler(this.buttonPreviewAbort_Click);
			// 
			// checkBoxMigrateWlan
			// 
			resources.ApplyResources(this.checkBoxMigrateWlan, "checkBoxMigrateWlan");
			this.checkBoxMigrateWlan.ForeColor = System.Drawing.Color.Transparent;
			this.checkBoxMigrateWlan.Name = "checkBoxMigrateWlan";
			this.helpProvider1.SetShowHelp(this.checkBoxMigrateWlan, ((bool)(resources.GetObject("checkBoxMigrateWlan.ShowHelp"))));
			this.toolTip1.SetToolTip(this.checkBoxMigrateWlan, resources.GetString("checkBoxMigrateWlan.ToolTip"));
			this.checkBoxMigrateWlan.UseVisualStyleBackColor = true;
			this.checkBoxMigrateWlan.CheckedChanged += new System.EventHandler(this.checkBoxMigrateWlan_CheckedChanged);
			// 
			// labelBulkServerMode
			// 
			resources.ApplyResources(this.labelBulkServerMode, "labelBulkServerMode");
			this.labelBulkServerMode.Name = "labelBulkServerMode";
			this.helpProvider1.SetShowHelp(this.labelBulkServerMode, ((bool)(resources.GetObject("labelBulkServerMode.ShowHelp"))));
			this.toolTip1.SetToolTip(this.labelBulkServerMode, resources.GetString("labelBulkServerMode.ToolTip"));
			// 
			// textBoxPreSkipped
			// 
			resources.ApplyResources(this.textBoxPreSkipped, "textBoxPreSkipped");
			this.textBoxPreSkipped.Name = "textBoxPreSkipped";
			this.textBoxPreSkipped.ReadOnly = true;
			this.helpProvider1.SetShowHelp(this.textBoxPreSkipped, ((bool)(resources.GetObject("textBoxPreSkipped.ShowHelp"))));
			// 
			// labelPreviewSkipped
			// 
			resources.ApplyResources(this.labelPreviewSkipped, "labelPreviewSkipped");
			this.labelPreviewSkipped.Name = "labelPreviewSkipped";
			this.helpProvider1.SetShowHelp(this.labelPreviewSkipped, ((bool)(resources.GetObject("labelPreviewSkipped.ShowHelp"))));
			// 
			// checkBoxMigrateMvs
			// 
			resources.ApplyResources(this.checkBoxMigrateMvs, "checkBoxMigrateMvs");
			this.checkBoxMigrateMvs.ForeColor = System.Drawing.Color.Transparent;
			this.checkBoxMigrateMvs.Name = "checkBoxMigrateMvs";
			this.helpProvider1.SetShowHelp(this.checkBoxMigrateMvs, ((bool)(resources.GetObject("checkBoxMigrateMvs.ShowHelp"))));
			this.toolTip1.SetToolTip(this.checkBoxMigrateMvs, resources.GetString("checkBoxMigrateMvs.ToolTip"));
			this.checkBoxMigrateMvs.UseVisualStyleBackColor = true;
			this.checkBoxMigrateMvs.CheckedChanged += new System.EventHandler(this.checkBoxMigrateMvs_CheckedChanged);
			// 
			// labelMigrateMvs
			// 
			resources.ApplyResources(this.labelMigrateMvs, "labelMigrateMvs");
			this.labelMigrateMvs.Name = "labelMigrateMvs";
			this.helpProvider1.SetShowHelp(this.labelMigrateMvs, ((bool)(resources.GetObject("labelMigrateMvs.ShowHelp"))));
			this.toolTip1.SetToolTip(this.labelMigrateMvs, resources.GetString("labelMigrateMvs.ToolTip"));
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.groupBoxStep2);
			this.tabPage1.Controls.Add(this.groupBoxStep3);
			this.tabPage1.Controls.Add(this.groupBoxStep1);
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// groupBoxStep3
			// 
			this.groupBoxStep3.BackColor = System.Drawing.Color.Transparent;
			this.groupBoxStep3.Controls.Add(this.groupBox7);
			this.groupBoxStep3.Controls.Add(this.groupBox5);
			resources.ApplyResources(this.groupBoxStep3, "groupBoxStep3");
			this.groupBoxStep3.Name = "groupBoxStep3";
			this.groupBoxStep3.TabStop = false;
			// 
			// groupBox7
			// 
			this.groupBox7.BackColor = System.Drawing.Color.Transparent;
			this.groupBox7.Controls.Add(this.labelBulkServerMode);
			this.groupBox7.Controls.Add(this.checkBoxBulkServerMode);
			this.groupBox7.Controls.Add(this.labelMigrateWlan);
			this.groupBox7.Controls.Add(this.labelTriggerSlowSync);
			this.groupBox7.Controls.Add(this.checkBoxMigrateWlan);
			this.groupBox7.Controls.Add(this.labelSoftwareConfig);
			this.groupBox7.Controls.Add(this.labelITPolicy);
			this.groupBox7.Controls.Add(this.labelDefaultDestGroup);
			this.groupBox7.Controls.Add(this.checkBoxTriggerSlowSync);
			this.groupBox7.Controls.Add(this.labelDefaultDestServer);
			this.groupBox7.Controls.Add(this.label18);
			this.groupBox7.Controls.Add(this.label19);
			this.groupBox7.Controls.Add(this.label20);
			this.groupBox7.Controls.Add(this.label21);
			this.groupBox7.Controls.Add(this.labelMigrateMvs);
			this.groupBox7.Controls.Add(this.checkBoxMigrateMvs);
			this.groupBox7.Controls.Add(this.labelTurboMode);
			this.groupBox7.Controls.Add(this.checkBoxTurboMode);
			resources.ApplyResources(this.groupBox7, "groupBox7");
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.TabStop = false;
			this.toolTip1.SetToolTip(this.groupBox7, resources.GetString("groupBox7.ToolTip"));
			// 
			// labelMigrateWlan
			// 
			resources.ApplyResources(this.labelMigrateWlan, "labelMigrateWlan");
			this.labelMigrateWlan.BackColor = System.Drawing.Color.Transparent;
			this.labelMigrateWlan.Name = "labelMigrateWlan";
			this.toolTip1.SetToolTip(this.labelMigrateWlan, resources.GetString("labelMigrateWlan.ToolTip"));
			// 
			// labelTriggerSlowSync
			// 
			resources.ApplyResources(this.labelTriggerSlowSync, "labelTriggerSlowSync");
			this.labelTriggerSlowSync.Name = "labelTriggerSlowSync";
			this.toolTip1.SetToolTip(this.labelTriggerSlowSync, resources.GetString("labelTriggerSlowSync.ToolTip"));
			// 
			// labelDefaultDestGroup
			// 
			resources.ApplyResources(this.labelDefaultDestGroup, "labelDefaultDestGroup");
			this.labelDefaultDestGroup.Name = "labelDefaultDestGroup";
			// 
			// label18
			// 
			resources.ApplyResources(this.label18, "label18");
			this.label18.Name = "label18";
			// 
			// label19
			// 
			resources.ApplyResources(this.label19, "label19");
			this.label19.Name = "label19";
			// 
			// label20
			// 
			resources.ApplyResources(this.label20, "label20");
			this.label20.Name = "label20";
			// 
			// label21
			// 
			resources.ApplyResources(this.label21, "label21");
			this.label21.Name = "label21";
			// 
			// labelTurboMode
			// 
			resources.ApplyResources(this.labelTurboMode, "labelTurboMode");
			this.labelTurboMode.Name = "labelTurboMode";
			this.toolTip1.SetToolTip(this.labelTurboMode, resources.GetString("labelTurboMode.ToolTip"));
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.labelMaxMoves);
			this.groupBox5.Controls.Add(this.label34);
			this.groupBox5.Controls.Add(this.buttonManifestDetail);
			this.groupBox5.Controls.Add(this.labelMostUsers);
			this.groupBox5.Controls.Add(this.label32);
			this.groupBox5.Controls.Add(this.labelTotSvrCount);
			this.groupBox5.Controls.Add(this.label30);
			this.groupBox5.Controls.Add(this.labelTotUserCount);
			this.groupBox5.Controls.Add(this.label2);
			resources.ApplyResources(this.groupBox5, "groupBox5");
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.TabStop = false;
			// 
			// buttonManifestDetail
			// 
			resources.ApplyResources(this.buttonManifestDetail, "buttonManifestDetail");
			this.buttonManifestDetail.Name = "buttonManifestDetail";
			this.toolTip1.SetToolTip(this.buttonManifestDetail, resources.GetString("buttonManifestDetail.ToolTip"));
			this.buttonManifestDetail.UseVisualStyleBackColor = true;
			this.buttonManifestDetail.Click += new System.EventHandler(this.buttonManifestDetails_Click);
			// 
			// groupBoxStep1
			// 
			this.groupBoxStep1.Controls.Add(this.buttonFileNew);
			this.groupBoxStep1.Controls.Add(this.textBoxManifestFilePath);
			this.groupBoxStep1.Controls.Add(this.label1);
			this.groupBoxStep1.Controls.Add(this.buttonFileBrowse);
			resources.ApplyResources(this.groupBoxStep1, "groupBoxStep1");
			this.groupBoxStep1.Name = "groupBoxStep1";
			this.groupBoxStep1.TabStop = false;
			// 
			// buttonFileNew
			// 
			resources.ApplyResources(this.buttonFileNew, "buttonFileNew");
			this.buttonFileNew.Name = "buttonFileNew";
			this.toolTip1.SetToolTip(this.buttonFileNew, resources.GetString("buttonFileNew.ToolTip"));
			this.buttonFileNew.UseVisualStyleBackColor = true;
			this.buttonFileNew.Click += new System.EventHandler(this.buttonFileNew_Click);
			// 
			// textBoxManifestFilePath
			// 
			resources.ApplyResources(this.textBoxManifestFilePath, "textBoxManifestFilePath");
			this.textBoxManifestFilePath.Name = "textBoxManifestFilePath";
			this.textBoxManifestFilePath.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// buttonFileBrowse
			// 
			resources.ApplyResources(this.buttonFileBrowse, "buttonFileBrowse");
			this.buttonFileBrowse.Name = "buttonFileBrowse";
			this.toolTip1.SetToolTip(this.buttonFileBrowse, resources.GetString("buttonFileBrowse.ToolTip"));
			this.buttonFileBrowse.UseVisualStyleBackColor = true;
			this.buttonFileBrowse.Click += new System.EventHandler(this.buttonFileBrowse_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.dataGridViewReport);
			resources.ApplyResources(this.tabPage2, "tabPage2");
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// dataGridViewReport
			// 
			this.dataGridViewReport.AllowUserToAddRows = false;
			this.dataGridViewReport.AllowUserToDeleteRows = false;
			this.dataGridViewReport.AllowUserToOrderColumns = true;
			resources.ApplyResources(this.dataGridViewReport, "dataGridViewReport");
			this.dataGridViewReport.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SunkenVertical;
			this.dataGridViewReport.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewReport.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.dataGridViewReport.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewReport.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Email,
            this.DisplayName,
            this.Status,
            this.Complete,
            this.Details});
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.InactiveBorder;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewReport.DefaultCellStyle = dataGridViewCellStyle2;
			this.dataGridViewReport.Name = "dataGridViewReport";
			this.dataGridViewReport.ReadOnly = true;
			this.dataGridViewReport.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewReport.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.dataGridViewReport.RowHeadersVisible = false;
			this.dataGridViewReport.RowTemplate.ReadOnly = true;
			this.dataGridViewReport.ShowEditingIcon = false;
			this.dataGridViewReport.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridViewReport_CellFormatting);
			// 
			// Email
			// 
			this.Email.DataPropertyName = "Email";
			resources.ApplyResources(this.Email, "Email");
			this.Email.Name = "Email";
			this.Email.ReadOnly = true;
			// 
			// DisplayName
			// 
			this.DisplayName.DataPropertyName = "DisplayName";
			resources.ApplyResources(this.DisplayName, "DisplayName");
			this.DisplayName.Name = "DisplayName";
			this.DisplayName.ReadOnly = true;
			// 
			// Status
			// 
			this.Status.DataPropertyName = "Status";
			resources.ApplyResources(this.Status, "Status");
			this.Status.Name = "Status";
			this.Status.ReadOnly = true;
			// 
			// Complete
			// 
			this.Complete.DataPropertyName = "Complete";
			resources.ApplyResources(this.Complete, "Complete");
			this.Complete.Name = "Complete";
			this.Complete.ReadOnly = true;
			// 
			// Details
			// 
			this.Details.DataPropertyName = "Desc";
			resources.ApplyResources(this.Details, "Details");
			this.Details.Name = "Details";
			this.Details.ReadOnly = true;
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.textBoxConsole);
			resources.ApplyResources(this.tabPage3, "tabPage3");
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// textBoxConsole
			// 
			this.textBoxConsole.BackColor = System.Drawing.SystemColors.WindowFrame;
			this.textBoxConsole.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			resources.ApplyResources(this.textBoxConsole, "textBoxConsole");
			this.textBoxConsole.Name = "textBoxConsole";
			this.textBoxConsole.ReadOnly = true;
			this.textBoxConsole.TextChanged += new System.EventHandler(this.textBoxConsole_TextChanged);
			// 
			// groupBoxStep4
			// 
			resources.ApplyResources(this.groupBoxStep4, "groupBoxStep4");
			this.groupBoxStep4.Controls.Add(this.labelPreviewSkipped);
			this.groupBoxStep4.Controls.Add(this.textBoxPreSkipped);
			this.groupBoxStep4.Controls.Add(this.buttonPreviewAbort);
			this.groupBoxStep4.Controls.Add(this.pictureBoxPreCompleted);
			this.groupBoxStep4.Controls.Add(this.textBoxPreWarnings);
			this.groupBoxStep4.Controls.Add(this.labelPreviewWarnings);
			this.groupBoxStep4.Controls.Add(this.textBoxPreElapsed);
			this.groupBoxStep4.Controls.Add(this.labelPreviewElapsedTime);
			this.groupBoxStep4.Controls.Add(this.label3);
			this.groupBoxStep4.Controls.Add(this.textBoxPreInvalid);
			this.groupBoxStep4.Controls.Add(this.buttonPreview);
			this.groupBoxStep4.Controls.Add(this.labelPreviewInvalid);
			this.groupBoxStep4.Controls.Add(this.textBoxPreValid);
			this.groupBoxStep4.Controls.Add(this.labelPreviewValid);
			this.groupBoxStep4.Controls.Add(this.textBoxPreProcessed);
			this.groupBoxStep4.Controls.Add(this.labelPreviewProcessed);
			this.groupBoxStep4.Name = "groupBoxStep4";
			this.groupBoxStep4.TabStop = false;
			// 
			// pictureBoxPreCompleted
			// 
			this.pictureBoxPreCompleted.Image = global::Torrora.Enterprise.Brk.EnterpriseTransporterGUI.Properties.Resources.Green_CheckMark;
			resources.ApplyResources(this.pictureBoxPreCompleted, "pictureBoxPreCompleted");
			this.pictureBoxPreCompleted.Name = "pictureBoxPreCompleted";
			this.pictureBoxPreCompleted.TabStop = false;
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// timerMain
			// 
			this.timerMain.Enabled = true;
			this.timerMain.Interval = 1000;
			this.timerMain.Tick += new System.EventHandler(this.timerMain_Tick);
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 10000;
			this.toolTip1.InitialDelay = 1000;
			this.toolTip1.IsBalloon = true;
			this.toolTip1.ReshowDelay = 500;
			// 
			// menuStrip1
			// 
			this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.editToolStripMenuItem,
            this.configToolStripMenuItem,
            this.mnuHelp});
			resources.ApplyResources(this.menuStrip1, "menuStrip1");
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			// 
			// mnuFile
			// 
			this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFileExit,
            this.applicationDataToolStripMenuItem});
			this.mnuFile.Name = "mnuFile";
			resources.ApplyResources(this.mnuFile, "mnuFile");
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.Name = "mnuFileExit";
			resources.ApplyResources(this.mnuFileExit, "mnuFileExit");
			this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
			// 
			// applicationDataToolStripMenuItem
			// 
			this.applicationDataToolStripMenuItem.Name = "applicationDataToolStripMenuItem";
			resources.ApplyResources(this.applicationDataToolStripMenuItem, "applicationDataToolStripMenuItem");
			this.applicationDataToolStripMenuItem.Click += new System.EventHandler(this.applicationDataToolStripMenuItem_Click);
			// 
			// editToolStripMenuItem
			// 
			this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyConsoleToClipboardToolStripMenuItem});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
			// 
			// copyConsoleToClipboardToolStripMenuItem
			// 
			this.copyConsoleToClipboardToolStripMenuItem.Name = "copyConsoleToClipboardToolStripMenuItem";
			resources.ApplyResources(this.copyConsoleToClipboardToolStripMenuItem, "copyConsoleToClipboardToolStripMenuItem");
			this.copyConsoleToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyConsoleToClipboardToolStripMenuItem_Click);
			// 
			// configToolStripMenuItem
			// 
			this.configToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.blackBerryAdministationServiceToolStripMenuItem,
            this.lotusNotesToolStripMenuItem,
            this.emailConfigurationToolStripMenuItem});
			this.configToolStripMenuItem.Name = "configToolStripMenuItem";
			resources.ApplyResources(this.configToolStripMenuItem, "configToolStripMenuItem");
			// 
			// blackBerryAdministationServiceToolStripMenuItem
			// 
			resources.ApplyResources(this.blackBerryAdministationServiceToolStripMenuItem, "blackBerryAdministationServiceToolStripMenuItem");
			this.blackBerryAdministationServiceToolStripMenuItem.Name = "blackBerryAdministationServiceToolStripMenuItem";
			this.blackBerryAdministationServiceToolStripMenuItem.Click += new System.EventHandler(this.blackBerryAdministationServiceToolStripMenuItem_Click);
			// 
			// lotusNotesToolStripMenuItem
			// 
			resources.ApplyResources(this.lotusNotesToolStripMenuItem, "lotusNotesToolStripMenuItem");
			this.lotusNotesToolStripMenuItem.Name = "lotusNotesToolStripMenuItem";
			this.lotusNotesToolStripMenuItem.Click += new System.EventHandler(this.lotusNotesToolStripMenuItem_Click);
			// 
			// emailConfigurationToolStripMenuItem
			// 
			this.emailConfigurationToolStripMenuItem.Name = "emailConfigurationToolStripMenuItem";
			resources.ApplyResources(this.emailConfigurationToolStripMenuItem, "emailConfigurationToolStripMenuItem");
			this.emailConfigurationToolStripMenuItem.Click += new System.EventHandler(this.emailConfigurationToolStripMenuItem_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.BackColor = System.Drawing.SystemColors.Control;
			this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHelpTopics,
            this.viewLogToolStripMenuItem,
            this.mnuHelpAbout});
			this.mnuHelp.Name = "mnuHelp";
			resources.ApplyResources(this.mnuHelp, "mnuHelp");
			// 
			// mnuHelpTopics
			// 
			resources.ApplyResources(this.mnuHelpTopics, "mnuHelpTopics");
			this.mnuHelpTopics.Name = "mnuHelpTopics";
			this.mnuHelpTopics.Click += new System.EventHandler(this.mnuHelpTopics_Click);
			// 
			// viewLogToolStripMenuItem
			// 
			this.viewLogToolStripMenuItem.Name = "viewLogToolStripMenuItem";
			resources.ApplyResources(this.viewLogToolStripMenuItem, "viewLogToolStripMenuItem");
			this.viewLogToolStripMenuItem.Click += new System.EventHandler(this.viewLogToolStripMenuItem_Click);
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Name = "mnuHelpAbout";
			resources.ApplyResources(this.mnuHelpAbout, "mnuHelpAbout");
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			// 
			// FormMainDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.groupBoxStep4);
			this.Controls.Add(this.groupBoxStep5);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.Name = "FormMainDialog";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.FormMainDialog_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMainDialog_Closing);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.groupBoxStep5.ResumeLayout(false);
			this.groupBoxStep5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxMigCompleted)).EndInit();
			this.groupBoxStep2.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.groupBoxStep3.ResumeLayout(false);
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBoxStep1.ResumeLayout(false);
			this.groupBoxStep1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewReport)).EndInit();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.groupBoxStep4.ResumeLayout(false);
			this.groupBoxStep4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreCompleted)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.GroupBox groupBoxStep3;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Button buttonManifestDetail;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button buttonConfigDest;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBoxStep1;
        private System.Windows.Forms.Button buttonFileNew;
        private System.Windows.Forms.TextBox textBoxManifestFilePath;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonFileBrowse;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private ConsoleRedirect consoleRedirect;
        private System.Windows.Forms.Label labelSrcDbSchema;
        private System.Windows.Forms.Label labelSrcSqlServer;
        private System.Windows.Forms.Label labelDestDbSchema;
        private System.Windows.Forms.Label labelDestSqlServer;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox textBoxConsole;
        private System.Windows.Forms.GroupBox groupBoxStep5;
        private System.Windows.Forms.CheckBox checkBoxTurboMode;
        private System.Windows.Forms.Label labelMigrationActive;
        private System.Windows.Forms.TextBox textBoxMigMovedMaybe;
        private System.Windows.Forms.Label labelMigrationElapsedTime;
        private System.Windows.Forms.TextBox textBoxMigElapsed;
        private System.Windows.Forms.TextBox textBoxMigWarnings;
        private System.Windows.Forms.Label labelMigrationWarnings;
        private System.Windows.Forms.Button buttonMigrateAbort;
        private System.Windows.Forms.Label labelMigrationMoved;
        private System.Windows.Forms.Label labelMigrationProcessed;
        private System.Windows.Forms.TextBox textBoxMigFailed;
        private System.Windows.Forms.Label labelMigrationFailed;
        private System.Windows.Forms.TextBox textBoxMigMoved;
        private System.Windows.Forms.TextBox textBoxMigProcessed;
        private System.Windows.Forms.CheckBox checkBoxIgnoreWarnings;
        private System.Windows.Forms.Button buttonMigrate;
        private System.Windows.Forms.GroupBox groupBox7;
        private ManifestModel manifestModel;
        private TransporterModel transporterModel;
        private DatabaseModel databaseModel;
        private UmtController controller;
        bool controllerInitialized;
        private PropertiesModel propertiesModel;
        private IAsyncResult propertiesResult;
        private IAsyncResult manifestResult;
        private IAsyncResult transporterResult;
        private IAsyncResult databaseResult;
        private string[] arguments;
        private System.Diagnostics.Stopwatch stopWatch;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label labelMaxMoves;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label labelMostUsers;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label labelTotSvrCount;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label labelTotUserCount;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxBulkServerMode;
        private System.Windows.Forms.GroupBox groupBoxStep2;
        private System.Windows.Forms.GroupBox groupBoxStep4;
        private System.Windows.Forms.TextBox textBoxPreInvalid;
        private System.Windows.Forms.Button buttonPreview;
        private System.Windows.Forms.Label labelPreviewInvalid;
        private System.Windows.Forms.TextBox textBoxPreValid;
        private System.Windows.Forms.Label labelPreviewValid;
        private System.Windows.Forms.TextBox textBoxPreProcessed;
        private System.Windows.Forms.Label labelPreviewProcessed;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.CheckBox checkBoxTriggerSlowSync;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;

        private string srcConnCache;
        private string destConnCache;
        private int screenWidth;
        private int screenHeight;
        bool step3;
        private System.Windows.Forms.Label labelDefaultDestServer;
        private System.Windows.Forms.Label labelDefaultDestGroup;
        private System.Windows.Forms.Button buttonConfigSrc;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelMigrationCompleted;
        private System.Windows.Forms.Label labelSoftwareConfig;
        private System.Windows.Forms.Label labelITPolicy;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label labelSrcDbLabel;
        private System.Windows.Forms.Label labelDestDbLabel;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Timer timerMain;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelPreviewElapsedTime;
        private System.Windows.Forms.TextBox textBoxPreElapsed;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TextBox textBoxPreWarnings;
        private System.Windows.Forms.Label labelPreviewWarnings;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuFile;
        private System.Windows.Forms.ToolStripMenuItem mnuHelp;
        private System.Windows.Forms.ToolStripMenuItem mnuFileExit;
        private System.Windows.Forms.ToolStripMenuItem mnuHelpTopics;
        private System.Windows.Forms.ToolStripMenuItem mnuHelpAbout;
        private System.Windows.Forms.PictureBox pictureBoxPreCompleted;
        public System.Windows.Forms.DataGridView dataGridViewReport;
        private System.Windows.Forms.PictureBox pictureBoxMigCompleted;
        private System.Windows.Forms.ToolStripMenuItem configToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem blackBerryAdministationServiceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lotusNotesToolStripMenuItem;
        private System.Windows.Forms.Button buttonPreviewAbort;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyConsoleToClipboardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem applicationDataToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn Email;
        private System.Windows.Forms.DataGridViewTextBoxColumn DisplayName;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewImageColumn Complete;
        private System.Windows.Forms.DataGridViewTextBoxColumn Details;
        private System.Windows.Forms.CheckBox checkBoxMigrateWlan;
        private System.Windows.Forms.Label labelTriggerSlowSync;
        private System.Windows.Forms.Label labelTurboMode;
        private System.Windows.Forms.Label labelMigrateWlan;
        private System.Windows.Forms.Label labelBulkServerMode;
        private System.Windows.Forms.ToolStripMenuItem emailConfigurationToolStripMenuItem;
        private System.Windows.Forms.TextBox textBoxMigSkipped;
        private System.Windows.Forms.TextBox textBoxPreSkipped;
        private System.Windows.Forms.Label labelMigrationSkipped;
        private System.Windows.Forms.Label labelPreviewSkipped;
        private System.Windows.Forms.ToolStripMenuItem viewLogToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkBoxMigrateMvs;
        private System.Windows.Forms.Label labelMigrateMvs;
    }
}
