/*
 * Dialog for editing a season's settings and its points table. The constructor copies a season's
 * values into the controls and, when index points are off, fills the grid with one numbered row
 * per point. Every edit runs ValidateValues, which enables OK only for a usable entry. After the
 * dialog returns OK, the caller passes a season to SetSeason, which calls Setup first and then
 * Count once per grid row.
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
    public partial class EditSeason : Form
    {
        /// <summary>
        /// Season passed to the constructor; it may be null, in which case the controls keep their
        /// designer defaults.
        /// </summary>
        private Season mSeason = null;
        public EditSeason(Season season)
        {
            InitializeComponent();
            mSeason = season;

            // Setting these control values raises their change handlers, so validation and grid
            // renumbering already run while the dialog is loading.
            if (season != null)
            {
                mName.Text = season.GetName();
                mCount.Value = season.GetCount();
                mIndex.Checked = season.GetUseIndex();
                mEvents.Value = season.GetEventCount();
                mMultiple.Checked = season.GetMultiple();

                // The grid is filled only in table mode; with index points on, any stored list is
                // left out.
                if (mIndex.Checked == false)
                {
                    List<int> points = season.GetPoints();
                    int pos = 1;
                    foreach (int p in points)
                    {
                        DataGridViewRow row = new DataGridViewRow();
                        DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                        cell.Value = pos++;
                        row.Cells.Add(cell);
                        cell = new DataGridViewTextBoxCell();
                        cell.Value = p;
                        row.Cells.Add(cell);

                        mPoints.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the dialog's fields into the given season. Points are passed one row at a time,
        /// top to bottom, so grid order is the order received; the grid's blank new row is no place.
        /// </summary>
        public void SetSeason(Season season)
        {
            // Setup must come before the Count calls, so that the points are added to a season
            // that already has its new settings.
            season.Setup(mName.Text, mIndex.Checked, Convert.ToInt32(mCount.Value), Convert.ToInt32(mEvents.Value), mMultiple.Checked);
            if (mIndex.Checked == false)
            {
                for (int i = 0; i < mPoints.Rows.Count && !mPoints.Rows[i].IsNewRow; i++)
                {
                    // Converts the cell as it stands. It relies on OK having been enabled only
                    // after ValidateValues found each row up to the placeholder to be a positive
                    // whole number.
                    season.Count(Convert.ToInt32(mPoints.Rows[i].Cells[1].Value));
                }
            }
        }

        /// <summary>
        /// With index points on, the table cannot be edited. Validation runs again because the rule
        /// for OK depends on this mode.
        /// </summary>
        private void mIndex_CheckedChanged(object sender, EventArgs e)
        {
            mAdd.Enabled = !mIndex.Checked;
            mRemove.Enabled = !mIndex.Checked;
            mPoints.Enabled = !mIndex.Checked;
            ValidateValues();
        }

        private void mAdd_Click(object sender, EventArgs e)
        {
            // The blank row is numbered by OnRowsAdded, but it holds no points until the user
            // types some, so OK stays disabled meanwhile.
            mPoints.Rows.Add();
            ValidateValues();
        }

        private void mRemove_Click(object sender, EventArgs e)
        {
            // The row of the current cell goes and the rest are renumbered; the grid's blank new
            // row cannot be removed.
            if (mPoints.CurrentRow != null && !mPoints.CurrentRow.IsNewRow)
            {
                mPoints.Rows.Remove(mPoints.CurrentRow);
                // The handler ignores its arguments, so it is called directly here to renumber the
                // rows left after the removal.
                OnRowsAdded(null, null);
                ValidateValues();
            }
        }

        private void mOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void mCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void OnNameChanged(object sender, EventArgs e)
        {
            ValidateValues();
        }

        private void OnCountChanged(object sender, EventArgs e)
        {
            ValidateValues();
        }

        private void OnPointsChanged(object sender, DataGridViewCellEventArgs e)
        {
            ValidateValues();
        }

        /// <summary>
        /// Runs after each change to the name, the count, the mode or the points. It enables OK
        /// only when the name is not empty, the count is between 1 and 99, and either index mode is
        /// on or the table is valid.
        /// </summary>
        private void ValidateValues()
        {
            bool ok = false;
            if (mName.TextLength > 0 &&
                mCount.Value > 0 &&
                (mCount.Value < 100))
            {
                if (mIndex.Checked == true)
                {
                    ok = true;
                }
                else if (mPoints.Rows.Count > 0)
                {
                    // A cell that holds no whole number reads as 0, which is refused like a
                    // blank one.
                    int points;
                    int.TryParse(Convert.ToString(mPoints.Rows[0].Cells[1].Value), out points);
                    if (points > 0)
                    {
                        // Rows.Count includes the blank new-row placeholder that DataGridView adds
                        // by default. Its null value reads as 0, so the loop stops there. For
                        // example, with entries 10, 8 and 5 plus the placeholder, Count is 4, the
                        // loop breaks at i = 3, and 3 equals Count - 1.
                        int i = 1;
                        for (; i < mPoints.Rows.Count; i++)
                        {
                            int next;
                            int.TryParse(Convert.ToString(mPoints.Rows[i].Cells[1].Value), out next);
                            // Each later row is compared with the first row's value, which stays
                            // fixed, not with the row just above it. So 10, 8, 9 passes, while 10,
                            // 12 stops at the second row.
                            if ((next <= 0) || (next > points))
                            {
                                break;
                            }
                        }
                        // An early break leaves i below Count - 1, so any zero, blank or too-large
                        // row before the placeholder keeps OK disabled.
                        ok = (i == (mPoints.Rows.Count - 1));
                    }
                }
            }
            mOK.Enabled = ok;
        }

        /// <summary>
        /// Numbers every row from 1, including the placeholder. After removing the middle of three
        /// rows, for example, the rows read 1 and 2 and the placeholder reads 3.
        /// </summary>
        private void OnRowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            for (int i = 0; i < mPoints.Rows.Count; i++)
            {
                mPoints.Rows[i].Cells[0].Value = i + 1;
            }
        }
    }


    partial class EditSeason
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            mName = new TextBox();
            label2 = new Label();
            mCount = new NumericUpDown();
            mIndex = new CheckBox();
            mPoints = new DataGridView();
            Pos = new DataGridViewTextBoxColumn();
            Points = new DataGridViewTextBoxColumn();
            mAdd = new Button();
            mRemove = new Button();
            mOK = new Button();
            mCancel = new Button();
            label3 = new Label();
            mEvents = new NumericUpDown();
            mMultiple = new CheckBox();
            ((ISupportInitialize)mCount).BeginInit();
            ((ISupportInitialize)mPoints).BeginInit();
            ((ISupportInitialize)mEvents).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(64, 9);
            label1.Name = "label1";
            label1.Size = new Size(39, 15);
            label1.TabIndex = 0;
            label1.Text = "Name";
            // 
            // mName
            // 
            mName.Location = new Point(109, 6);
            mName.Name = "mName";
            mName.Size = new Size(204, 23);
            mName.TabIndex = 1;
            mName.TextChanged += OnNameChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(172, 37);
            label2.Name = "label2";
            label2.Size = new Size(91, 15);
            label2.TabIndex = 2;
            label2.Text = "Events to Count";
            // 
            // mCount
            // 
            mCount.Location = new Point(269, 35);
            mCount.Name = "mCount";
            mCount.Size = new Size(44, 23);
            mCount.TabIndex = 3;
            mCount.ValueChanged += OnCountChanged;
            // 
            // mIndex
            // 
            mIndex.AutoSize = true;
            mIndex.Location = new Point(12, 64);
            mIndex.Name = "mIndex";
            mIndex.Size = new Size(113, 19);
            mIndex.TabIndex = 4;
            mIndex.Text = "Use Index Points";
            mIndex.UseVisualStyleBackColor = true;
            mIndex.CheckedChanged += mIndex_CheckedChanged;
            // 
            // mPoints
            // 
            mPoints.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            mPoints.Columns.AddRange(new DataGridViewColumn[] { Pos, Points });
            mPoints.Location = new Point(12, 89);
            mPoints.Name = "mPoints";
            mPoints.RowTemplate.Height = 25;
            mPoints.Size = new Size(220, 349);
            mPoints.TabIndex = 5;
            mPoints.CellValueChanged += OnPointsChanged;
            mPoints.RowsAdded += OnRowsAdded;
            // 
            // Pos
            // 
            Pos.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            Pos.HeaderText = "Pos";
            Pos.MaxInputLength = 3;
            Pos.Name = "Pos";
            Pos.ReadOnly = true;
            Pos.SortMode = DataGridViewColumnSortMode.NotSortable;
            Pos.Width = 50;
            // 
            // Points
            // 
            Points.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            Points.HeaderText = "Points";
            Points.MaxInputLength = 5;
            Points.Name = "Points";
            Points.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // mAdd
            // 
            mAdd.Location = new Point(238, 115);
            mAdd.Name = "mAdd";
            mAdd.Size = new Size(75, 23);
            mAdd.TabIndex = 6;
            mAdd.Text = "Add";
            mAdd.UseVisualStyleBackColor = true;
            mAdd.Click += mAdd_Click;
            // 
            // mRemove
            // 
            mRemove.Location = new Point(238, 144);
            mRemove.Name = "mRemove";
            mRemove.Size = new Size(75, 23);
            mRemove.TabIndex = 7;
            mRemove.Text = "Remove";
            mRemove.UseVisualStyleBackColor = true;
            mRemove.Click += mRemove_Click;
            // 
            // mOK
            // 
            mOK.Location = new Point(238, 415);
            mOK.Name = "mOK";
            mOK.Size = new Size(75, 23);
            mOK.TabIndex = 8;
            mOK.Text = "OK";
            mOK.UseVisualStyleBackColor = true;
            mOK.Click += mOK_Click;
            // 
            // mCancel
            // 
            mCancel.Location = new Point(238, 386);
            mCancel.Name = "mCancel";
            mCancel.Size = new Size(75, 23);
            mCancel.TabIndex = 9;
            mCancel.Text = "Cancel";
            mCancel.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 37);
            label3.Name = "label3";
            label3.Size = new Size(41, 15);
            label3.TabIndex = 10;
            label3.Text = "Events";
            // 
            // mEvents
            // 
            mEvents.Location = new Point(59, 35);
            mEvents.Name = "mEvents";
            mEvents.Size = new Size(44, 23);
            mEvents.TabIndex = 11;
            // 
            // mMultiple
            // 
            mMultiple.AutoSize = true;
            mMultiple.Location = new Point(171, 64);
            mMultiple.Name = "mMultiple";
            mMultiple.Size = new Size(142, 19);
            mMultiple.TabIndex = 12;
            mMultiple.Text = "Allow multiple classes";
            mMultiple.UseVisualStyleBackColor = true;
            // 
            // EditSeason
            // 
            AcceptButton = mOK;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = mCancel;
            ClientSize = new Size(325, 450);
            Controls.Add(mMultiple);
            Controls.Add(mEvents);
            Controls.Add(label3);
            Controls.Add(mCancel);
            Controls.Add(mOK);
            Controls.Add(mRemove);
            Controls.Add(mAdd);
            Controls.Add(mPoints);
            Controls.Add(mIndex);
            Controls.Add(mCount);
            Controls.Add(label2);
            Controls.Add(mName);
            Controls.Add(label1);
            Name = "EditSeason";
            Text = "Season";
            ((ISupportInitialize)mCount).EndInit();
            ((ISupportInitialize)mPoints).EndInit();
            ((ISupportInitialize)mEvents).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label label1;
        private TextBox mName;
        private Label label2;
        private NumericUpDown mCount;
        private CheckBox mIndex;
        /// <summary>
        /// Column 0 holds the read-only position and column 1 holds the points. SetSeason and
        /// ValidateValues read column 1 by index.
        /// </summary>
        private DataGridView mPoints;
        private DataGridViewTextBoxColumn Pos;
        private DataGridViewTextBoxColumn Points;
        private Button mAdd;
        private Button mRemove;
        private Button mOK;
        private Button mCancel;
        private Label label3;
        private NumericUpDown mEvents;
        private CheckBox mMultiple;
    }
}
