/*
 * Dialog for an invalid copy that takes a hexadecimal temporary code. The dialog gives OK only
 * when the code matches a value computed from today's date.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Timing
{
	public class NotValid : Form
	{
		private IContainer components;
		private TextBox textBox1;
		private Label label1;
		private TextBox mCode;
		private Button mOK;

		public NotValid()
		{
			InitializeComponent();
		}

		private void mOK_Click(object sender, EventArgs e)
		{
			// The designer's DialogResult.OK on mOK is applied before Click runs, so it is reset
			// here. Cancel stays unless the code matches, and parse errors also leave it.
			DialogResult = DialogResult.Cancel;
			if (mCode.TextLength > 0)
			{
				try
				{
					int actCode = Convert.ToInt32(mCode.Text, 16);
					DateTime tm = DateTime.Today;
					tm.AddDays(9.0);
					if (tm.Day * tm.Month * tm.Year * 463765279 == actCode)
					{
						DialogResult = DialogResult.OK;
					}
				}
				catch
				{
				}
			}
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
			this.textBox1 = new TextBox();
			this.label1 = new Label();
			this.mCode = new TextBox();
			this.mOK = new Button();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.BackColor = SystemColors.Control;
			this.textBox1.BorderStyle = BorderStyle.None;
			this.textBox1.Location = new Point(14, 14);
			this.textBox1.Margin = new Padding(4, 3, 4, 3);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new Size(583, 54);
			this.textBox1.TabIndex = 0;
			this.textBox1.TabStop = false;
			this.textBox1.Text = "This does not appear to be a valid copy of this software. If you believe you are a valid user, or wish to wish to become one, please support at support@vendor.example.";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(14, 72);
			this.label1.Margin = new Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new Size(148, 15);
			this.label1.TabIndex = 1;
			this.label1.Text = "Temporary activation code";
			// 
			// mCode
			// 
			this.mCode.Location = new Point(14, 90);
			this.mCode.Margin = new Padding(4, 3, 4, 3);
			this.mCode.Name = "mCode";
			this.mCode.Size = new Size(583, 23);
			this.mCode.TabIndex = 2;
			// 
			// mOK
			// 
			this.mOK.DialogResult = DialogResult.OK;
			this.mOK.Location = new Point(510, 120);
			this.mOK.Margin = new Padding(4, 3, 4, 3);
			this.mOK.Name = "mOK";
			this.mOK.Size = new Size(88, 27);
			this.mOK.TabIndex = 3;
			this.mOK.Text = "OK";
			this.mOK.UseVisualStyleBackColor = true;
			this.mOK.Click += new EventHandler(this.mOK_Click);
			// 
			// NotValid
			// 
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(611, 163);
			this.Controls.Add(this.mOK);
			this.Controls.Add(this.mCode);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Margin = new Padding(4, 3, 4, 3);
			this.Name = "NotValid";
			this.Text = "Program Not Valid";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
