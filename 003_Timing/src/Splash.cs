/*
 * A borderless startup window showing the product name and the running executable's file version.
 * It closes when the parent's Visible flag turns true or when the 30-second timer ticks, whichever
 * comes first.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Timing
{
    /// <summary>
    /// Shown while the main window is hidden during setup. Nothing else closes it, so it closes
    /// itself when the parent becomes visible, or after 30 seconds.
    /// </summary>
    public class Splash : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label mTitle;
        private Label mVersion;
        private Timer mTimer;
        private readonly EventWindow mParent;

        public Splash(EventWindow parent)
        {
            InitializeComponent();

            mParent = parent;
            mParent.VisibleChanged += ParentVisibleChanged;
            // Reads the version resource of the entry assembly's file on disk.
            mVersion.Text = "Version " + FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly()!.Location).FileVersion;
            mTimer.Start();
        }

        private void ParentVisibleChanged(object sender, EventArgs e)
        {
            if (mParent.Visible)
            {
                Close();
            }
        }

        private void mTimer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnClosed(object sender, FormClosedEventArgs e)
        {
            mTimer.Stop();
            // The parent outlives the splash. Unhooking stops later changes to the parent's
            // visibility from reaching this closed form, and stops the parent from keeping it
            // reachable.
            mParent.VisibleChanged -= ParentVisibleChanged;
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
            this.components = new System.ComponentModel.Container();
            this.mTitle = new System.Windows.Forms.Label();
            this.mVersion = new System.Windows.Forms.Label();
            this.mTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // mTitle
            // 
            this.mTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold);
            this.mTitle.Location = new System.Drawing.Point(12, 30);
            this.mTitle.Name = "mTitle";
            this.mTitle.Size = new System.Drawing.Size(376, 40);
            this.mTitle.TabIndex = 0;
            this.mTitle.Text = "SelbeBex Timing";
            this.mTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // mVersion
            // 
            this.mVersion.Location = new System.Drawing.Point(12, 80);
            this.mVersion.Name = "mVersion";
            this.mVersion.Size = new System.Drawing.Size(376, 20);
            this.mVersion.TabIndex = 1;
            this.mVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // mTimer
            // 
            this.mTimer.Interval = 30000;
            this.mTimer.Tick += new System.EventHandler(this.mTimer_Tick);
            // 
            // Splash
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 130);
            this.Controls.Add(this.mVersion);
            this.Controls.Add(this.mTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Splash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelbeBex Timing";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnClosed);
            this.ResumeLayout(false);
        }
    }
}
