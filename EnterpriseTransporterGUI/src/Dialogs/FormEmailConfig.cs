/*
 * Dialog that edits the notice e-mail settings kept in PropertiesModel. The constructor builds one
 * labelled text box per key and fills each box from PropertiesModel.Instance. The OK handler
 * writes the check box and every box back to both the configuration file and the running instance.
 * The arrays keys, captions and textBoxes are parallel, so index i names the same setting in all
 * three.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Edits the settings of the notification e-mail sent to each migrated user.
    /// </summary>
    public class FormEmailConfig : Form
    {
        // The settings, in the order of the text boxes, with their labels
        private static readonly string[] keys = { "smtpServer", "smtpPort", "smtpAuthUser", "smtpAuthPassword", "noticeSmtpFrom", "noticeSmtpReplyTo", "noticeSmtpSubject", "noticeSmtpBody" };
        /// <summary>
        /// Must keep the same length and order as keys, because InitializeComponent reads both
        /// arrays with the same index.
        /// </summary>
        private static readonly string[] captions = { "SMTP server:", "SMTP port:", "User name:", "Password:", "From:", "Reply to:", "Subject:", "Body:" };

        private IContainer components;
        private CheckBox checkBoxEnabled;
        private TextBox[] textBoxes;
        private Button buttonOK;
        private Button buttonCancel;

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
            this.checkBoxEnabled = new CheckBox();
            this.textBoxes = new TextBox[keys.Length];
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            //
            // checkBoxEnabled
            //
            this.checkBoxEnabled.AutoSize = true;
            this.checkBoxEnabled.Location = new Point(12, 12);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new Size(240, 17);
            this.checkBoxEnabled.TabIndex = 0;
            this.checkBoxEnabled.Text = "Send a notification e-mail to each migrated user";
            this.checkBoxEnabled.UseVisualStyleBackColor = true;
            this.Controls.Add(this.checkBoxEnabled);
            //
            // labels and text boxes
            //
            int top = 40;
            for (int i = 0; i < keys.Length; i++)
            {
                Label label = new Label();
                label.AutoSize = true;
                label.Location = new Point(12, top + 3);
                label.Name = "label" + keys[i];
                label.Text = captions[i];
                this.Controls.Add(label);

                TextBox textBox = new TextBox();
                textBox.Location = new Point(100, top);
                textBox.Name = "textBox" + keys[i];
                textBox.Size = new Size(330, 20);
                textBox.TabIndex = i + 1;
                if (keys[i] == "smtpAuthPassword")
                {
                    textBox.PasswordChar = '*';
                }
                if (keys[i] == "noticeSmtpBody")
                {
                    textBox.Multiline = true;
                    textBox.AcceptsReturn = true;
                    textBox.ScrollBars = ScrollBars.Vertical;
                    textBox.Size = new Size(330, 100);
                }
                this.textBoxes[i] = textBox;
                this.Controls.Add(textBox);
                top += 26;
            }
            //
            // buttonOK
            //
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(274, top + 80);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = keys.Length + 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(355, top + 80);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = keys.Length + 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // FormEmailConfig
            //
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(442, top + 112);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEmailConfig";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Email Configuration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FormEmailConfig()
        {
            InitializeComponent();
            // Only the exact string "true" checks the box; a missing value (null) or any other
            // text leaves it unchecked.
            this.checkBoxEnabled.Checked = PropertiesModel.Instance["noticeEmailEnabled"] == "true";
            for (int i = 0; i < keys.Length; i++)
            {
                // A key with no value shows as an empty box, and pressing OK then stores it as an
                // empty string.
                this.textBoxes[i].Text = PropertiesModel.Instance[keys[i]] ?? string.Empty;
            }
        }

        /// <summary>
        /// Keeps the settings in the configuration file and for this run
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            string enabled = this.checkBoxEnabled.Checked ? "true" : "false";
            // UpdateAppSetting persists the value for later runs, and Set makes the same value
            // visible to this run; dropping either leaves the two out of step.
            PropertiesModel.UpdateAppSetting("noticeEmailEnabled", enabled);
            PropertiesModel.Instance.Set("noticeEmailEnabled", enabled);
            for (int i = 0; i < keys.Length; i++)
            {
                PropertiesModel.UpdateAppSetting(keys[i], this.textBoxes[i].Text);
                PropertiesModel.Instance.Set(keys[i], this.textBoxes[i].Text);
            }
            this.Close();
        }
    }
}
