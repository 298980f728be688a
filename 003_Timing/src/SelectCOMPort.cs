/*
 * A dialog that lists the port names the caller passes in and returns the chosen name through
 * GetName after it closes with OK or Cancel.
 */
using System.Windows.Forms;

namespace Timing
{
    /// <summary>
    /// Picks one of several serial ports. GetName gives "" when none is selected.
    /// </summary>
    public class SelectCOMPort : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ListBox mPorts;
        private Button mOK;
        private Button mCancel;

        public SelectCOMPort(string[] ports)
        {
            InitializeComponent();

            mPorts.Items.AddRange(ports);
            // Index 0 is selected up front, so the caller must pass at least one name.
            mPorts.SelectedIndex = 0;
        }

        public string GetName()
        {
            return mPorts.SelectedItem as string ?? "";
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
            this.mPorts = new System.Windows.Forms.ListBox();
            this.mOK = new System.Windows.Forms.Button();
            this.mCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mPorts
            // 
            this.mPorts.ItemHeight = 15;
            this.mPorts.Location = new System.Drawing.Point(12, 12);
            this.mPorts.Name = "mPorts";
            this.mPorts.Size = new System.Drawing.Size(250, 94);
            this.mPorts.TabIndex = 0;
            // 
            // mOK
            // 
            this.mOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOK.Location = new System.Drawing.Point(80, 114);
            this.mOK.Name = "mOK";
            this.mOK.Size = new System.Drawing.Size(88, 27);
            this.mOK.TabIndex = 1;
            this.mOK.Text = "OK";
            this.mOK.UseVisualStyleBackColor = true;
            // 
            // mCancel
            // 
            this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancel.Location = new System.Drawing.Point(174, 114);
            this.mCancel.Name = "mCancel";
            this.mCancel.Size = new System.Drawing.Size(88, 27);
            this.mCancel.TabIndex = 2;
            this.mCancel.Text = "Cancel";
            this.mCancel.UseVisualStyleBackColor = true;
            // 
            // SelectCOMPort
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancel;
            this.ClientSize = new System.Drawing.Size(274, 153);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mPorts);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectCOMPort";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Port";
            this.ResumeLayout(false);
        }
    }
}
