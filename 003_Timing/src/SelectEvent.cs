/*
 * Lets the user pick an existing event or create one, grouped by season. The constructor asks the
 * data object for seasons and events, and it calls back NewSeason and Event, which fill mSeasons,
 * the season list box and the per-season sets in mSeasonEvents. Selecting a season rebuilds the
 * event list from those sets and, for seasons with a nonzero event count, adds placeholder rows
 * for unfilled slots. A stored event goes to the parent through SetEvent; a placeholder or a
 * free-standing new event is edited in EditEvent and passed to the parent's AddEvent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TimingShared;

namespace Timing
{
    public class SelectEvent : Form, GetEventListInterface, GetSeasonListInterface
    {
        protected EventWindow mParent;
        private Event mEvent;
        private Dictionary<string, Season> mSeasons = new Dictionary<string, Season>();
        // Map from season name to the events in the season
        private Dictionary<string, SortedSet<Options>> mSeasonEvents = new Dictionary<string, SortedSet<Options>>();
        bool mInSeason;

        private System.ComponentModel.IContainer components = null;
        private ListView mEvents;
        private ColumnHeader NameColumn;
        private ColumnHeader CreatedColumn;
        private Button NewEvent;
        private Button mOKButton;
        private Button mCancelButton;
        private Button mDelete;
        private ListBox mSeasonList;
        private Label label1;
        private Label label2;
        private Button mNewSeason;
        private Button mEditSeason;

        public SelectEvent(EventWindow parent, Event ev)
        {
            InitializeComponent();
            mParent = parent;
            mEvent = ev;            // Used for database access
            // Both loads run through the callbacks below, so they must follow InitializeComponent,
            // which creates mSeasonList; Edit Season stays off until a season is selected.
            mEvent.GetSeasonList(this);
            mEvent.GetEventList(this);
            mEditSeason.Enabled = false;
        }

        /////////////////////////////
        //
        // Retrieve data from the database. 

        // Callback for individual events. Save the data into the correct place in mSeasonEvents.
        public void Event(Options options)
        {
            // The season name is rewritten on the options itself, so later lookups by mSeasonName,
            // as in mDelete_Click, use the same "No Season" key.
            if ("" == options.mSeasonName)
            {
                options.mSeasonName = "No Season";
            }
            if (!mSeasonEvents.ContainsKey(options.mSeasonName))
            {
                mSeasonEvents.Add(options.mSeasonName, new SortedSet<Options>(new SeasonComparator()));
            }
            mSeasonEvents[options.mSeasonName].Add(options);
        }

        // Callback for the Season list
        public Season NewSeason(int id, string name, bool useIndex, int events, int count, bool multiple)
        {
            // Seasons are keyed by name, so a repeated name makes Dictionary.Add throw; the list
            // box holds the same names, which the handlers use as keys into mSeasons.
            Season season = new Season(id, name, useIndex, events, count, multiple);
            mSeasons.Add(name, season);
            mSeasonList.Items.Add(name);
            return season;
        }

        //
        ////////////////////////////


        private void NewEvent_Click(object sender, EventArgs e)
        {
            // In a season with slots this button creates the selected placeholder, which
            // OKButton_Click already handles; otherwise the form closes only if the parent accepts
            // the new event.
            if (mInSeason)
            {
                OKButton_Click(sender, e);
                return;
            }
            Options options = new Options();
            EditEvent dlg = new EditEvent(options);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                dlg.GetOptions(options);
                if (mParent.AddEvent(options))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// Also wired to double-click on the list. A row whose event ID is 0 is a placeholder: a
        /// new Options carrying its name, slot and the selected season's name and ID is edited and
        /// then added through the parent. A row with a nonzero ID is handed to the parent with
        /// SetEvent. Setting DialogResult closes the form when it was opened with ShowDialog.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection items = mEvents.SelectedItems;
            Options options = null;
            foreach (ListViewItem item in items)
            {
                options = (Options)item.Tag;
                if (0 == options.mEventID)
                {
                    Options newOptions = new Options();
                    newOptions.mName = options.mName;
                    string seasonName = (string)mSeasonList.SelectedItem;
                    Season season = mSeasons[seasonName];
                    newOptions.mSeasonName = seasonName;
                    newOptions.mSeasonEvent = options.mSeasonEvent;
                    newOptions.mSeasonID = season.GetID();
                    EditEvent dlg = new EditEvent(newOptions);
                    if (DialogResult.OK == dlg.ShowDialog())
                    {
                        dlg.GetOptions(newOptions);
                        if (mParent.AddEvent(newOptions))
                        {
                            DialogResult = DialogResult.OK;
                        }
                    }
                }
            }

            if (options != null && 0 != options.mEventID)
            {
                mParent.SetEvent(options);
                DialogResult = DialogResult.OK;
            }
        }

        private void mEvents_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection items = mEvents.SelectedItems;
            mOKButton.Enabled = items.Count > 0;
            // MultiSelect is off, so this is the only selection case; Archive applies only to
            // stored events, and the New/Create button is enabled for a placeholder, or for any
            // row outside a slotted season.
            if (1 == items.Count)
            {
                Options options = (Options)items[0].Tag;
                mDelete.Enabled = options.mEventID != 0;
                NewEvent.Enabled = (options.mEventID == 0 || false == mInSeason);
            }
            else
                mDelete.Enabled = false;
        }

        private void mDelete_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in mEvents.SelectedItems)
            {
                Options options = (Options)item.Tag;
                DialogResult showResult = MessageBox.Show("Are you sure you want to archive the " + item.Text
                    + " event? This cannot be undone.", "Confirm Delete", MessageBoxButtons.YesNo);
                if (DialogResult.Yes == showResult)
                {
                    // The slot is read before deletion so a placeholder can refill it.
                    int slot = options.mSeasonEvent;
                    mEvent.DeleteEvent(options.mEventID);
                    mEvents.Items.Remove(item);
                    // Seasonless events already carry "No Season" here, so the key exists.
                    mSeasonEvents[options.mSeasonName].Remove(options);
                    if (mInSeason)
                    {
                        string key = (string)mSeasonList.SelectedItem;
                        Options newOptions = new Options();
                        newOptions.mSeasonEvent = slot;
                        newOptions.mSeasonName = key;
                        newOptions.mName = key + "#" + slot.ToString();
                        ListViewItem li = new ListViewItem(newOptions.mName);
                        li.Tag = newOptions;
                        ListViewItem.ListViewSubItem comment = new ListViewItem.ListViewSubItem();
                        comment.Text = "";
                        li.SubItems.Add(comment);
                        // Inserting at slot - 1 returns the placeholder to its slot position; slot
                        // 2 lands at index 1.
                        mEvents.Items.Insert(slot - 1, li);
                    }
                }
            }
        }

        private void mNewSeason_Click(object sender, EventArgs e)
        {
            EditSeason dlg = new EditSeason(null);
            // The ID is taken before the dialog opens; the season is saved with AddSeason only
            // after OK.
            Season season = new Season(mEvent, mEvent.GetNextID("season"));
            if (DialogResult.OK == dlg.ShowDialog())
            {
                dlg.SetSeason(season);
                ListViewItem lvi = new ListViewItem(season.GetName());
                lvi.Tag = season;
                // The name goes into both the list box and mSeasons because the selection handlers
                // look seasons up by list box text.
                mSeasonList.Items.Add(season.GetName());
                mSeasons.Add(season.GetName(), season);
                mEvent.AddSeason(season);
            }
        }

        private void mEditSeason_Click(object sender, EventArgs e)
        {
            // The button is enabled only in mSeasonList_SelectedIndexChanged, so a season is
            // selected here.
            string key = (string)mSeasonList.SelectedItem;
            Season season = mSeasons[key];
            EditSeason dlg = new EditSeason(season);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                dlg.SetSeason(season);
                mEvent.UpdateSeason(season);
            }
        }

        private void mSeasonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection leaves the event list empty.
            mEvents.Items.Clear();
            string key = (string)mSeasonList.SelectedItem;
            if (null != key)
            {
                int count = mSeasons[key].GetEventCount();
                SortedSet<Options> events = null;
                if (mSeasonEvents.ContainsKey(key))
                {
                    events = mSeasonEvents[key];
                }
                ListViewItem item;
                ListViewItem.ListViewSubItem comment;
                Options options;

                // used is indexed by slot number from 1 to count; entry 0 is never read by the gap
                // loop.
                bool[] used = new bool[count + 1];
                for (int i = 0; i < count + 1; i++)
                {
                    used[i] = false;
                }

                if (null != events)
                {
                    foreach (Options eventOptions in events)
                    {
                        item = new ListViewItem(eventOptions.mName);
                        item.Tag = eventOptions;

                        comment = new ListViewItem.ListViewSubItem();
                        comment.Text = eventOptions.mCreated.ToString("MM/dd/yyyy hh:mm tt");
                        item.SubItems.Add(comment);
                        mEvents.Items.Add(item);
                        // A slot above the season's count is outside the array and uses no slot.
                        // With count 4, slot 6 leaves slot 4 empty.
                        if (eventOptions.mSeasonEvent <= count)
                        {
                            used[eventOptions.mSeasonEvent] = true;
                        }
                    }
                }
                // Each unused slot gets a placeholder named season#slot with no created date. When
                // the rows already added are in slot order, inserting at i - 1 places it: with
                // count 3 and events in slots 1 and 3, slot 2 goes to index 1, between them.
                for (int i = 1; i <= count; i++)
                {
                    if (used[i] == false)
                    {
                        options = new Options();
                        options.mSeasonEvent = i;
                        options.mSeasonName = key;
                        options.mName = key + "#" + i.ToString();
                        item = new ListViewItem(options.mName);
                        item.Tag = options;
                        comment = new ListViewItem.ListViewSubItem();
                        comment.Text = "";
                        item.SubItems.Add(comment);
                        mEvents.Items.Insert(i - 1, item);
                    }
                }
                // A nonzero count marks a slotted season: Create Event waits until a placeholder
                // is selected, and Archive starts off until a stored event is selected.
                if (0 != count)
                {
                    NewEvent.Text = "Create Event";
                    NewEvent.Enabled = false;
                    mInSeason = true;
                }
                else
                {
                    NewEvent.Text = "New Event";
                    NewEvent.Enabled = true;
                    mInSeason = false;
                }
                mDelete.Enabled = 0 == count;
                mEditSeason.Enabled = true;
            }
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
        /// A double-click on a row runs the OK handler, AcceptButton maps Enter to OK, and Cancel
        /// closes with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectEvent));
            this.mEvents = new System.Windows.Forms.ListView();
            this.NameColumn = new System.Windows.Forms.ColumnHeader();
            this.CreatedColumn = new System.Windows.Forms.ColumnHeader();
            this.NewEvent = new System.Windows.Forms.Button();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mDelete = new System.Windows.Forms.Button();
            this.mSeasonList = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.mNewSeason = new System.Windows.Forms.Button();
            this.mEditSeason = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mEvents
            // 
            this.mEvents.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mEvents.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameColumn,
            this.CreatedColumn});
            this.mEvents.FullRowSelect = true;
            this.mEvents.Location = new System.Drawing.Point(225, 27);
            this.mEvents.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mEvents.MultiSelect = false;
            this.mEvents.Name = "mEvents";
            this.mEvents.Size = new System.Drawing.Size(426, 244);
            this.mEvents.TabIndex = 0;
            this.mEvents.UseCompatibleStateImageBehavior = false;
            this.mEvents.View = System.Windows.Forms.View.Details;
            this.mEvents.SelectedIndexChanged += new System.EventHandler(this.mEvents_SelectedIndexChanged);
            this.mEvents.DoubleClick += new System.EventHandler(this.OKButton_Click);
            // 
            // NameColumn
            // 
            this.NameColumn.Text = "Name";
            this.NameColumn.Width = 289;
            // 
            // CreatedColumn
            // 
            this.CreatedColumn.Text = "Created";
            this.CreatedColumn.Width = 133;
            // 
            // NewEvent
            // 
            this.NewEvent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.NewEvent.Location = new System.Drawing.Point(225, 275);
            this.NewEvent.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.NewEvent.Name = "NewEvent";
            this.NewEvent.Size = new System.Drawing.Size(100, 27);
            this.NewEvent.TabIndex = 1;
            this.NewEvent.Text = "New Event...";
            this.NewEvent.UseVisualStyleBackColor = true;
            this.NewEvent.Click += new System.EventHandler(this.NewEvent_Click);
            // 
            // mOKButton
            // 
            this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mOKButton.Location = new System.Drawing.Point(467, 308);
            this.mOKButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(88, 27);
            this.mOKButton.TabIndex = 2;
            this.mOKButton.Text = "OK";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // mCancelButton
            // 
            this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Location = new System.Drawing.Point(563, 308);
            this.mCancelButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(88, 27);
            this.mCancelButton.TabIndex = 3;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            // 
            // mDelete
            // 
            this.mDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mDelete.Location = new System.Drawing.Point(333, 275);
            this.mDelete.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mDelete.Name = "mDelete";
            this.mDelete.Size = new System.Drawing.Size(100, 27);
            this.mDelete.TabIndex = 4;
            this.mDelete.Text = "Archive Event";
            this.mDelete.UseVisualStyleBackColor = true;
            this.mDelete.Click += new System.EventHandler(this.mDelete_Click);
            // 
            // mSeasonList
            // 
            this.mSeasonList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.mSeasonList.FormattingEnabled = true;
            this.mSeasonList.ItemHeight = 15;
            this.mSeasonList.Location = new System.Drawing.Point(12, 27);
            this.mSeasonList.Name = "mSeasonList";
            this.mSeasonList.Size = new System.Drawing.Size(206, 244);
            this.mSeasonList.TabIndex = 5;
            this.mSeasonList.SelectedIndexChanged += new System.EventHandler(this.mSeasonList_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 15);
            this.label1.TabIndex = 6;
            this.label1.Text = "Seasons";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(225, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 15);
            this.label2.TabIndex = 7;
            this.label2.Text = "Events";
            // 
            // mNewSeason
            // 
            this.mNewSeason.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mNewSeason.Location = new System.Drawing.Point(12, 277);
            this.mNewSeason.Name = "mNewSeason";
            this.mNewSeason.Size = new System.Drawing.Size(100, 23);
            this.mNewSeason.TabIndex = 8;
            this.mNewSeason.Text = "New Season";
            this.mNewSeason.UseVisualStyleBackColor = true;
            this.mNewSeason.Click += new System.EventHandler(this.mNewSeason_Click);
            // 
            // mEditSeason
            // 
            this.mEditSeason.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mEditSeason.Location = new System.Drawing.Point(118, 277);
            this.mEditSeason.Name = "mEditSeason";
            this.mEditSeason.Size = new System.Drawing.Size(100, 23);
            this.mEditSeason.TabIndex = 9;
            this.mEditSeason.Text = "Edit Season";
            this.mEditSeason.UseVisualStyleBackColor = true;
            this.mEditSeason.Click += new System.EventHandler(this.mEditSeason_Click);
            // 
            // SelectEvent
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancelButton;
            this.ClientSize = new System.Drawing.Size(664, 347);
            this.Controls.Add(this.mEditSeason);
            this.Controls.Add(this.mNewSeason);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mSeasonList);
            this.Controls.Add(this.mDelete);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.NewEvent);
            this.Controls.Add(this.mEvents);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "SelectEvent";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Select Event";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
