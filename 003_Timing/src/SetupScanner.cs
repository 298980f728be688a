/*
 * Shows a fixed-size dialog asking the user to scan any barcode, with an OK button.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Timing
{
    public class SetupScanner : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button mOKButton;
        private Label scannerLabel;

        public SetupScanner(bool scanner)
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The OK button's DialogResult closes the modal dialog without a click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.mOKButton = new System.Windows.Forms.Button();
            this.scannerLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mOKButton
            // 
            this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOKButton.Location = new System.Drawing.Point(130, 51);
            this.mOKButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(88, 27);
            this.mOKButton.TabIndex = 13;
            this.mOKButton.Text = "OK";
            this.mOKButton.UseVisualStyleBackColor = true;
            // 
            // scannerLabel
            // 
            this.scannerLabel.AutoSize = true;
            this.scannerLabel.Location = new System.Drawing.Point(13, 10);
            this.scannerLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.scannerLabel.Name = "scannerLabel";
            this.scannerLabel.Size = new System.Drawing.Size(138, 15);
            this.scannerLabel.TabIndex = 14;
            this.scannerLabel.Text = "Please scan any barcode.";
            this.scannerLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // SetupScanner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(349, 91);
            this.Controls.Add(this.scannerLabel);
            this.Controls.Add(this.mOKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "SetupScanner";
            this.Text = "Setup Scanner";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
