/*
 * Fills a list with the given addresses in their given order and preselects the first one
 * IPHelper.IsPrivate accepts, or row 0 if none does; GetIndex then returns a position in that same
 * list.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

using TimingShared;

namespace Timing
{
    /// <summary>
    /// Picks the local address other stations reach this one on. The first private address is
    /// selected to start with, so GetIndex gives a valid index even when the dialog is cancelled.
    /// </summary>
    public class ChooseNetwork : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ListBox mAddresses;
        private Button mOK;

        public ChooseNetwork(List<IPAddress> addresses)
        {
            InitializeComponent();

            // index stays -1 until the first private address is found, and the check on it keeps
            // later matches from replacing that one.
            int index = -1;
            for (int i = 0; i < addresses.Count; i++)
            {
                mAddresses.Items.Add(addresses[i].ToString());
                if (index < 0 && IPHelper.IsPrivate(addresses[i]))
                {
                    index = i;
                }
            }
            mAddresses.SelectedIndex = index < 0 ? 0 : index;
        }

        public int GetIndex()
        {
            // Falls back to 0 when no row is selected, so the caller always gets a position to use
            // in its own address list.
            return mAddresses.SelectedIndex < 0 ? 0 : mAddresses.SelectedIndex;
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
            this.label1 = new System.Windows.Forms.Label();
            this.mAddresses = new System.Windows.Forms.ListBox();
            this.mOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "Choose the network the other stations are on:";
            // 
            // mAddresses
            // 
            this.mAddresses.ItemHeight = 15;
            this.mAddresses.Location = new System.Drawing.Point(12, 30);
            this.mAddresses.Name = "mAddresses";
            this.mAddresses.Size = new System.Drawing.Size(300, 94);
            this.mAddresses.TabIndex = 1;
            // 
            // mOK
            // 
            this.mOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOK.Location = new System.Drawing.Point(224, 132);
            this.mOK.Name = "mOK";
            this.mOK.Size = new System.Drawing.Size(88, 27);
            this.mOK.TabIndex = 2;
            this.mOK.Text = "OK";
            this.mOK.UseVisualStyleBackColor = true;
            // 
            // ChooseNetwork
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(326, 171);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mAddresses);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChooseNetwork";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Choose Network";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
