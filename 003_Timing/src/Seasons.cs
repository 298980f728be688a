/*
 * Manages seasons and the events in them through one Event object, which does all the storing.
 * Reload clears both lists and asks the Event to call back NewSeason for each season and Event for
 * each listed event. New, edit and delete write through the Event and then reload. Adding and
 * removing events update the row in place. mSeasons and the season list box must stay in the same
 * order, because GetSelected uses the list box index directly as an index into mSeasons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TimingShared;

namespace Timing
{
    /// <summary>
    /// Adds, edits and deletes seasons, puts events into and out of them, and writes a season's
    /// standings to text files. Both lists are filled through the season and event callbacks.
    /// </summary>
    public class Seasons : Form, GetSeasonListInterface, GetEventListInterface
    {
        /// <summary>
        /// The store for seasons and events, and the source of both list callbacks. It is set
        /// before Reload runs in the constructor.
        /// </summary>
        private Event mEvent;
        /// <summary>
        /// The seasons in list box order. The "No Season" entry (id 0) is not listed.
        /// </summary>
        private List<Season> mSeasons = new List<Season>();

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ListBox mSeasonList;
        private Button mNew;
        private Button mEdit;
        private Button mDelete;
        private Label label2;
        private ListView mEvents;
        private ColumnHeader NameColumn;
        private ColumnHeader CreatedColumn;
        private ColumnHeader SeasonColumn;
        private Button mAddEvents;
        private Button mRemoveEvents;
        private Button mResults;
        private Button mClose;

        public Seasons(Event ev)
        {
            mEvent = ev;
            InitializeComponent();
            Reload();
        }

        // Callback for the season list
        public Season NewSeason(int id, string name, bool useIndex, int events, int count, bool multiple)
        {
            // A Season is built even for id 0 so the caller gets one back. Only nonzero ids are
            // added to mSeasons and the list box, which keeps their indexes aligned.
            Season season = new Season(id, name, useIndex, events, count, multiple);
            if (0 != id)
            {
                mSeasons.Add(season);
                mSeasonList.Items.Add(name);
            }
            return season;
        }

        // Callback for the event list: every active event with the season it is in
        public void Event(Options options)
        {
            // The columns follow the header order Event, Created, Season. SetSeason later rewrites
            // column 2 in place.
            ListViewItem item = new ListViewItem(new string[] { options.mName, options.mCreated.ToString("MM/dd/yyyy"), options.mSeasonName });
            // The Options object holds the row's state; SetSeason and mDelete_Click read and
            // change its season fields.
            item.Tag = options;
            mEvents.Items.Add(item);
        }

        /// <summary>
        /// Reads both lists again, keeping the selected season by position.
        /// </summary>
        private void Reload()
        {
            // The index is saved before the list box is cleared, because clearing drops the
            // selection.
            int selected = mSeasonList.SelectedIndex;
            mSeasons.Clear();
            mSeasonList.Items.Clear();
            mEvents.Items.Clear();
            mEvent.GetSeasonList(this);
            mEvent.GetEventList(this);
            // A saved index of -1 passes this check and leaves nothing selected. An index past the
            // end is dropped: for example, index 2 after the list shrinks to 2 items.
            if (selected < mSeasonList.Items.Count)
            {
                mSeasonList.SelectedIndex = selected;
            }
            // Called directly so the buttons match the refilled lists even when no selection
            // change is raised.
            OnSelectionChanged(null, null);
        }

        private Season GetSelected()
        {
            int i = mSeasonList.SelectedIndex;
            // This is correct only because NewSeason fills mSeasons and the list box in the same
            // order.
            return i >= 0 ? mSeasons[i] : null;
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // Adding needs both a season and events. Removing needs only events, because it takes
            // them out of whatever season they are in.
            bool season = mSeasonList.SelectedIndex >= 0;
            bool events = mEvents.SelectedItems.Count > 0;
            mEdit.Enabled = season;
            mDelete.Enabled = season;
            mResults.Enabled = season;
            mAddEvents.Enabled = season && events;
            mRemoveEvents.Enabled = events;
        }

        private void mNew_Click(object sender, EventArgs e)
        {
            EditSeason dlg = new EditSeason(null);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                // The new id comes from the Event's counter named "season". The dialog's values
                // are copied in before the season is stored.
                Season season = new Season(mEvent, mEvent.GetNextID("season"));
                dlg.SetSeason(season);
                mEvent.AddSeason(season);
                Reload();
            }
        }

        private void mEdit_Click(object sender, EventArgs e)
        {
            Season season = GetSelected();
            if (season != null)
            {
                EditSeason dlg = new EditSeason(season);
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    // The selected Season is edited in place and written back; Reload then
                    // replaces it with a fresh read.
                    dlg.SetSeason(season);
                    mEvent.UpdateSeason(season);
                    Reload();
                }
            }
        }

        private void mDelete_Click(object sender, EventArgs e)
        {
            Season season = GetSelected();
            if (season != null && DialogResult.Yes == MessageBox.Show("Are you sure you want to delete the season " + season.GetName()
                + "? Its events are kept, outside any season.", "Please Confirm", MessageBoxButtons.YesNo))
            {
                // The database refuses to delete a season that events or points still name, so the
                // events are taken out first and the points are cleared (Setup empties them).
                foreach (ListViewItem item in mEvents.Items)
                {
                    Options options = (Options)item.Tag;
                    // Only rows shown in this list are moved out. The failure message below covers
                    // events this list does not show.
                    if (options.mSeasonID == season.GetID())
                    {
                        // Season id 0 means no season, the same id as the unlisted "No Season"
                        // entry.
                        mEvent.SetEventSeason(options.mEventID, 0);
                    }
                }
                // Setup gets the season's own values, so only the cleared points differ when
                // UpdateSeason writes it.
                season.Setup(season.GetName(), season.GetUseIndex(), season.GetCount(), season.GetEventCount(), season.GetMultiple());
                mEvent.UpdateSeason(season);
                if (!mEvent.DeleteSeason(season))
                {
                    MessageBox.Show("The season could not be deleted. Archived events may still be in it.", "Seasons");
                }
                // With the selection cleared, Reload restores -1. Otherwise the deleted season's
                // index would select whichever season moved into that position.
                mSeasonList.ClearSelected();
                Reload();
            }
        }

        private void mAddEvents_Click(object sender, EventArgs e)
        {
            Season season = GetSelected();
            if (season != null)
            {
                // The season's event count is the highest slot SetSeason may give out.
                SetSeason(season.GetID(), season.GetName(), season.GetEventCount());
            }
        }

        private void mRemoveEvents_Click(object sender, EventArgs e)
        {
            // Id 0 with an empty name removes the events. The slot search and the cap both skip id
            // 0, so slot 1 is passed along unchanged.
            SetSeason(0, "");
        }

        /// <summary>
        /// Puts the selected events into the season with this id, each in the season's first free
        /// slot up to its number of events; 0 takes them out of any season.
        /// </summary>
        private void SetSeason(int id, string name, int slots = 0)
        {
            foreach (ListViewItem item in mEvents.SelectedItems)
            {
                Options options = (Options)item.Tag;
                // Slots are numbered from 1. The loop takes the lowest slot that no other row in
                // this season holds. That includes rows placed earlier in this same loop, because
                // their Options are updated as they go. Example: with slots 1 and 3 taken and 4
                // events, the slot is 2. With slots 1 to 4 taken, the slot reaches 5, which is
                // more than 4, and the event is refused.
                int slot = 1;
                while (id != 0 && mEvents.Items.Cast<ListViewItem>().Any(i => i != item && ((Options)i.Tag).mSeasonID == id && ((Options)i.Tag).mSeasonEvent == slot))
                {
                    slot++;
                }
                // A full season refuses only this event; the loop goes on to the remaining
                // selected rows.
                if (id != 0 && slot > slots)
                {
                    MessageBox.Show("The season " + name + " has no free event left for " + options.mName + ".", "Seasons");
                }
                else if (mEvent.SetEventSeason(options.mEventID, id, slot))
                {
                    // The row and its Options change only when the Event accepts the change, so a
                    // refused call leaves the row as it was.
                    options.mSeasonID = id;
                    options.mSeasonName = name;
                    options.mSeasonEvent = slot;
                    item.SubItems[2].Text = name;
                }
            }
        }

        /// <summary>
        /// Asks for the overall, indexed and novice files in turn; a cancelled one is not written.
        /// SeasonPoints loads each event of the season, closes the files and reopens the current
        /// event.
        /// </summary>
        private void mResults_Click(object sender, EventArgs e)
        {
            Season selected = GetSelected();
            if (selected != null)
            {
                // All three save dialogs are shown even if an earlier one was cancelled. Each null
                // writer is passed on as it is.
                StreamWriter overall = OpenFile(selected.GetName() + " Overall");
                StreamWriter index = OpenFile(selected.GetName() + " Indexed");
                StreamWriter novice = OpenFile(selected.GetName() + " Novice");
                // Nothing is computed when all three dialogs were cancelled or their files failed
                // to open.
                if (overall != null || index != null || novice != null)
                {
                    // A season read afresh holds its events in season order.
                    mEvent.SeasonPoints(overall, index, novice, new Season(mEvent, selected.GetID()));
                }
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or the file cannot be opened.
        /// </summary>
        private StreamWriter OpenFile(string title)
        {
            StreamWriter sw = null;

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = title;
            dialog.FileName = title + ".txt";
            dialog.Filter = "TXT files (*.txt)|*.txt|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // If the constructor throws, the message is shown and null is returned, the
                    // same as a cancel.
                    sw = new StreamWriter(dialog.FileName);
                }
                catch
                {
                    MessageBox.Show("Cannot open file.");
                }
            }

            return sw;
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
        /// Both lists' selection changes go to OnSelectionChanged. mClose, as CancelButton with
        /// DialogResult Cancel, closes the dialog without a click handler.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            mSeasonList = new ListBox();
            mNew = new Button();
            mEdit = new Button();
            mDelete = new Button();
            label2 = new Label();
            mEvents = new ListView();
            NameColumn = new ColumnHeader();
            CreatedColumn = new ColumnHeader();
            SeasonColumn = new ColumnHeader();
            mAddEvents = new Button();
            mRemoveEvents = new Button();
            mResults = new Button();
            mClose = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Text = "Seasons";
            // 
            // mSeasonList
            // 
            mSeasonList.ItemHeight = 15;
            mSeasonList.Location = new Point(12, 27);
            mSeasonList.Name = "mSeasonList";
            mSeasonList.Size = new Size(206, 244);
            mSeasonList.TabIndex = 0;
            mSeasonList.SelectedIndexChanged += OnSelectionChanged;
            // 
            // mNew
            // 
            mNew.Location = new Point(12, 277);
            mNew.Name = "mNew";
            mNew.Size = new Size(66, 27);
            mNew.TabIndex = 1;
            mNew.Text = "New...";
            mNew.UseVisualStyleBackColor = true;
            mNew.Click += mNew_Click;
            // 
            // mEdit
            // 
            mEdit.Location = new Point(82, 277);
            mEdit.Name = "mEdit";
            mEdit.Size = new Size(66, 27);
            mEdit.TabIndex = 2;
            mEdit.Text = "Edit...";
            mEdit.UseVisualStyleBackColor = true;
            mEdit.Click += mEdit_Click;
            // 
            // mDelete
            // 
            mDelete.Location = new Point(152, 277);
            mDelete.Name = "mDelete";
            mDelete.Size = new Size(66, 27);
            mDelete.TabIndex = 3;
            mDelete.Text = "Delete";
            mDelete.UseVisualStyleBackColor = true;
            mDelete.Click += mDelete_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(232, 9);
            label2.Name = "label2";
            label2.Text = "Events";
            // 
            // mEvents
            // 
            mEvents.Columns.AddRange(new ColumnHeader[] { NameColumn, CreatedColumn, SeasonColumn });
            mEvents.FullRowSelect = true;
            mEvents.HideSelection = false;
            mEvents.Location = new Point(232, 27);
            mEvents.Name = "mEvents";
            mEvents.Size = new Size(420, 244);
            mEvents.TabIndex = 4;
            mEvents.UseCompatibleStateImageBehavior = false;
            mEvents.View = View.Details;
            mEvents.SelectedIndexChanged += OnSelectionChanged;
            // 
            // columns
            // 
            NameColumn.Text = "Event";
            NameColumn.Width = 200;
            CreatedColumn.Text = "Created";
            CreatedColumn.Width = 80;
            SeasonColumn.Text = "Season";
            SeasonColumn.Width = 130;
            // 
            // mAddEvents
            // 
            mAddEvents.Location = new Point(232, 277);
            mAddEvents.Name = "mAddEvents";
            mAddEvents.Size = new Size(120, 27);
            mAddEvents.TabIndex = 5;
            mAddEvents.Text = "Add to Season";
            mAddEvents.UseVisualStyleBackColor = true;
            mAddEvents.Click += mAddEvents_Click;
            // 
            // mRemoveEvents
            // 
            mRemoveEvents.Location = new Point(358, 277);
            mRemoveEvents.Name = "mRemoveEvents";
            mRemoveEvents.Size = new Size(140, 27);
            mRemoveEvents.TabIndex = 6;
            mRemoveEvents.Text = "Remove from Season";
            mRemoveEvents.UseVisualStyleBackColor = true;
            mRemoveEvents.Click += mRemoveEvents_Click;
            // 
            // mResults
            // 
            mResults.Location = new Point(12, 318);
            mResults.Name = "mResults";
            mResults.Size = new Size(206, 27);
            mResults.TabIndex = 7;
            mResults.Text = "Save Season Results...";
            mResults.UseVisualStyleBackColor = true;
            mResults.Click += mResults_Click;
            // 
            // mClose
            // 
            mClose.DialogResult = DialogResult.Cancel;
            mClose.Location = new Point(564, 318);
            mClose.Name = "mClose";
            mClose.Size = new Size(88, 27);
            mClose.TabIndex = 8;
            mClose.Text = "Close";
            mClose.UseVisualStyleBackColor = true;
            // 
            // Seasons
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = mClose;
            ClientSize = new Size(664, 357);
            Controls.Add(mClose);
            Controls.Add(mResults);
            Controls.Add(mRemoveEvents);
            Controls.Add(mAddEvents);
            Controls.Add(mEvents);
            Controls.Add(label2);
            Controls.Add(mDelete);
            Controls.Add(mEdit);
            Controls.Add(mNew);
            Controls.Add(mSeasonList);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Seasons";
            Text = "Seasons";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
