/*
 * A fixed dialog that shows a caller's message in a label above a read-only, scrollable text box,
 * which shows the details' lines without wrapping. OK closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Shows an error message with the details of the exception behind it.
    /// </summary>
    public class ExceptionMessageBox : Form
    {
        private IContainer components;
        private Label labelMessage;
        private TextBox textBoxDetails;
        private Button buttonOK;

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
            this.labelMessage = new Label();
            this.textBoxDetails = new TextBox();
            this.buttonOK = new Button();
            this.SuspendLayout();
            //
            // labelMessage
            //
            this.labelMessage.Location = new Point(12, 9);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new Size(460, 36);
            this.labelMessage.TabIndex = 0;
            //
            // textBoxDetails
            //
            this.textBoxDetails.Location = new Point(12, 48);
            this.textBoxDetails.Multiline = true;
            this.textBoxDetails.Name = "textBoxDetails";
            this.textBoxDetails.ReadOnly = true;
            this.textBoxDetails.ScrollBars = ScrollBars.Both;
            this.textBoxDetails.Size = new Size(460, 200);
            this.textBoxDetails.TabIndex = 1;
            this.textBoxDetails.WordWrap = false;
            //
            // buttonOK
            //
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(397, 256);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            //
            // ExceptionMessageBox
            //
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(484, 288);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.textBoxDetails);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExceptionMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "BlackBerry Enterprise Transporter";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ExceptionMessageBox(string message, string details)
        {
            // The controls exist only after InitializeComponent, so it must run before the two
            // texts are set.
            InitializeComponent();
            this.labelMessage.Text = message;
            this.textBoxDetails.Text = details;
        }
    }
}
