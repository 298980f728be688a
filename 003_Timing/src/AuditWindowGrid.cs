/*
 * Builds an editable grid of the current run group's runs on the current course, in round-robin
 * run order, and tags each row with its driver and run. A cell edit is parsed, written back
 * through Driver.UpdateRunByID, and redrawn from the stored run. Removing a run rebuilds the whole
 * grid. After either change the main window's AuditDone is called. The mFilling flag keeps
 * code-driven cell changes from being written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TimingShared;

namespace Timing
{
    /// <summary>
    /// Shows the current run group's runs on the current course in the order they were made, and
    /// lets the times, penalties, DNF and splits be corrected or a run be removed. The main window
    /// redraws its runs after every change.
    /// </summary>
    public class AuditWindowGrid : Form
    {
        protected EventWindow mParent = null;
        /// <summary>
        /// Source of the current group, course and options, and so of every row.
        /// </summary>
        protected Event mEvent = null;
        /// <summary>
        /// True while the grid is filled by code, so the change handler ignores it.
        /// </summary>
        private bool mFilling = false;

        private IContainer components = null;
        private DataGridView mRuns;
        private DataGridViewTextBoxColumn Number;
        private DataGridViewTextBoxColumn ClassName;
        private DataGridViewTextBoxColumn DriverName;
        private DataGridViewTextBoxColumn RunNumber;
        private DataGridViewTextBoxColumn Time;
        private DataGridViewTextBoxColumn Cones;
        private DataGridViewTextBoxColumn Gates;
        private DataGridViewCheckBoxColumn DNF;
        private DataGridViewTextBoxColumn Split1;
        private DataGridViewTextBoxColumn Split2;
        private Button mRemove;
        private Button mClose;

        public AuditWindowGrid(EventWindow parent, Event ev)
        {
            mParent = parent;
            mEvent = ev;
            InitializeComponent();
            // Column visibility and split headers are read from the options once, when the window
            // opens.
            Gates.Visible = mEvent.mOptions.mUseGate;
            Split1.Visible = mEvent.mOptions.mSplit1;
            Split1.HeaderText = mEvent.mOptions.mSplit1Name;
            Split2.Visible = mEvent.mOptions.mSplit2;
            Split2.HeaderText = mEvent.mOptions.mSplit2Name;
            FillRuns();
        }

        /// <summary>
        /// Rows follow the run order: every driver's first run in the order the group's drivers
        /// first ran (RunGroup.GetAudit), then every second run, and so on. A run that a car is
        /// still staged or on course with is left out. Each row's Tag is a DriverItem.
        /// </summary>
        private void FillRuns()
        {
            // Set before Rows.Clear and the adds, so the values placed by ShowRun do not reach
            // OnCellValueChanged as edits.
            mFilling = true;
            mRuns.Rows.Clear();
            RunGroup group = mEvent.GetRunGroup();
            if (group != null)
            {
                Text = "Audit - " + group.GetName();
                int course = mEvent.GetCurrentCourse();
                // Driver order comes from the group's audit list, and it decides the order of rows
                // within each round.
                Driver[] drivers = group.GetAudit().ToArray();
                List<List<Run>> runs = new List<List<Run>>();
                foreach (Driver driver in drivers)
                {
                    // Keeps only runs made in this group, and drops a run the driver is still
                    // staged or on course with.
                    runs.Add(driver.GetRuns(course).Where(r => r.GetRunGroup() == group && !driver.IsRunStaged(r) && !driver.IsRunOnCourse(r)).ToList());
                }
                bool more = true;
                // Round-robin: round n adds each driver's (n+1)th run, and the loop stops after a
                // round that adds nothing. For example, with A holding 3 runs and B holding 1, the
                // rows are A1, B1, A2, A3. The shown run number is the position in the filtered
                // list.
                for (int n = 0; more; n++)
                {
                    more = false;
                    for (int i = 0; i < drivers.Length; i++)
                    {
                        if (n < runs[i].Count)
                        {
                            DriverInfo info = drivers[i].GetDriverInfo();
                            int row = mRuns.Rows.Add(drivers[i].GetNumber(), drivers[i].GetClass().GetName(), info.mFirstName + " " + info.mLastName, n + 1);
                            mRuns.Rows[row].Tag = new DriverItem(drivers[i], runs[i][n]);
                            ShowRun(mRuns.Rows[row]);
                            more = true;
                        }
                    }
                }
            }
            mFilling = false;
        }

        private void ShowRun(DataGridViewRow row)
        {
            Run run = ((DriverItem)row.Tag).mRun;
            // The raw time with three decimals, so 45.1 shows as "45.100". The cell order here
            // must match the column order set in InitializeComponent.
            row.Cells[4].Value = run.GetRawTime().ToString("F3");
            row.Cells[5].Value = run.GetCones().ToString();
            row.Cells[6].Value = run.GetGates().ToString();
            row.Cells[7].Value = run.GetDNF();
            row.Cells[8].Value = run.GetSplit1Str();
            row.Cells[9].Value = run.GetSplit2Str();
        }

        private static string GetText(DataGridViewCell cell)
        {
            // A null cell reads as "", so a cleared cell counts as empty.
            return cell.Value == null ? "" : cell.Value.ToString().Trim();
        }

        /// <summary>
        /// An empty cell counts as 0 (no time, no split); a negative or unreadable one fails.
        /// </summary>
        private static bool GetNumber(DataGridViewCell cell, out double value)
        {
            value = 0.0;
            string text = GetText(cell);
            // Uses the current culture. "" gives 0 and succeeds, "-1" fails, and "abc" fails.
            return text.Length == 0 || (double.TryParse(text, out value) && value >= 0.0);
        }

        private static bool GetCount(DataGridViewCell cell, out int value)
        {
            value = 0;
            string text = GetText(cell);
            // Whole numbers only, so "2.5" fails, as does any negative count.
            return text.Length == 0 || (int.TryParse(text, out value) && value >= 0);
        }

        /// <summary>
        /// Writes the edited row back through UpdateRunByID, which stores the run and re-sorts the
        /// class. The time is the raw time, without penalties. A row that does not read back is
        /// shown as the run still is.
        /// </summary>
        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores code-driven changes and header cells.
            if (mFilling || e.RowIndex < 0)
            {
                return;
            }
            DataGridViewRow row = mRuns.Rows[e.RowIndex];
            DriverItem item = (DriverItem)row.Tag;
            double time, split1, split2;
            int cones, gates;
            // All five cells must read back, and the first failure stops the checks, so nothing is
            // stored.
            if (GetNumber(row.Cells[4], out time) && GetCount(row.Cells[5], out cones) && GetCount(row.Cells[6], out gates)
                && GetNumber(row.Cells[8], out split1) && GetNumber(row.Cells[9], out split2))
            {
                // true.Equals treats a null or unchecked DNF cell as false.
                item.mDriver.UpdateRunByID(item.mRun, time, cones, gates, true.Equals(row.Cells[7].Value), split1, split2);
                mParent.AuditDone();
            }
            // Redraws the row from the run, showing the stored form on success (e.g. "45.1" as
            // "45.100") or the old values on failure. mFilling stops this from re-entering the
            // handler.
            mFilling = true;
            ShowRun(row);
            mFilling = false;
        }

        private void OnCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A DNF click is committed at once, so it is stored without leaving the cell.
            if (mRuns.IsCurrentCellDirty && mRuns.CurrentCell is DataGridViewCheckBoxCell)
            {
                mRuns.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void mRemove_Click(object sender, EventArgs e)
        {
            if (mRuns.CurrentRow != null)
            {
                DriverItem item = (DriverItem)mRuns.CurrentRow.Tag;
                // Cells[3] holds the run's position shown in the grid.
                DialogResult res = MessageBox.Show("Remove run " + mRuns.CurrentRow.Cells[3].Value + " of " + item.mDriver.GetStr(false, true) + "?",
                  "Please Confirm", MessageBoxButtons.YesNo);
                if (res == DialogResult.Yes)
                {
                    // Forced, because a timed run is kept otherwise.
                    item.mDriver.RemoveRun(item.mRun, true);
                    // The class is re-sorted without the run. FillRuns then rebuilds every row,
                    // because the later run numbers of that driver shift down.
                    item.mDriver.GetClass().Reorder();
                    FillRuns();
                    mParent.AuditDone();
                }
            }
        }

        private void mClose_Click(object sender, EventArgs e)
        {
            Close();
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
            mRuns = new DataGridView();
            Number = new DataGridViewTextBoxColumn();
            ClassName = new DataGridViewTextBoxColumn();
            DriverName = new DataGridViewTextBoxColumn();
            RunNumber = new DataGridViewTextBoxColumn();
            Time = new DataGridViewTextBoxColumn();
            Cones = new DataGridViewTextBoxColumn();
            Gates = new DataGridViewTextBoxColumn();
            DNF = new DataGridViewCheckBoxColumn();
            Split1 = new DataGridViewTextBoxColumn();
            Split2 = new DataGridViewTextBoxColumn();
            mRemove = new Button();
            mClose = new Button();
            ((ISupportInitialize)mRuns).BeginInit();
            SuspendLayout();
            // 
            // mRuns
            // 
            mRuns.AllowUserToAddRows = false;
            mRuns.AllowUserToDeleteRows = false;
            mRuns.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mRuns.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            mRuns.Columns.AddRange(new DataGridViewColumn[] { Number, ClassName, DriverName, RunNumber, Time, Cones, Gates, DNF, Split1, Split2 });
            mRuns.Location = new Point(12, 12);
            mRuns.MultiSelect = false;
            mRuns.Name = "mRuns";
            mRuns.RowHeadersVisible = false;
            mRuns.Size = new Size(660, 400);
            mRuns.TabIndex = 0;
            mRuns.CellValueChanged += OnCellValueChanged;
            mRuns.CurrentCellDirtyStateChanged += OnCurrentCellDirtyStateChanged;
            // 
            // columns: driver and run number are shown only
            // 
            Number.HeaderText = "Num";
            Number.ReadOnly = true;
            ClassName.HeaderText = "Class";
            ClassName.ReadOnly = true;
            DriverName.FillWeight = 200F;
            DriverName.HeaderText = "Name";
            DriverName.ReadOnly = true;
            RunNumber.HeaderText = "Run";
            RunNumber.ReadOnly = true;
            Time.HeaderText = "Raw Time";
            Cones.HeaderText = "Cones";
            Gates.HeaderText = "Gates";
            DNF.HeaderText = "DNF";
            Split1.HeaderText = "Split 1";
            Split2.HeaderText = "Split 2";
            // 
            // mRemove
            // 
            mRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mRemove.Location = new Point(12, 421);
            mRemove.Name = "mRemove";
            mRemove.Size = new Size(100, 27);
            mRemove.TabIndex = 1;
            mRemove.Text = "Remove Run";
            mRemove.UseVisualStyleBackColor = true;
            mRemove.Click += mRemove_Click;
            // 
            // mClose
            // 
            mClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            mClose.Location = new Point(584, 421);
            mClose.Name = "mClose";
            mClose.Size = new Size(88, 27);
            mClose.TabIndex = 2;
            mClose.Text = "Close";
            mClose.UseVisualStyleBackColor = true;
            mClose.Click += mClose_Click;
            // 
            // AuditWindowGrid
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = mClose;
            ClientSize = new Size(684, 460);
            Controls.Add(mClose);
            Controls.Add(mRemove);
            Controls.Add(mRuns);
            Name = "AuditWindowGrid";
            Text = "Audit";
            ((ISupportInitialize)mRuns).EndInit();
            ResumeLayout(false);
        }
    }
}
