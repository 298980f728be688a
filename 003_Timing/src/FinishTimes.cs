/*
 * Window that lists finish times, newest first, to three decimals. Reset rebuilds the whole list.
 * AddFinish and RemoveFinish change only the top entry, so they rely on the list matching the
 * caller's order. Closing the window notifies the parent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TimingShared;

namespace Timing
{
	public class FinishTimes : Form
	{
		private EventWindow mParent;
		private IContainer components;
		private ListBox mRunTimes;

		public FinishTimes(EventWindow parent, List<RunTime> finishTimes)
		{
			InitializeComponent();
			mParent = parent;
			Reset(finishTimes);

		}

		public void Reset(List<RunTime> finishTimes)
		{
			mRunTimes.Items.Clear();
			foreach (RunTime finish in finishTimes)
			{
				double rt = finish.GetTime();
				// Inserting each time at index 0 reverses the input, so the last finish ends up on
				// top.
				mRunTimes.Items.Insert(0, rt.ToString("F3"));
			}
		}

		public void AddFinish(RunTime t)
		{
			double rt = t.GetTime();
			mRunTimes.Items.Insert(0, rt.ToString("F3"));
		}

		public void RemoveFinish()
		{
			// Throws if the list is empty.
			mRunTimes.Items.RemoveAt(0);
		}

		private void OnClosed(object sender, FormClosedEventArgs e)
		{
			mParent.CloseFinishTimes();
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
			this.mRunTimes = new ListBox();
			this.SuspendLayout();
			// 
			// mRunTimes
			// 
			this.mRunTimes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mRunTimes.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point);
			this.mRunTimes.FormattingEnabled = true;
			this.mRunTimes.ItemHeight = 21;
			this.mRunTimes.Location = new Point(15, 17);
			this.mRunTimes.Margin = new Padding(4);
			this.mRunTimes.Name = "mRunTimes";
			this.mRunTimes.Size = new Size(170, 529);
			this.mRunTimes.TabIndex = 0;
			// 
			// FinishTimes
			// 
			this.AutoScaleDimensions = new SizeF(9F, 21F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(204, 563);
			this.Controls.Add(this.mRunTimes);
			this.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point);
			this.Margin = new Padding(4);
			this.Name = "FinishTimes";
			this.Text = "Finish Times";
			this.FormClosed += new FormClosedEventHandler(this.OnClosed);
			this.ResumeLayout(false);
		}
	}
}
