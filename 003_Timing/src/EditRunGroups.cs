/*
 * Lets the user edit one event's run groups. FillGroups loads the group objects into both the
 * group list and the move-to drop-down, then rebuilds the class table through UpdateCarClasses.
 * The rename, add and remove handlers call FillGroups again afterwards, while moving classes
 * rebuilds only the table. Selecting a group copies its name into the text box that Rename reads.
 * Removal works only on the last group, and its classes and drivers are first reassigned to the
 * first group.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TimingShared;

namespace Timing
{
    /// <summary>
    /// Adds, renames and removes run groups, and moves whole classes between them. The main
    /// window's group list is refreshed when the dialog closes.
    /// </summary>
    public class EditRunGroups : Form
    {
        /// <summary>
        /// The event whose groups, classes and drivers are shown. Every edit here is made directly
        /// on that event's objects.
        /// </summary>
        protected Event mEvent = null;

        private IContainer components = null;
        private Label label1;
        private ListBox mGroups;
        private TextBox mName;
        private Button mRename;
        private Button mAdd;
        private Button mRemove;
        private Label label2;
        private ListView mClasses;
        private ColumnHeader ClassColumn;
        private ColumnHeader DriversColumn;
        private ColumnHeader GroupColumn;
        private ComboBox mMoveTo;
        private Button mMove;
        private Button mClose;

        public EditRunGroups(Event ev, EventWindow window)
        {
            mEvent = ev;
            // The controls must exist before FillGroups fills mGroups, mMoveTo and mClasses.
            InitializeComponent();
            FillGroups();
        }

        /// <summary>
        /// Refills the class list. A class whose drivers sit in several groups names each of
        /// them; a class without drivers shows its own group.
        /// </summary>
        public void UpdateCarClasses()
        {
            mClasses.Items.Clear();
            RunGroup[] groups = mEvent.GetRunGroups();
            foreach (CarClass carClass in mEvent.GetClasses().OrderBy(c => c.GetName()))
            {
                string where = "";
                // Each array index i is passed to GetClassCountInGroup, so names appear in the
                // order GetRunGroups returns them. For example, with groups Heat 1, Heat 2 and
                // Heat 3 and drivers counted in indexes 0 and 2, the cell reads "Heat 1, Heat 3".
                for (int i = 0; i < groups.Length; i++)
                {
                    if (0 < mEvent.GetClassCountInGroup(carClass, i))
                    {
                        where += (where.Length > 0 ? ", " : "") + groups[i].GetName();
                    }
                }
                // The class's own group is used only when no group counts any of its drivers. If
                // that group is also null, the cell stays empty.
                if (where.Length == 0 && carClass.GetRunGroup() != null)
                {
                    where = carClass.GetRunGroup().GetName();
                }
                ListViewItem item = new ListViewItem(new string[] { carClass.GetName(), carClass.Size().ToString(), where });
                // The Tag lets mMove_Click get the CarClass back from the selected rows.
                item.Tag = carClass;
                mClasses.Items.Add(item);
            }
        }

        /// <summary>
        /// The lists hold the RunGroup objects themselves, which show their names.
        /// </summary>
        private void FillGroups()
        {
            // Both lists are cleared first so that a rebuild leaves no stale or duplicate entries;
            // this also clears their selections.
            mGroups.Items.Clear();
            mMoveTo.Items.Clear();
            foreach (RunGroup group in mEvent.GetRunGroups())
            {
                mGroups.Items.Add(group);
                mMoveTo.Items.Add(group);
            }
            UpdateCarClasses();
        }

        private void mGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection is null while FillGroups clears the list; the text box then keeps the
            // last name.
            if (mGroups.SelectedItem != null)
            {
                mName.Text = mGroups.SelectedItem.ToString();
            }
        }

        private void mRename_Click(object sender, EventArgs e)
        {
            RunGroup group = (RunGroup)mGroups.SelectedItem;
            string name = mName.Text.Trim();
            RunGroup other = mEvent.FindRunGroup(name, false);
            if (group != null)
            {
                // An empty name is rejected, and so is a name held by another group. Renaming a
                // group to its own current name passes, because other is then the same object.
                if (name.Length == 0 || (other != null && other != group))
                {
                    MessageBox.Show("Please enter a name that no other run group has.", "Run Groups");
                    return;
                }
                group.SetName(name);
                // Re-adding the objects makes both lists show the new name.
                FillGroups();
            }
        }

        private void mAdd_Click(object sender, EventArgs e)
        {
            // New groups are named "Heat <n>", with the first number not in use.
            int n = mEvent.GetRunGroupSize() + 1;
            // Start at one past the group count and skip names in use. With Heat 1, Heat 2 and
            // Heat 4, n starts at 4, "Heat 4" is taken, and the new group is "Heat 5".
            while (mEvent.FindRunGroup("Heat " + n, false) != null)
            {
                n++;
            }
            mEvent.AddRunGroup("Heat " + n);
            FillGroups();
        }

        private void mRemove_Click(object sender, EventArgs e)
        {
            RunGroup[] groups = mEvent.GetRunGroups();
            RunGroup last = groups[groups.Length - 1];
            // The database keeps a group that runs point to, and the current group is in use.
            if (groups.Length < 2 || mEvent.IsReadOnly() || mEvent.GetDrivers().Any(d => d.GetRuns(mEvent.mOptions.mCourse1ID)
                .Concat(d.GetRuns(mEvent.mOptions.mCourse2ID)).Any(r => r.GetRunGroup() == last)) || last == mEvent.GetRunGroup())
            {
                // The check looks at every driver's runs on both courses named in the event
                // options.
                MessageBox.Show("The last run group cannot be removed while it is the only or the current group, or has runs.", "Run Groups");
                return;
            }
            // Its classes and drivers go to the first group here, so the group is empty when it is
            // removed; RemoveLastRunGroup's own move skips drivers as the group shrinks.
            foreach (CarClass carClass in mEvent.GetClasses())
            {
                if (carClass.GetRunGroup() == last)
                {
                    carClass.SetRunGroup(groups[0]);
                }
            }
            foreach (Driver driver in last.GetDrivers())
            {
                driver.SetRunGroup(groups[0]);
            }
            // Called only after the loops above have emptied the group; FillGroups then drops it
            // from both lists.
            mEvent.RemoveLastRunGroup();
            FillGroups();
        }

        private void mMove_Click(object sender, EventArgs e)
        {
            // With no target chosen in the drop-down, nothing moves.
            RunGroup group = (RunGroup)mMoveTo.SelectedItem;
            if (group != null)
            {
                // A class moves whole: the class and every one of its drivers.
                foreach (ListViewItem item in mClasses.SelectedItems)
                {
                    CarClass carClass = (CarClass)item.Tag;
                    carClass.SetRunGroup(group);
                    // ToArray snapshots the drivers, so the loop walks a fixed list even if
                    // SetRunGroup changes the class's collection.
                    foreach (Driver driver in carClass.GetDrivers().ToArray())
                    {
                        driver.SetRunGroup(group);
                    }
                }
                // The group lists are unchanged, so only the table is rebuilt and the drop-down
                // keeps its choice.
                UpdateCarClasses();
            }
        }

        private void mClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void EditRunGroups_FormClosed(object sender, FormClosedEventArgs e)
        {
            // FormClosed fires for the Close button, for Escape (mClose is the CancelButton) and
            // for the window's close box, so the event is notified however the dialog ends.
            mEvent.RunGroupsChangesDone();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the list and button handlers; mClose is also set as the form's CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            mGroups = new ListBox();
            mName = new TextBox();
            mRename = new Button();
            mAdd = new Button();
            mRemove = new Button();
            label2 = new Label();
            mClasses = new ListView();
            ClassColumn = new ColumnHeader();
            DriversColumn = new ColumnHeader();
            GroupColumn = new ColumnHeader();
            mMoveTo = new ComboBox();
            mMove = new Button();
            mClose = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Text = "Run Groups";
            // 
            // mGroups
            // 
            mGroups.ItemHeight = 15;
            mGroups.Location = new Point(12, 27);
            mGroups.Name = "mGroups";
            mGroups.Size = new Size(180, 244);
            mGroups.TabIndex = 0;
            mGroups.SelectedIndexChanged += mGroups_SelectedIndexChanged;
            // 
            // mName
            // 
            mName.Location = new Point(12, 280);
            mName.Name = "mName";
            mName.Size = new Size(110, 23);
            mName.TabIndex = 1;
            // 
            // mRename
            // 
            mRename.Location = new Point(128, 279);
            mRename.Name = "mRename";
            mRename.Size = new Size(64, 25);
            mRename.TabIndex = 2;
            mRename.Text = "Rename";
            mRename.UseVisualStyleBackColor = true;
            mRename.Click += mRename_Click;
            // 
            // mAdd
            // 
            mAdd.Location = new Point(12, 310);
            mAdd.Name = "mAdd";
            mAdd.Size = new Size(88, 27);
            mAdd.TabIndex = 3;
            mAdd.Text = "Add Group";
            mAdd.UseVisualStyleBackColor = true;
            mAdd.Click += mAdd_Click;
            // 
            // mRemove
            // 
            mRemove.Location = new Point(104, 310);
            mRemove.Name = "mRemove";
            mRemove.Size = new Size(88, 27);
            mRemove.TabIndex = 4;
            mRemove.Text = "Remove Last";
            mRemove.UseVisualStyleBackColor = true;
            mRemove.Click += mRemove_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(210, 9);
            label2.Name = "label2";
            label2.Text = "Classes";
            // 
            // mClasses
            // 
            mClasses.Columns.AddRange(new ColumnHeader[] { ClassColumn, DriversColumn, GroupColumn });
            mClasses.FullRowSelect = true;
            mClasses.HideSelection = false;
            mClasses.Location = new Point(210, 27);
            mClasses.Name = "mClasses";
            mClasses.Size = new Size(320, 244);
            mClasses.TabIndex = 5;
            mClasses.UseCompatibleStateImageBehavior = false;
            mClasses.View = View.Details;
            // 
            // columns
            // 
            ClassColumn.Text = "Class";
            ClassColumn.Width = 90;
            DriversColumn.Text = "Drivers";
            DriversColumn.Width = 60;
            GroupColumn.Text = "Run Group";
            GroupColumn.Width = 150;
            // 
            // mMoveTo
            // 
            mMoveTo.DropDownStyle = ComboBoxStyle.DropDownList;
            mMoveTo.Location = new Point(210, 280);
            mMoveTo.Name = "mMoveTo";
            mMoveTo.Size = new Size(150, 23);
            mMoveTo.TabIndex = 6;
            // 
            // mMove
            // 
            mMove.Location = new Point(366, 279);
            mMove.Name = "mMove";
            mMove.Size = new Size(100, 25);
            mMove.TabIndex = 7;
            mMove.Text = "Move Classes";
            mMove.UseVisualStyleBackColor = true;
            mMove.Click += mMove_Click;
            // 
            // mClose
            // 
            mClose.Location = new Point(442, 310);
            mClose.Name = "mClose";
            mClose.Size = new Size(88, 27);
            mClose.TabIndex = 8;
            mClose.Text = "Close";
            mClose.UseVisualStyleBackColor = true;
            mClose.Click += mClose_Click;
            // 
            // EditRunGroups
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = mClose;
            ClientSize = new Size(542, 349);
            Controls.Add(mClose);
            Controls.Add(mMove);
            Controls.Add(mMoveTo);
            Controls.Add(mClasses);
            Controls.Add(label2);
            Controls.Add(mRemove);
            Controls.Add(mAdd);
            Controls.Add(mRename);
            Controls.Add(mName);
            Controls.Add(mGroups);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EditRunGroups";
            Text = "Run Groups";
            FormClosed += EditRunGroups_FormClosed;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
