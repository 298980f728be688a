/*
 * Collects database connection settings and hands them out through getters that read the text
 * boxes when called. The server part of the connection string is left out when the server box is
 * empty, and GetHost then falls back to the chosen local address. The constructor lists the local
 * addresses and selects the first one.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace Timing
{
    /// <summary>
    /// Asks which database to use. An empty server means the database on this computer, which
    /// other stations reach on the chosen local address. Shown again until a connection opens.
    /// </summary>
    public class OpenDatabase : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private TextBox mServer;
        private ComboBox mAddress;
        private TextBox mUser;
        private TextBox mPassword;
        private TextBox mDatabase;
        private Button mOK;
        private Button mCancel;

        public OpenDatabase(List<IPAddress> localAddresses)
        {
            InitializeComponent();

            foreach (IPAddress address in localAddresses)
            {
                // Addresses are stored as text, so GetIP returns the selected entry's text. With
                // an empty list, nothing is selected.
                mAddress.Items.Add(address.ToString());
            }
            if (mAddress.Items.Count > 0)
            {
                mAddress.SelectedIndex = 0;
            }
        }

        public string GetPartialDBConnectString()
        {
            // Values are joined as typed, with no quoting. User "timing" and database "timing"
            // give "User Id=timing;Password=" followed by the password and ";Database=timing;".
            return "User Id=" + mUser.Text + ";Password=" + mPassword.Text + ";Database=" + mDatabase.Text + ";";
        }

        public string GetDBConnectString()
        {
            string server = mServer.Text.Trim();
            // A server of " db1 " is trimmed to "Server=db1;" and put in front of the partial
            // string.
            return (server.Length > 0 ? "Server=" + server + ";" : "") + GetPartialDBConnectString();
        }

        public string GetIP()
        {
            return mAddress.Text;
        }

        public string GetHost()
        {
            string server = mServer.Text.Trim();
            // Other stations reach this computer on the chosen address, so that address is the
            // host when no server is given.
            return server.Length > 0 ? server : GetIP();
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
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.mServer = new System.Windows.Forms.TextBox();
            this.mAddress = new System.Windows.Forms.ComboBox();
            this.mUser = new System.Windows.Forms.TextBox();
            this.mPassword = new System.Windows.Forms.TextBox();
            this.mDatabase = new System.Windows.Forms.TextBox();
            this.mOK = new System.Windows.Forms.Button();
            this.mCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "Server (empty: this computer)";
            // 
            // mServer
            // 
            this.mServer.Location = new System.Drawing.Point(200, 12);
            this.mServer.Name = "mServer";
            this.mServer.Size = new System.Drawing.Size(200, 23);
            this.mServer.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 44);
            this.label2.Name = "label2";
            this.label2.TabIndex = 2;
            this.label2.Text = "This computer's address";
            // 
            // mAddress
            // 
            this.mAddress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mAddress.Location = new System.Drawing.Point(200, 41);
            this.mAddress.Name = "mAddress";
            this.mAddress.Size = new System.Drawing.Size(200, 23);
            this.mAddress.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 73);
            this.label3.Name = "label3";
            this.label3.TabIndex = 4;
            this.label3.Text = "User";
            // 
            // mUser
            // 
            this.mUser.Location = new System.Drawing.Point(200, 70);
            this.mUser.Name = "mUser";
            this.mUser.Size = new System.Drawing.Size(200, 23);
            this.mUser.TabIndex = 5;
            this.mUser.Text = "timing";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 102);
            this.label4.Name = "label4";
            this.label4.TabIndex = 6;
            this.label4.Text = "Password";
            // 
            // mPassword
            // 
            this.mPassword.Location = new System.Drawing.Point(200, 99);
            this.mPassword.Name = "mPassword";
            this.mPassword.Size = new System.Drawing.Size(200, 23);
            this.mPassword.TabIndex = 7;
            this.mPassword.Text = "CHANGE_ME";
            this.mPassword.UseSystemPasswordChar = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 131);
            this.label5.Name = "label5";
            this.label5.TabIndex = 8;
            this.label5.Text = "Database";
            // 
            // mDatabase
            // 
            this.mDatabase.Location = new System.Drawing.Point(200, 128);
            this.mDatabase.Name = "mDatabase";
            this.mDatabase.Size = new System.Drawing.Size(200, 23);
            this.mDatabase.TabIndex = 9;
            this.mDatabase.Text = "timing";
            // 
            // mOK
            // 
            this.mOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOK.Location = new System.Drawing.Point(218, 162);
            this.mOK.Name = "mOK";
            this.mOK.Size = new System.Drawing.Size(88, 27);
            this.mOK.TabIndex = 10;
            this.mOK.Text = "OK";
            this.mOK.UseVisualStyleBackColor = true;
            // 
            // mCancel
            // 
            this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancel.Location = new System.Drawing.Point(312, 162);
            this.mCancel.Name = "mCancel";
            this.mCancel.Size = new System.Drawing.Size(88, 27);
            this.mCancel.TabIndex = 11;
            this.mCancel.Text = "Cancel";
            this.mCancel.UseVisualStyleBackColor = true;
            // 
            // OpenDatabase
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancel;
            this.ClientSize = new System.Drawing.Size(414, 201);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mDatabase);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.mPassword);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.mUser);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.mAddress);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mServer);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OpenDatabase";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Open Database";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
