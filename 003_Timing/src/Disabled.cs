/*
 * Shows a fixed not-registered message with one OK button, which closes the dialog with
 * DialogResult.OK and is also pressed by Enter through AcceptButton.
 */
using System.Windows.Forms;

namespace Timing
{
    /// <summary>
    /// Tells the user that this copy, or the feature asked for, is not registered.
    /// </summary>
    public class Disabled : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label mMessage;
        private Button mOK;

        public Disabled()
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

        private void InitializeComponent()
        {
            this.mMessage = new System.Windows.Forms.Label();
            this.mOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mMessage
            // 
            this.mMessage.Location = new System.Drawing.Point(14, 14);
            this.mMessage.Name = "mMessage";
            this.mMessage.Size = new System.Drawing.Size(420, 45);
            this.mMessage.TabIndex = 0;
            this.mMessage.Text = "This copy is not registered, so this feature is disabled. Only the test event can be timed. Use Help, Register to activate it.";
            // 
            // mOK
            // 
            this.mOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOK.Location = new System.Drawing.Point(346, 64);
            this.mOK.Name = "mOK";
            this.mOK.Size = new System.Drawing.Size(88, 27);
            this.mOK.TabIndex = 1;
            this.mOK.Text = "OK";
            this.mOK.UseVisualStyleBackColor = true;
            // 
            // Disabled
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 103);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Disabled";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Not Registered";
            this.ResumeLayout(false);
        }
    }
}
