/*
 * Modal dialog that shows a help address in a read-only box and, on request, hands it to the shell
 * so a browser opens it. If the shell cannot start a handler, the failure is logged and the user
 * is told to open the address by hand.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Shows the address of a help page and opens it in the system's web browser.
    /// </summary>
    public class FormOnlineHelpView : Form
    {
        private IContainer components;
        private Label label1;
        private TextBox textBoxAddress;
        private Button buttonOpen;
        private Button buttonClose;
        private Uri helpUri;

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
            this.textBoxAddress = new TextBox();
            this.buttonOpen = new Button();
            this.buttonClose = new Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(160, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "The help for this page is found at:";
            //
            // textBoxAddress
            //
            this.textBoxAddress.Location = new Point(12, 32);
            this.textBoxAddress.Name = "textBoxAddress";
            this.textBoxAddress.ReadOnly = true;
            this.textBoxAddress.Size = new Size(440, 20);
            this.textBoxAddress.TabIndex = 1;
            //
            // buttonOpen
            //
            this.buttonOpen.Location = new Point(266, 62);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new Size(105, 23);
            this.buttonOpen.TabIndex = 2;
            this.buttonOpen.Text = "Open in Browser";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new EventHandler(this.buttonOpen_Click);
            //
            // buttonClose
            //
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(377, 62);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            //
            // FormOnlineHelpView
            //
            this.AcceptButton = this.buttonOpen;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(464, 96);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxAddress);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOnlineHelpView";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "BlackBerry Enterprise Transporter Help";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FormOnlineHelpView(Uri helpUri)
        {
            this.helpUri = helpUri;
            InitializeComponent();
            // helpUri must not be null, since ToString is called on it here.
            this.textBoxAddress.Text = helpUri.ToString();
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            try
            {
                // Starting a URL goes through the shell's handler for its scheme. Only
                // Win32Exception is caught, so any other failure propagates to the caller.
                Process.Start(helpUri.ToString());
            }
            catch (Win32Exception ex)
            {
                Log.Error("Unable to open help page {0}: {1}", helpUri, ex.Message);
                MessageBox.Show(this, "Unable to open a web browser. Please open " + helpUri + " by hand.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
