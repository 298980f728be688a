/*
 * Lets the user print or save event results for one course or for both courses combined, in one of
 * five formats. Both buttons turn the course selection into an id: the course's own id, -2 for
 * "Combined", or -1 when nothing matches. Any negative id is routed to the combined variant of the
 * matching Event method. Printing goes to the printer picked in the list, and every change of that
 * choice is written to the user's registry. Saving asks for a file through OpenFile, lets Event
 * write into it, and then closes the writer.
 */
using System;

using System.IO;

using System.Drawing;
using System.Drawing.Printing;

using System.Windows.Forms;
using System.Data;

using Microsoft.Win32;
using Npgsql;

namespace Timing
{
	public class Results : System.Windows.Forms.Form
	{
        private Event mEvent;

		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox mCourse;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox mResult;
        private System.Windows.Forms.Button mClose;
        private System.Windows.Forms.Button mPrint;
        private System.Windows.Forms.Button mSave;
        private System.Windows.Forms.ComboBox mPrinters;

        public Results(Event ev)
		{
			mEvent = ev;

			InitializeComponent();

			// Course 1 is always listed; course 2 and "Combined" are offered only when the event
			// has more than one course.
			mCourse.Items.Add(mEvent.mOptions.mCourse1Name);

			if (mEvent.mOptions.mCourseCount > 1)
			{
				mCourse.Items.Add(mEvent.mOptions.mCourse2Name);
				mCourse.Items.Add("Combined");
			}

			SetupPrinter();
		}

		private void SetupPrinter()
		{
			// If the saved name matches no installed printer, index 0 is selected. With duplicate
			// names, the last match wins.
			string strPrinter = (string) Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "printer", "");

			int iSelect = 0;

			for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; ++i)
			{
				if (strPrinter == System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]) 
				{
					iSelect = i;
				}

				mPrinters.Items.Add(System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]);
			}

			if (mPrinters.Items.Count > 0)
			{
				// Setting the index raises SelectedIndexChanged, so OnPrinterChanged writes the
				// selection back to the registry as soon as the form opens.
				mPrinters.SelectedIndex = iSelect;
			}
		}

		private void mPrint_Click(object sender, System.EventArgs e)
		{
			int iCourse = -1;

			if (mCourse.SelectedItem as string == mEvent.mOptions.mCourse1Name)
			{
				iCourse = mEvent.mOptions.mCourse1ID;
			}
			else if (mEvent.mOptions.mCourseCount > 1) 
			{
				if (mCourse.SelectedItem as string == mEvent.mOptions.mCourse2Name)
				{
					iCourse = mEvent.mOptions.mCourse2ID;
				}
				else if (mCourse.SelectedItem as string == "Combined")
				{
					// -2 marks the combined choice so that it differs from -1, which means no
					// course was resolved.
					iCourse = -2;
				}
			}
			else
			{
				// With a single course, any selection other than course 1, including none, falls
				// back to the event's current course.
				iCourse = mEvent.GetCurrentCourse();
			}

			// With two courses and no matching selection, the id stays -1 and nothing is printed.
			if (-1 != iCourse)
			{
				string strPrinter = (string) mPrinters.SelectedItem;

				// If no result type is selected, no case matches and nothing happens.
				switch (mResult.SelectedItem as string)
				{
					case "By Class":
					{
						if (iCourse < 0)
						{
							mEvent.PrintAll(strPrinter);
						}
						else
						{
							mEvent.PrintCourseByClass(iCourse, strPrinter);
						}

						break;
					}
					case "Indexed":
					{
						if (iCourse < 0)
						{
							mEvent.PrintCombinedIndex(false, strPrinter);
						}
						else
						{
							mEvent.PrintCourseIndex(iCourse, false, strPrinter);
						}

						break;
					}
					case "Novice":
					{
						if (iCourse < 0)
						{
							mEvent.PrintCombinedIndex(true, strPrinter);
						}
						else
						{
							mEvent.PrintCourseIndex(iCourse, true, strPrinter);
						}

						break;
					}
					case "Raw":
					{
						if (iCourse < 0)
						{
							mEvent.PrintCombinedRaw(strPrinter);
						}
						else
						{
							mEvent.PrintCourseRaw(iCourse, strPrinter);
						}

						break;
					}
					case "Penalties":
					{
						// Penalties cannot be printed from here; they are written only through
						// Save.
						System.Windows.Forms.MessageBox.Show("Please Save results for penalties.");

						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the dialog is cancelled or the file cannot be opened. Every Save
		/// helper checks for null and then writes nothing.
		/// </summary>
		private StreamWriter OpenFile()
		{
			StreamWriter sw = null;
			
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "TXT files (*.txt)|*.txt|All files (*.*)|*.*";
			dialog.FilterIndex = 1;
			dialog.RestoreDirectory = true;

			if ( dialog.ShowDialog() == DialogResult.OK )
			{
				try
				{
					// Creates the chosen file, or overwrites it if it already exists.
					sw = new StreamWriter(dialog.FileName);
				}
				catch
				{
					MessageBox.Show("Cannot open file.");
				}
			}

			return sw;
		}

		private void SaveCourseByClass(int course)
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				mEvent.Save(sw, course);

				sw.Close();
			}
		}

		private void SaveCombinedByClass()
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				mEvent.SaveAll(sw);

				sw.Close();
			}
		}

		private void SaveCourseIndex(int course, bool novice)
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				mEvent.SaveIndex(sw, course, novice);

				sw.Close();
			}
		}

		private void SaveCombinedIndex(bool novice)
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				mEvent.SaveCombinedIndex(sw, novice);

				sw.Close();
			}
		}

		private void SaveCourseRaw(int course)
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				mEvent.SaveRaw(sw, course);

				sw.Close();
			}
		}

		private void SaveCombinedRaw()
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				mEvent.SaveCombinedRaw(sw);

				sw.Close();
			}
		}

		private void SaveCombinedPenalties()
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				// For the combined case, -1 is passed in place of a course id.
				mEvent.SavePenalties(sw, -1);

				sw.Close();
			}
		}

		private void SaveCoursePenalties(int course)
		{
			StreamWriter sw = OpenFile();

			if (sw != null)
			{
				mEvent.SavePenalties(sw, course);

				sw.Close();
			}
		}

		private void mSave_Click(object sender, System.EventArgs e)
		{
			int iCourse = -1;

			// Uses the same mapping as printing but has no current-course fallback. An unmatched
			// selection leaves -1, which is negative and therefore takes the combined branches
			// below.
			if (mCourse.SelectedItem as string == mEvent.mOptions.mCourse1Name)
			{
				iCourse = mEvent.mOptions.mCourse1ID;
			}
			else if (mEvent.mOptions.mCourseCount > 1) 
			{
				if (mCourse.SelectedItem as string == mEvent.mOptions.mCourse2Name)
				{
					iCourse = mEvent.mOptions.mCourse2ID;
				}
				else if (mCourse.SelectedItem as string == "Combined")
				{
					iCourse = -2;
				}
			}

			// With no result type selected, nothing is saved and no dialog appears.
			switch (mResult.SelectedItem as string)
			{
				case "By Class":
				{
					if (iCourse < 0)
					{
						SaveCombinedByClass();
					}
					else
					{
						SaveCourseByClass(iCourse);
					}

					break;
				}
				case "Indexed":
				{
					if (iCourse < 0)
					{
						SaveCombinedIndex(false);
					}
					else
					{
						SaveCourseIndex(iCourse, false);
					}

					break;
				}
				case "Novice":
				{
					if (iCourse < 0)
					{
						SaveCombinedIndex(true);
					}
					else
					{
						SaveCourseIndex(iCourse, true);
					}

					break;
				}
				case "Raw":
				{
					if (iCourse < 0)
					{
						SaveCombinedRaw();
					}
					else
					{
						SaveCourseRaw(iCourse);
					}

					break;
				}
				case "Penalties":
				{
					if (iCourse < 0)
					{
						SaveCombinedPenalties();
					}
					else
					{
						SaveCoursePenalties(iCourse);
					}
					break;
				}
			}
		}

		private void mClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void OnPrinterChanged(object sender, System.EventArgs e)
		{
			// Stores the chosen printer so that SetupPrinter preselects it the next time the form
			// opens.
			Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "printer", mPrinters.SelectedItem);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.mCourse = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.mResult = new System.Windows.Forms.ComboBox();
            this.mClose = new System.Windows.Forms.Button();
            this.mPrint = new System.Windows.Forms.Button();
            this.mSave = new System.Windows.Forms.Button();
            this.mPrinters = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Course:";
            // 
            // mCourse
            // 
            this.mCourse.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mCourse.FormattingEnabled = true;
            this.mCourse.Location = new System.Drawing.Point(65, 12);
            this.mCourse.Name = "mCourse";
            this.mCourse.Size = new System.Drawing.Size(121, 23);
            this.mCourse.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(192, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "Result:";
            // 
            // mResult
            // 
            this.mResult.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mResult.FormattingEnabled = true;
            this.mResult.Items.AddRange(new object[] {
            "By Class",
            "Indexed",
            "Novice",
            "Raw",
            "Penalties"});
            this.mResult.Location = new System.Drawing.Point(240, 12);
            this.mResult.Name = "mResult";
            this.mResult.Size = new System.Drawing.Size(121, 23);
            this.mResult.TabIndex = 3;
            // 
            // mClose
            // 
            this.mClose.Location = new System.Drawing.Point(159, 81);
            this.mClose.Name = "mClose";
            this.mClose.Size = new System.Drawing.Size(75, 23);
            this.mClose.TabIndex = 4;
            this.mClose.Text = "Close";
            this.mClose.UseVisualStyleBackColor = true;
            this.mClose.Click += new System.EventHandler(this.mClose_Click);
            // 
            // mPrint
            // 
            this.mPrint.Location = new System.Drawing.Point(205, 51);
            this.mPrint.Name = "mPrint";
            this.mPrint.Size = new System.Drawing.Size(75, 23);
            this.mPrint.TabIndex = 5;
            this.mPrint.Text = "Print";
            this.mPrint.UseVisualStyleBackColor = true;
            this.mPrint.Click += new System.EventHandler(this.mPrint_Click);
            // 
            // mSave
            // 
            this.mSave.Location = new System.Drawing.Point(286, 51);
            this.mSave.Name = "mSave";
            this.mSave.Size = new System.Drawing.Size(75, 23);
            this.mSave.TabIndex = 6;
            this.mSave.Text = "Save";
            this.mSave.UseVisualStyleBackColor = true;
            this.mSave.Click += new System.EventHandler(this.mSave_Click);
            // 
            // mPrinters
            // 
            this.mPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mPrinters.FormattingEnabled = true;
            this.mPrinters.Location = new System.Drawing.Point(12, 52);
            this.mPrinters.Name = "mPrinters";
            this.mPrinters.Size = new System.Drawing.Size(187, 23);
            this.mPrinters.TabIndex = 7;
            this.mPrinters.SelectedIndexChanged += new System.EventHandler(this.OnPrinterChanged);
            // 
            // Results
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mClose;
            this.ClientSize = new System.Drawing.Size(373, 116);
            this.Controls.Add(this.mPrinters);
            this.Controls.Add(this.mSave);
            this.Controls.Add(this.mPrint);
            this.Controls.Add(this.mClose);
            this.Controls.Add(this.mResult);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mCourse);
            this.Controls.Add(this.label1);
            this.Name = "Results";
            this.Text = "Results";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
