/*
 * Prompt for the postgres user's password. Enter or OK closes it with DialogResult.OK, and the
 * caller then reads Password().
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Timing
{
	public class GetPassword : Form
	{
		private IContainer components;
		private Label label1;
		private TextBox mPassword;
		private Button mOK;

		public GetPassword()
		{
			InitializeComponent();
		}

		public string Password()
		{
			return mPassword.Text;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.mPassword = new TextBox();
			this.mOK = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new Size(481, 15);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please enter the password you set up for the postgres user when you installed PostgreSQL.";
			// 
			// mPassword
			// 
			this.mPassword.Location = new Point(12, 27);
			this.mPassword.Name = "mPassword";
			this.mPassword.Size = new Size(481, 23);
			this.mPassword.TabIndex = 1;
			this.mPassword.UseSystemPasswordChar = true;
			// 
			// mOK
			// 
			this.mOK.DialogResult = DialogResult.OK;
			this.mOK.Location = new Point(418, 56);
			this.mOK.Name = "mOK";
			this.mOK.Size = new Size(75, 23);
			this.mOK.TabIndex = 2;
			this.mOK.Text = "OK";
			this.mOK.UseVisualStyleBackColor = true;
			// 
			// GetPassword
			// 
			this.AcceptButton = this.mOK;
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(505, 91);
			this.Controls.Add(this.mOK);
			this.Controls.Add(this.mPassword);
			this.Controls.Add(this.label1);
			this.Name = "GetPassword";
			this.Text = "Get Password";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
