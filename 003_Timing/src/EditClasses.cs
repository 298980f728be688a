/*
 * Edits one event's car classes in a grid, with entry fields below it. Selecting a row copies its
 * class into the fields. Add, Change and Delete read those fields through GetFields, write through
 * CarClass and Event, and then call Changed. Changed rebuilds the grid with the affected class
 * selected and notifies the owning EventWindow. Changing a class's run group also moves every
 * driver in that class to the new group.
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
    /// Lists the event's car classes and adds, changes and deletes them. It is modeless: the window
    /// is told after every change and when the form closes.
    /// </summary>
    public class EditClasses : Form
    {
        /// <summary>
        /// Source and store of the classes and run groups; every read and write here goes through
        /// it or through its CarClass objects.
        /// </summary>
        protected Event mEvent = null;
        /// <summary>
        /// Owner notified by Changed after each edit, and by FormClosed when this form closes.
        /// </summary>
        protected EventWindow mWindow = null;

        private IContainer components = null;
        private DataGridView mClasses;
        private DataGridViewTextBoxColumn ClassName;
        private DataGridViewTextBoxColumn Index;
        private DataGridViewTextBoxColumn Description;
        private DataGridViewTextBoxColumn Group;
        private DataGridViewCheckBoxColumn Novice;
        private DataGridViewTextBoxColumn Drivers;
        private Label label1;
        private TextBox mName;
        private Label label2;
        private TextBox mIndex;
        private CheckBox mIndexed;
        private Label label3;
        private TextBox mDescription;
        private Label label4;
        private ComboBox mGroup;
        private CheckBox mNovice;
        private Button mAdd;
        private Button mUpdate;
        private Button mDelete;
        private Button mClose;

        public EditClasses(Event ev, EventWindow window)
        {
            mEvent = ev;
            mWindow = window;
            InitializeComponent();
            FillClasses(null);
        }

        /// <summary>
        /// Refills the group choices and the grid, selecting the given class. Each row's Tag is
        /// its CarClass.
        /// </summary>
        private void FillClasses(CarClass selected)
        {
            // The group choices are rebuilt on every fill so they match the event's current
            // groups; GetFields maps the chosen name back to a RunGroup.
            mGroup.Items.Clear();
            foreach (RunGroup group in mEvent.GetRunGroups())
            {
                mGroup.Items.Add(group.GetName());
            }
            mClasses.Rows.Clear();
            // Rows are sorted by name, so a renamed class may move; the class to select is matched
            // by reference, not by row position.
            foreach (CarClass carClass in mEvent.GetClasses().OrderBy(c => c.GetName()))
            {
                RunGroup group = carClass.GetRunGroup();
                // Cells follow the column order Class, Index, Description, Run Group, Novice,
                // Drivers; an indexed class shows "Indexed", and an index of 1.2 shows as 1.200.
                int row = mClasses.Rows.Add(carClass.GetName(),
                  carClass.IsIndexed() ? "Indexed" : carClass.GetIndex().ToString("0.000"),
                  carClass.GetDescription(), group == null ? "" : group.GetName(), carClass.IsNovice(), carClass.Size());
                mClasses.Rows[row].Tag = carClass;
                if (carClass == selected)
                {
                    mClasses.CurrentCell = mClasses.Rows[row].Cells[0];
                }
            }
            // The fields follow the selection even when the grid raised no event for it.
            OnSelectionChanged(null, null);
        }

        private CarClass GetSelected()
        {
            // MultiSelect is off and whole rows are selected, so at most one row can be here.
            if (mClasses.SelectedRows.Count > 0)
            {
                return (CarClass)mClasses.SelectedRows[0].Tag;
            }
            return null;
        }

        /// <summary>
        /// Shows the selected class in the fields below the grid. Only a class that no driver is
        /// in, or uses as index class, can be deleted.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            CarClass carClass = GetSelected();
            mUpdate.Enabled = carClass != null;
            // Only the driver count is checked here; the index-class rule is checked only when
            // Delete is clicked.
            mDelete.Enabled = carClass != null && carClass.Size() == 0;
            if (carClass != null)
            {
                mName.Text = carClass.GetName();
                mIndexed.Checked = carClass.IsIndexed();
                mIndex.Text = carClass.IsIndexed() ? "" : carClass.GetIndex().ToString("0.000");
                mDescription.Text = carClass.GetDescription();
                // A class without a run group is offered the first one.
                RunGroup group = carClass.GetRunGroup();
                // IndexOf gives -1 for a name that is not in the list, and Math.Max turns that
                // into 0 as well.
                mGroup.SelectedIndex = group == null ? 0 : Math.Max(0, mGroup.Items.IndexOf(group.GetName()));
                mNovice.Checked = carClass.IsNovice();
            }
        }

        private void mIndexed_CheckedChanged(object sender, EventArgs e)
        {
            // An indexed class takes each driver's index class, so it has no index of its own.
            mIndex.Enabled = !mIndexed.Checked;
        }

        /// <summary>
        /// Reads the fields for carClass (null when adding). The name must be new to the event, the
        /// index a positive number unless Indexed is checked, and a run group chosen.
        /// </summary>
        private bool GetFields(CarClass carClass, out string name, out double index, out RunGroup group)
        {
            // Names are trimmed and upper-cased before the duplicate check, so " stx" is stored
            // and compared as "STX".
            name = mName.Text.Trim().ToUpper();
            index = 0.0;
            group = mEvent.FindRunGroup(mGroup.Text, false);
            CarClass other = mEvent.FindCarClass(name, false, null);
            // Finding the class being edited is not a clash, so Change with an unchanged name
            // passes; when adding, carClass is null, so any match fails.
            if (name.Length == 0 || (other != null && other != carClass))
            {
                MessageBox.Show("Please enter a class name that the event does not have yet.", "Classes");
                return false;
            }
            // With Indexed checked, TryParse is skipped and index stays 0.0; otherwise "0", "-1"
            // or text that does not parse is rejected, and "0.95" passes as 0.95.
            if (!mIndexed.Checked && (!double.TryParse(mIndex.Text, out index) || index <= 0.0))
            {
                MessageBox.Show("Please enter an index above 0, or check Indexed.", "Classes");
                return false;
            }
            if (group == null)
            {
                MessageBox.Show("Please choose a run group.", "Classes");
                return false;
            }
            return true;
        }

        private void mAdd_Click(object sender, EventArgs e)
        {
            string name;
            double index;
            RunGroup group;
            if (GetFields(null, out name, out index, out group))
            {
                // The constructor writes the class to the database. The two setters keep the
                // per-class index and novice defaults that EditDriver and later events read.
                CarClass carClass = new CarClass(mEvent, name, mIndexed.Checked ? 0.0 : index, mDescription.Text, group, mNovice.Checked);
                carClass.SetIndex(mIndexed.Checked, index);
                carClass.SetNovice(mNovice.Checked);
                // A new class is never a rename, so only the class list is redrawn.
                Changed(carClass, false);
            }
        }

        private void mUpdate_Click(object sender, EventArgs e)
        {
            CarClass carClass = GetSelected();
            string name;
            double index;
            RunGroup group;
            if (carClass != null && GetFields(carClass, out name, out index, out group))
            {
                // Taken before SetName; compared after it, the result would always be false.
                bool renamed = name != carClass.GetName();
                // The name goes first, so the index and novice defaults are stored under it.
                carClass.SetName(name);
                carClass.SetIndex(mIndexed.Checked, index);
                carClass.SetNovice(mNovice.Checked);
                carClass.SetDescription(mDescription.Text);
                // SetRunGroup writes the whole class when the group changes; otherwise the other
                // fields are written here.
                if (group == carClass.GetRunGroup())
                {
                    mEvent.UpdateCarClass(carClass);
                }
                else
                {
                    carClass.SetRunGroup(group);
                }
                // A class runs in one group, so its drivers follow it.
                foreach (Driver driver in carClass.GetDrivers().ToArray())
                {
                    driver.SetRunGroup(group);
                }
                Changed(carClass, renamed);
            }
        }

        private void mDelete_Click(object sender, EventArgs e)
        {
            CarClass carClass = GetSelected();
            // Repeats the rule that enables the button, so a class with drivers is never deleted.
            if (carClass != null && carClass.Size() == 0)
            {
                // A class with no drivers of its own can still be the index class of other
                // drivers, and that also blocks the delete.
                if (mEvent.GetDrivers().Any(d => d.GetIndexClass() == carClass))
                {
                    MessageBox.Show("Drivers use this class as their index class.", "Cannot delete class");
                    return;
                }
                mEvent.DeleteCarClass(carClass);
                // No class is passed, so the refilled grid selects no class by name.
                Changed(null, false);
            }
        }

        /// <summary>
        /// A rename also changes the driver strings in the main window, so that is redrawn too.
        /// </summary>
        private void Changed(CarClass carClass, bool renamed)
        {
            // The grid is rebuilt before the window is told, so the new list and selection are in
            // place first.
            FillClasses(carClass);
            mWindow.ClassesChanged();
            if (renamed)
            {
                mWindow.EventChanged();
            }
        }

        private void mClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs whether the form is closed by the Close button, by Escape through CancelButton or
        /// from the title bar, so the window hears of every close.
        /// </summary>
        private void EditClasses_FormClosed(object sender, FormClosedEventArgs e)
        {
            mWindow.CloseEditClasses();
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
        /// The grid is read-only with single full-row selection, and its SelectionChanged event
        /// feeds OnSelectionChanged; edits happen only through the fields and buttons.
        /// </summary>
        private void InitializeComponent()
        {
            mClasses = new DataGridView();
            ClassName = new DataGridViewTextBoxColumn();
            Index = new DataGridViewTextBoxColumn();
            Description = new DataGridViewTextBoxColumn();
            Group = new DataGridViewTextBoxColumn();
            Novice = new DataGridViewCheckBoxColumn();
            Drivers = new DataGridViewTextBoxColumn();
            label1 = new Label();
            mName = new TextBox();
            label2 = new Label();
            mIndex = new TextBox();
            mIndexed = new CheckBox();
            label3 = new Label();
            mDescription = new TextBox();
            label4 = new Label();
            mGroup = new ComboBox();
            mNovice = new CheckBox();
            mAdd = new Button();
            mUpdate = new Button();
            mDelete = new Button();
            mClose = new Button();
            ((ISupportInitialize)mClasses).BeginInit();
            SuspendLayout();
            // 
            // mClasses
            // 
            mClasses.AllowUserToAddRows = false;
            mClasses.AllowUserToDeleteRows = false;
            mClasses.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mClasses.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            mClasses.Columns.AddRange(new DataGridViewColumn[] { ClassName, Index, Description, Group, Novice, Drivers });
            mClasses.Location = new Point(12, 12);
            mClasses.MultiSelect = false;
            mClasses.Name = "mClasses";
            mClasses.ReadOnly = true;
            mClasses.RowHeadersVisible = false;
            mClasses.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            mClasses.Size = new Size(560, 300);
            mClasses.TabIndex = 0;
            mClasses.SelectionChanged += OnSelectionChanged;
            // 
            // columns
            // 
            ClassName.HeaderText = "Class";
            ClassName.Name = "ClassName";
            Index.HeaderText = "Index";
            Index.Name = "Index";
            Description.FillWeight = 200F;
            Description.HeaderText = "Description";
            Description.Name = "Description";
            Group.HeaderText = "Run Group";
            Group.Name = "Group";
            Novice.FillWeight = 60F;
            Novice.HeaderText = "Novice";
            Novice.Name = "Novice";
            Drivers.FillWeight = 60F;
            Drivers.HeaderText = "Drivers";
            Drivers.Name = "Drivers";
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new Point(12, 325);
            label1.Name = "label1";
            label1.Text = "Name";
            // 
            // mName
            // 
            mName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mName.Location = new Point(90, 322);
            mName.Name = "mName";
            mName.Size = new Size(120, 23);
            mName.TabIndex = 1;
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label2.AutoSize = true;
            label2.Location = new Point(230, 325);
            label2.Name = "label2";
            label2.Text = "Index";
            // 
            // mIndex
            // 
            mIndex.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mIndex.Location = new Point(280, 322);
            mIndex.Name = "mIndex";
            mIndex.Size = new Size(70, 23);
            mIndex.TabIndex = 2;
            // 
            // mIndexed
            // 
            mIndexed.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mIndexed.AutoSize = true;
            mIndexed.Location = new Point(365, 324);
            mIndexed.Name = "mIndexed";
            mIndexed.TabIndex = 3;
            mIndexed.Text = "Indexed";
            mIndexed.UseVisualStyleBackColor = true;
            mIndexed.CheckedChanged += mIndexed_CheckedChanged;
            // 
            // label3
            // 
            label3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Location = new Point(12, 354);
            label3.Name = "label3";
            label3.Text = "Description";
            // 
            // mDescription
            // 
            mDescription.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mDescription.Location = new Point(90, 351);
            mDescription.Name = "mDescription";
            mDescription.Size = new Size(260, 23);
            mDescription.TabIndex = 4;
            // 
            // label4
            // 
            label4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label4.AutoSize = true;
            label4.Location = new Point(12, 383);
            label4.Name = "label4";
            label4.Text = "Run Group";
            // 
            // mGroup
            // 
            mGroup.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mGroup.DropDownStyle = ComboBoxStyle.DropDownList;
            mGroup.Location = new Point(90, 380);
            mGroup.Name = "mGroup";
            mGroup.Size = new Size(120, 23);
            mGroup.TabIndex = 5;
            // 
            // mNovice
            // 
            mNovice.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mNovice.AutoSize = true;
            mNovice.Location = new Point(230, 382);
            mNovice.Name = "mNovice";
            mNovice.TabIndex = 6;
            mNovice.Text = "Novice";
            mNovice.UseVisualStyleBackColor = true;
            // 
            // mAdd
            // 
            mAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mAdd.Location = new Point(12, 415);
            mAdd.Name = "mAdd";
            mAdd.Size = new Size(88, 27);
            mAdd.TabIndex = 7;
            mAdd.Text = "Add";
            mAdd.UseVisualStyleBackColor = true;
            mAdd.Click += mAdd_Click;
            // 
            // mUpdate
            // 
            mUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mUpdate.Location = new Point(106, 415);
            mUpdate.Name = "mUpdate";
            mUpdate.Size = new Size(88, 27);
            mUpdate.TabIndex = 8;
            mUpdate.Text = "Change";
            mUpdate.UseVisualStyleBackColor = true;
            mUpdate.Click += mUpdate_Click;
            // 
            // mDelete
            // 
            mDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mDelete.Location = new Point(200, 415);
            mDelete.Name = "mDelete";
            mDelete.Size = new Size(88, 27);
            mDelete.TabIndex = 9;
            mDelete.Text = "Delete";
            mDelete.UseVisualStyleBackColor = true;
            mDelete.Click += mDelete_Click;
            // 
            // mClose
            // 
            mClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            mClose.Location = new Point(484, 415);
            mClose.Name = "mClose";
            mClose.Size = new Size(88, 27);
            mClose.TabIndex = 10;
            mClose.Text = "Close";
            mClose.UseVisualStyleBackColor = true;
            mClose.Click += mClose_Click;
            // 
            // EditClasses
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = mClose;
            ClientSize = new Size(584, 454);
            Controls.Add(mClose);
            Controls.Add(mDelete);
            Controls.Add(mUpdate);
            Controls.Add(mAdd);
            Controls.Add(mNovice);
            Controls.Add(mGroup);
            Controls.Add(label4);
            Controls.Add(mDescription);
            Controls.Add(label3);
            Controls.Add(mIndexed);
            Controls.Add(mIndex);
            Controls.Add(label2);
            Controls.Add(mName);
            Controls.Add(label1);
            Controls.Add(mClasses);
            Name = "EditClasses";
            Text = "Classes";
            FormClosed += EditClasses_FormClosed;
            ((ISupportInitialize)mClasses).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
