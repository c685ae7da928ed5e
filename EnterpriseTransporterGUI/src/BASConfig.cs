/*
 * A dialog that collects the credentials and login method for the BlackBerry Administration
 * Service and keeps them in the shared PropertiesModel under basusername, baspassword, basdomain
 * and basauthtype. On load it fills the login-method list based on the destination mail platform,
 * then restores any stored values. Those text and selection changes fire the handlers that enable
 * or disable the domain box and the OK button. OK writes the fields back and sets the dialog
 * result, and every close checks the stored username and password and can keep the dialog open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    public class BASConfig : Form
    {
        /// <summary>
        /// These strings are the items shown in the login-method list. They are also compared with
        /// the selected item to pick the stored auth type, so the display text and that mapping
        /// must change together.
        /// </summary>
        private const string activeDirectory = "Active Directory";
        private const string dominoMailbox = "Domino Mailbox";
        private const string groupWiseMailbox = "GroupWise Mailbox";
        private const string blackberryAdministrationService = "BlackBerry Administration Service";

        private IContainer components;
        private Button buttonCancel;
        private Button buttonOK;
        private GroupBox groupBox1;
        private TextBox basPasswordTextBox;
        private Label label2;
        private TextBox basUsernameTextBox;
        private Label label1;
        private TextBox basDomainTextBox;
        private Label label3;
        private Label label4;
        private ComboBox basAuthComboBox;
        /// <summary>
        /// Supplies DestMailPlatform, which decides whether a Domino or GroupWise mailbox option is
        /// offered and how a stored mailbox_auth value is restored.
        /// </summary>
        private DatabaseModel databaseModel;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BASConfig));
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.groupBox1 = new GroupBox();
            this.label4 = new Label();
            this.basAuthComboBox = new ComboBox();
            this.basDomainTextBox = new TextBox();
            this.label3 = new Label();
            this.basPasswordTextBox = new TextBox();
            this.label2 = new Label();
            this.basUsernameTextBox = new TextBox();
            this.label1 = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(312, 151);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            //
            // buttonOK
            //
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new Point(231, 151);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.basAuthComboBox);
            this.groupBox1.Controls.Add(this.basDomainTextBox);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.basPasswordTextBox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.basUsernameTextBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(375, 133);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "User Credentials";
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new Point(6, 101);
            this.label4.Name = "label4";
            this.label4.Size = new Size(67, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Log in using:";
            //
            // basAuthComboBox
            //
            this.basAuthComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.basAuthComboBox.FormattingEnabled = true;
            this.basAuthComboBox.Location = new Point(79, 98);
            this.basAuthComboBox.Name = "basAuthComboBox";
            this.basAuthComboBox.Size = new Size(215, 21);
            this.basAuthComboBox.TabIndex = 7;
            this.basAuthComboBox.SelectedIndexChanged += new EventHandler(this.basAuthComboBox_SelectedIndexChanged);
            //
            // basDomainTextBox
            //
            this.basDomainTextBox.Location = new Point(79, 71);
            this.basDomainTextBox.Name = "basDomainTextBox";
            this.basDomainTextBox.Size = new Size(215, 20);
            this.basDomainTextBox.TabIndex = 6;
            this.basDomainTextBox.TextChanged += new EventHandler(this.basDomainTextBox_TextChanged);
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new Point(7, 75);
            this.label3.Name = "label3";
            this.label3.Size = new Size(46, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Domain:";
            //
            // basPasswordTextBox
            //
            this.basPasswordTextBox.Location = new Point(79, 45);
            this.basPasswordTextBox.Name = "basPasswordTextBox";
            this.basPasswordTextBox.PasswordChar = '*';
            this.basPasswordTextBox.Size = new Size(215, 20);
            this.basPasswordTextBox.TabIndex = 4;
            this.basPasswordTextBox.TextChanged += new EventHandler(this.basPasswordTextBox_TextChanged);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(7, 49);
            this.label2.Name = "label2";
            this.label2.Size = new Size(56, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Password:";
            //
            // basUsernameTextBox
            //
            this.basUsernameTextBox.Location = new Point(79, 19);
            this.basUsernameTextBox.Name = "basUsernameTextBox";
            this.basUsernameTextBox.Size = new Size(215, 20);
            this.basUsernameTextBox.TabIndex = 1;
            this.basUsernameTextBox.TextChanged += new EventHandler(this.basUsernameTextBox_TextChanged);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(7, 22);
            this.label1.Name = "label1";
            this.label1.Size = new Size(58, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Username:";
            //
            // BASConfig
            //
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(399, 179);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BASConfig";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "BlackBerry Administration Service Configuration";
            this.Load += new EventHandler(this.BASConfig_Load);
            this.FormClosing += new FormClosingEventHandler(this.BASConfig_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The model is kept before the controls are built and is only read once the form loads.
        /// </summary>
        public BASConfig(DatabaseModel databaseModel)
        {
            this.databaseModel = databaseModel;
            InitializeComponent();
        }

        /// <summary>
        /// Maps the selected item to a stored auth type: Active Directory gives ad_auth, either
        /// mailbox entry gives mailbox_auth, and anything else gives bas_auth.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            PropertiesModel.Instance.Set("basusername", this.basUsernameTextBox.Text.Trim());
            PropertiesModel.Instance.Set("baspassword", this.basPasswordTextBox.Text.Trim());
            // When the domain box is empty no domain is written, so a basdomain value stored
            // earlier stays as it was.
            if (!string.IsNullOrEmpty(this.basDomainTextBox.Text))
            {
                PropertiesModel.Instance.Set("basdomain", this.basDomainTextBox.Text.Trim());
            }

            if (this.basAuthComboBox.SelectedItem.ToString() == BASConfig.activeDirectory)
            {
                PropertiesModel.Instance.Set("basauthtype", "ad_auth");
            }
            else if (this.basAuthComboBox.SelectedItem.ToString() == BASConfig.dominoMailbox ||
                     this.basAuthComboBox.SelectedItem.ToString() == BASConfig.groupWiseMailbox)
            {
                PropertiesModel.Instance.Set("basauthtype", "mailbox_auth");
            }
            else
            {
                PropertiesModel.Instance.Set("basauthtype", "bas_auth");
            }
            // Set once the credentials are kept: mono closes the dialog as soon as its result is set
            this.DialogResult = DialogResult.OK;
        }

        private void BASConfig_Load(object sender, EventArgs e)
        {
            // Active Directory is always added first, and the index-0 check in
            // basAuthComboBox_SelectedIndexChanged relies on this. At most one mailbox entry
            // follows, and the service entry comes last.
            this.basAuthComboBox.Items.Add(activeDirectory);
            if (this.databaseModel.DestMailPlatform == MailStoreType.Notes)
            {
                this.basAuthComboBox.Items.Add(dominoMailbox);
            }
            if (this.databaseModel.DestMailPlatform == MailStoreType.GroupWise)
            {
                this.basAuthComboBox.Items.Add(groupWiseMailbox);
            }
            this.basAuthComboBox.Items.Add(blackberryAdministrationService);

            // Setting these texts fires the TextChanged handlers, so the OK button state is worked
            // out again as each value is restored.
            if (PropertiesModel.Instance.Contains("basusername"))
            {
                this.basUsernameTextBox.Text = PropertiesModel.Instance["basusername"];
            }

            if (PropertiesModel.Instance.Contains("baspassword"))
            {
                this.basPasswordTextBox.Text = PropertiesModel.Instance["baspassword"];
            }

            if (PropertiesModel.Instance.Contains("basdomain"))
            {
                this.basDomainTextBox.Text = PropertiesModel.Instance["basdomain"];
            }

            if (PropertiesModel.Instance.Contains("basauthtype"))
            {
                // The comparison ignores case. mailbox_auth maps to the mailbox entry of the
                // current platform; for example, mailbox_auth with a platform that is neither
                // Notes nor GroupWise falls through to the service entry.
                if (PropertiesModel.Instance["basauthtype"].ToLower() == "ad_auth")
                {
                    this.basAuthComboBox.SelectedItem = activeDirectory;
                }
                else if (PropertiesModel.Instance["basauthtype"].ToLower() == "mailbox_auth" && this.databaseModel.DestMailPlatform == MailStoreType.Notes)
                {
                    this.basAuthComboBox.SelectedItem = dominoMailbox;
                }
                else if (PropertiesModel.Instance["basauthtype"].ToLower() == "mailbox_auth" && this.databaseModel.DestMailPlatform == MailStoreType.GroupWise)
                {
                    this.basAuthComboBox.SelectedItem = groupWiseMailbox;
                }
                else
                {
                    this.basAuthComboBox.SelectedItem = blackberryAdministrationService;
                }
            }
            else
            {
                // With no stored type the dialog defaults to Active Directory, which leaves the
                // domain box enabled.
                this.basAuthComboBox.SelectedItem = activeDirectory;
            }

            basUsernameTextBox.Focus();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void basPasswordTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckToEnableOKButton();
        }

        private void basUsernameTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckToEnableOKButton();
        }

        private void basDomainTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckToEnableOKButton();
        }

        /// <summary>
        /// OK is enabled only when username and password are non-blank after trimming, and the
        /// domain is either non-blank or disabled. For example, with user and password filled but a
        /// domain of only spaces, OK turns on only when a non-Active Directory method is selected.
        /// </summary>
        private void CheckToEnableOKButton()
        {
            if (!string.IsNullOrEmpty((this.basUsernameTextBox.Text.Trim())) &&
                !string.IsNullOrEmpty((this.basPasswordTextBox.Text.Trim()))
                && (!string.IsNullOrEmpty(this.basDomainTextBox.Text.Trim()) || !this.basDomainTextBox.Enabled))
            {
                this.buttonOK.Enabled = true;
            }
            else
            {
                this.buttonOK.Enabled = false;
            }
        }

        /// <summary>
        /// This runs on every close, including Cancel, OK and the title-bar button, and it checks
        /// the stored properties rather than the text boxes. Choosing Cancel in the warning keeps
        /// the dialog open; choosing OK logs a warning and lets it close.
        /// </summary>
        private void BASConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (string.IsNullOrEmpty(PropertiesModel.Instance["basusername"]) ||
                string.IsNullOrEmpty(PropertiesModel.Instance["baspassword"]))
            {
                DialogResult result = MessageBox.Show(this,
                    "Warning: BAS username and/or BAS password not provided!\nGroup, IT Policy, or Software Configuration assignments will be unavailable.\n\n" +
                    "Hit \"Cancel\" to re-enter credentials or \"OK\" to proceed with warnings",
                    "BlackBerry Administration Service Configuration", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                Log.Warning("BAS credentials prompt cancelled");
            }
        }

        private void basAuthComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is Active Directory, and the other methods take no domain, so the box is
            // disabled and cleared. Clearing fires TextChanged before the recheck below.
            if (this.basAuthComboBox.SelectedIndex != 0)
            {
                this.basDomainTextBox.Enabled = false;
                this.basDomainTextBox.Clear();
            }
            else
            {
                this.basDomainTextBox.Enabled = true;
            }
            this.CheckToEnableOKButton();
        }
    }
}
