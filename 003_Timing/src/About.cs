/*
 * Shows a fixed About dialog with the entry program's file version and the organisation name from
 * the per-user registry setting. Both values are read once, in the constructor.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Timing
{
    /// <summary>
    /// The version and the organisation the copy is registered to.
    /// </summary>
    public class About : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label mTitle;
        private Label mVersion;
        private Label mOrganization;
        private Button mOK;

        public About()
        {
            InitializeComponent();

            // Reads the file version from the entry assembly's file on disk, not from the
            // assembly's attributes.
            mVersion.Text = "Version " + FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly()!.Location).FileVersion;
            // Registry.GetValue returns null when the key is missing and "" when only the value is
            // missing. The as cast also gives null for a non-text value, and either null shows as
            // an empty name.
            string name = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", "name", "") as string;
            // Register stores the name before the server answers, so it does not prove a licence.
            mOrganization.Text = "Organization: " + name;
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
            this.mTitle = new System.Windows.Forms.Label();
            this.mVersion = new System.Windows.Forms.Label();
            this.mOrganization = new System.Windows.Forms.Label();
            this.mOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mTitle
            // 
            this.mTitle.AutoSize = true;
            this.mTitle.Location = new System.Drawing.Point(14, 14);
            this.mTitle.Name = "mTitle";
            this.mTitle.TabIndex = 0;
            this.mTitle.Text = "SelbeBex Timing";
            // 
            // mVersion
            // 
            this.mVersion.AutoSize = true;
            this.mVersion.Location = new System.Drawing.Point(14, 38);
            this.mVersion.Name = "mVersion";
            this.mVersion.TabIndex = 1;
            // 
            // mOrganization
            // 
            this.mOrganization.AutoSize = true;
            this.mOrganization.Location = new System.Drawing.Point(14, 62);
            this.mOrganization.Name = "mOrganization";
            this.mOrganization.TabIndex = 2;
            // 
            // mOK
            // 
            this.mOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOK.Location = new System.Drawing.Point(246, 90);
            this.mOK.Name = "mOK";
            this.mOK.Size = new System.Drawing.Size(88, 27);
            this.mOK.TabIndex = 3;
            this.mOK.Text = "OK";
            this.mOK.UseVisualStyleBackColor = true;
            // 
            // About
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(348, 129);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mOrganization);
            this.Controls.Add(this.mVersion);
            this.Controls.Add(this.mTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
