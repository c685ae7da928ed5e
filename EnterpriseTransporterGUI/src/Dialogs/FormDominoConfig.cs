/*
 * Collects the password, and optionally an ID file path, that the session needs, and stores them
 * in PropertiesModel. The ID field starts from the saved dominoId value, and OK stays disabled
 * until a password is typed. On OK the values are saved, UmtController.CheckForNotes runs, and the
 * form closes with DialogResult.OK even if the check fails.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Asks for the Lotus Notes password, and optionally another ID file, for the Notes session.
    /// </summary>
    public class FormDominoConfig : Form
    {
        private IContainer components;
        private GroupBox groupBox1;
        private Label labelPrompt;
        private Label label1;
        private TextBox textBoxPassword;
        private Label label2;
        private TextBox textBoxIdFile;
        private Button buttonBrowse;
        private Button buttonOK;
        private Button buttonCancel;
        private OpenFileDialog openFileDialog1;
        /// <summary>
        /// Read only in the constructor, where it puts the extra explanation in front of the
        /// prompt.
        /// </summary>
        private bool secondAttempt;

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
            this.groupBox1 = new GroupBox();
            this.labelPrompt = new Label();
            this.label1 = new Label();
            this.textBoxPassword = new TextBox();
            this.label2 = new Label();
            this.textBoxIdFile = new TextBox();
            this.buttonBrowse = new Button();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // labelPrompt
            //
            this.labelPrompt.Location = new Point(7, 18);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new Size(360, 42);
            this.labelPrompt.TabIndex = 0;
            this.labelPrompt.Text = "Enter the password of the Notes ID used to validate and replicate the BlackBerry state databases.";
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(7, 69);
            this.label1.Name = "label1";
            this.label1.Size = new Size(56, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Password:";
            //
            // textBoxPassword
            //
            this.textBoxPassword.Location = new Point(79, 66);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new Size(215, 20);
            this.textBoxPassword.TabIndex = 2;
            this.textBoxPassword.TextChanged += new EventHandler(this.textBoxPassword_TextChanged);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(7, 95);
            this.label2.Name = "label2";
            this.label2.Size = new Size(46, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "ID file:";
            //
            // textBoxIdFile
            //
            this.textBoxIdFile.Location = new Point(79, 92);
            this.textBoxIdFile.Name = "textBoxIdFile";
            this.textBoxIdFile.Size = new Size(215, 20);
            this.textBoxIdFile.TabIndex = 4;
            //
            // buttonBrowse
            //
            this.buttonBrowse.Location = new Point(300, 90);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new Size(67, 23);
            this.buttonBrowse.TabIndex = 5;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.labelPrompt);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.textBoxPassword);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.textBoxIdFile);
            this.groupBox1.Controls.Add(this.buttonBrowse);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(375, 124);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Lotus Notes";
            //
            // buttonOK
            //
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new Point(231, 142);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(312, 142);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // openFileDialog1
            //
            this.openFileDialog1.Filter = "Notes ID file (*.id)|*.id|All files (*.*)|*.*";
            this.openFileDialog1.Title = "Select Notes ID File...";
            //
            // FormDominoConfig
            //
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(399, 174);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDominoConfig";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Lotus Notes Configuration";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <param name="secondAttempt">true when asked again because Preview needs the password</param>
        public FormDominoConfig(bool secondAttempt)
        {
            this.secondAttempt = secondAttempt;
            InitializeComponent();
            if (secondAttempt)
            {
                this.labelPrompt.Text = "The users on Lotus Domino cannot be validated without the Notes password. " + this.labelPrompt.Text;
            }
            // Prefills the field with the saved ID path; without one, the field stays empty.
            if (PropertiesModel.Instance.Contains("dominoId"))
            {
                this.textBoxIdFile.Text = PropertiesModel.Instance["dominoId"];
            }
        }

        private void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            // OK starts disabled in the designer and then follows the password length, so an empty
            // password cannot be confirmed with OK.
            this.buttonOK.Enabled = this.textBoxPassword.Text.Length > 0;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxIdFile.Text = this.openFileDialog1.FileName;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            PropertiesModel.Instance.Set("dominoPassword", this.textBoxPassword.Text);
            // A blank ID path removes the saved dominoId rather than storing an empty string.
            if (this.textBoxIdFile.Text.Trim().Length > 0)
            {
                PropertiesModel.Instance.Set("dominoId", this.textBoxIdFile.Text.Trim());
            }
            else
            {
                PropertiesModel.Instance.Remove("dominoId");
            }

            // The check runs after the values are saved and only warns; the button's DialogResult
            // of OK still stands when the form closes.
            if (!UmtController.CheckForNotes())
            {
                MessageBox.Show(this, "The Lotus Notes client was not found on this computer.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            this.Close();
        }
    }
}
