/*
 * Dialog for exporting one of the event's run groups as a grid. The constructor fills the list
 * from the event, and Export passes the chosen name and checkbox setting straight to the event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TimingShared;

namespace Timing
{
	public class ExportGrid : Form
	{
		private Event mEvent;
		private IContainer components;
		private Label label1;
		private ComboBox mRunGroup;
		private CheckBox mGroup2Drivers;
		private Button mExport;

		public ExportGrid(Event ev)
		{
			mEvent = ev;
			InitializeComponent();
			foreach (RunGroup rg in mEvent.GetRunGroups())
			{
				mRunGroup.Items.Add(rg.GetName());
			}
		}

		private void mExport_Click(object sender, EventArgs e)
		{
			// A DropDownList has empty Text until a group is picked, and it is passed on as is.
			mEvent.ExportGrid(mRunGroup.Text, mGroup2Drivers.Checked);
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview is set, so Enter or Escape closes the form wherever focus is.
			if (e.KeyCode == Keys.Return)
			{
				Close();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				Close();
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
			this.label1 = new Label();
			this.mRunGroup = new ComboBox();
			this.mGroup2Drivers = new CheckBox();
			this.mExport = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new Size(67, 15);
			this.label1.TabIndex = 0;
			this.label1.Text = "Run Group:";
			// 
			// mRunGroup
			// 
			this.mRunGroup.DropDownStyle = ComboBoxStyle.DropDownList;
			this.mRunGroup.FormattingEnabled = true;
			this.mRunGroup.Location = new Point(85, 12);
			this.mRunGroup.Name = "mRunGroup";
			this.mRunGroup.Size = new Size(121, 23);
			this.mRunGroup.TabIndex = 1;
			// 
			// mGroup2Drivers
			// 
			this.mGroup2Drivers.AutoSize = true;
			this.mGroup2Drivers.Location = new Point(12, 41);
			this.mGroup2Drivers.Name = "mGroup2Drivers";
			this.mGroup2Drivers.Size = new Size(150, 19);
			this.mGroup2Drivers.TabIndex = 2;
			this.mGroup2Drivers.Text = "Group 2-drivers at front";
			this.mGroup2Drivers.UseVisualStyleBackColor = true;
			// 
			// mExport
			// 
			this.mExport.Location = new Point(67, 66);
			this.mExport.Name = "mExport";
			this.mExport.Size = new Size(75, 23);
			this.mExport.TabIndex = 3;
			this.mExport.Text = "Export...";
			this.mExport.UseVisualStyleBackColor = true;
			this.mExport.Click += new EventHandler(this.mExport_Click);
			// 
			// ExportGrid
			// 
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(217, 103);
			this.Controls.Add(this.mExport);
			this.Controls.Add(this.mGroup2Drivers);
			this.Controls.Add(this.mRunGroup);
			this.Controls.Add(this.label1);
			this.Name = "ExportGrid";
			this.Text = "Export Grid";
			this.KeyPreview = true;
			this.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
