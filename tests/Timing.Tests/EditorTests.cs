/*
 * Drives Timing's editors against a fresh database per test. Each test opens a new one-course
 * event, builds an editor form on it, sets the form's controls through the Field helper and
 * invokes its private handlers by name through Click. It then usually reloads the event with Load,
 * so the checks read what reached the database rather than the objects in memory. AddDriver adds a
 * driver with one timed run to the current run group and course. Registry values the editors write
 * are deleted or put back in finally blocks, so later runs and other programs do not see them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Timing;
using TimingShared;
using Xunit;
using static Station;

/// <summary>
/// Timing's five editors, driven through their own handlers on an event the test opens behind
/// the licence check.
/// </summary>
public class EditorTests
{
    /// <summary>
    /// A fresh database with one new event of one course, loaded as the station loads it.
    /// </summary>
    static Event Open(string db, out EventWindow window)
    {
        // Station.Open supplies the event and its window. Station.Add then creates the new event
        // the test uses, named after the database and with "Course A" as its first course.
        Event ev = Station.Open(db, out window);
        Options options = new Options();
        options.mName = db;
        options.mCourse1Name = "Course A";
        return Station.Add(ev, options);
    }

    /// <summary>
    /// Selects the item as a click does; the list keeps its selection only once it has a handle.
    /// </summary>
    static void Select(ListView list, Func<ListViewItem, bool> which)
    {
        // Reading Handle creates the handle if there is none, so the Selected set below sticks.
        // Single throws unless exactly one item matches.
        Assert.NotEqual(IntPtr.Zero, list.Handle);
        list.Items.Cast<ListViewItem>().Single(which).Selected = true;
    }

    /// <summary>
    /// Used by several tests to give an event drivers with times, for example Ann 50.0 s and Bob
    /// 51.0 s in the audit test.
    /// </summary>
    static Driver AddDriver(Event ev, string className, string number, string first, double time)
    {
        CarClass carClass = ev.FindCarClass(className, true, ev.GetRunGroup());
        Driver driver = new Driver(ev, carClass, number, ev.GetRunGroup());
        driver.SetDriverInfo(new DriverInfo { mFirstName = first, mLastName = "Driver" });
        Run run = new Run(ev, driver, ev.GetRunGroup(), ev.GetCurrentCourse());
        run.SetTime(time);
        // The run goes to the driver and also into the run group's run list. The run-group test
        // counts that list: three runs in Heat 1.
        driver.AddRun(run, true, false);
        ev.GetRunGroup().AddRun(driver);
        return driver;
    }

    [Fact]
    public void EditClassesAddsAndChangesAClass()
    {
        EventWindow window;
        // Each test uses a database name of its own, so tests do not share events.
        Event ev = Open("edt_classes", out window);
        int id = ev.GetID();
        try
        {
            EditClasses form = new EditClasses(ev, window);
            Field<TextBox>(form, "mName").Text = "eda";
            Field<TextBox>(form, "mIndex").Text = "0.812";
            Field<TextBox>(form, "mDescription").Text = "Editor A";
            Field<ComboBox>(form, "mGroup").SelectedIndex = 0;
            Click(form, "mAdd_Click");
            // The class typed as "eda" is found under "EDA". The index is compared to three
            // places.
            Assert.Equal(0.812, Load(ev, id).FindCarClass("EDA", false, null).GetIndex(), 3);

            // A rename and a new index, description and novice flag are written; the class's
            // driver stays in it.
            form = new EditClasses(ev, window);
            // The driver is added after the form opens. The update must keep the renamed class's
            // driver, as checked below by number 7.
            AddDriver(ev, "EDA", "7", "Ann", 50.0);
            DataGridView grid = Field<DataGridView>(form, "mClasses");
            // Each row's Tag is its CarClass; the selected row is the class that Update changes.
            grid.Rows.Cast<DataGridViewRow>().Single(r => ((CarClass)r.Tag).GetName() == "EDA").Selected = true;
            Field<TextBox>(form, "mName").Text = "EDB";
            Field<TextBox>(form, "mIndex").Text = "0.825";
            Field<TextBox>(form, "mDescription").Text = "Editor B";
            Field<CheckBox>(form, "mNovice").Checked = true;
            Click(form, "mUpdate_Click");

            CarClass carClass = Load(ev, id).FindCarClass("EDB", false, null);
            Assert.Null(ev.FindCarClass("EDA", false, null));
            Assert.Equal(0.825, carClass.GetIndex(), 3);
            Assert.Equal("Editor B", carClass.GetDescription());
            Assert.True(carClass.IsNovice());
            Assert.Equal("7", carClass.GetDrivers().Single().GetNumber());

            // A class without drivers can be deleted.
            form = new EditClasses(ev, window);
            Field<TextBox>(form, "mName").Text = "EDC";
            Field<CheckBox>(form, "mIndexed").Checked = true;
            Field<ComboBox>(form, "mGroup").SelectedIndex = 0;
            Click(form, "mAdd_Click");
            Field<DataGridView>(form, "mClasses").Rows.Cast<DataGridViewRow>().Single(r => ((CarClass)r.Tag).GetName() == "EDC").Selected = true;
            Click(form, "mDelete_Click");
            // EDA was renamed and EDC deleted, so only EDB is left after reload.
            Assert.Equal(new[] { "EDB" }, Load(ev, id).GetClasses().Select(c => c.GetName()));
        }
        finally
        {
            // The editor keeps each class's index and novice defaults for later events.
            using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelbeBex\Classes", true))
            {
                // Each value name is "index" or "novice" followed by the class name. DeleteValue
                // with false ignores a missing value, and ?. covers a missing Classes key.
                foreach (string name in new[] { "indexEDA", "noviceEDA", "indexEDB", "noviceEDB", "indexEDC", "noviceEDC" })
                {
                    classes?.DeleteValue(name, false);
                }
            }
        }
    }

    [Fact]
    public void EditRunGroupsMovesAClassWithItsDrivers()
    {
        EventWindow window;
        Event ev = Open("edt_groups", out window);
        int id = ev.GetID();
        AddDriver(ev, "STR", "7", "Ann", 50.0);
        AddDriver(ev, "STR", "8", "Bob", 51.0);
        AddDriver(ev, "SS", "9", "Cy", 49.0);
        EditRunGroups form = new EditRunGroups(ev, window);

        // Add makes the second group, which the lines below find as "Heat 2".
        Click(form, "mAdd_Click");
        Select(Field<ListView>(form, "mClasses"), i => i.Text == "STR");
        ComboBox moveTo = Field<ComboBox>(form, "mMoveTo");
        moveTo.SelectedItem = moveTo.Items.Cast<RunGroup>().Single(g => g.GetName() == "Heat 2");
        Click(form, "mMove_Click");
        // The closed handler is called directly. After it, the window's run-group box lists both
        // groups.
        Click(form, "EditRunGroups_FormClosed", new FormClosedEventArgs(CloseReason.UserClosing));
        Assert.Equal(new[] { "Heat 1", "Heat 2" }, ((RunGroup[])Field<ComboBox>(window, "mRunGroup").DataSource).Select(g => g.GetName()));
        // The moved drivers' runs stay in Heat 1.
        Assert.Equal(3, ev.FindRunGroup("Heat 1", false).GetRuns().Count);

        // heat2 comes from the reloaded event, so Assert.Same compares objects from the same load.
        Load(ev, id);
        RunGroup heat2 = ev.FindRunGroup("Heat 2", false);
        Assert.Same(heat2, ev.FindCarClass("STR", false, null).GetRunGroup());
        // The numbers are sorted, so no order of GetDrivers is assumed.
        Assert.Equal(new[] { "7", "8" }, ev.GetDrivers().Where(d => d.GetRunGroup() == heat2).Select(d => d.GetNumber()).OrderBy(n => n));
        Assert.Equal("Heat 1", ev.FindCarClass("SS", false, null).GetDrivers().Single().GetRunGroup().GetName());

        // A group is renamed, and removing the last group brings its class and drivers back to
        // the first.
        form = new EditRunGroups(ev, window);
        Field<ListBox>(form, "mGroups").SelectedIndex = 0;
        Field<TextBox>(form, "mName").Text = "Morning";
        Click(form, "mRename_Click");
        Click(form, "mRemove_Click");
        Load(ev, id);
        Assert.Equal("Morning", ev.GetRunGroups().Single().GetName());
        Assert.All(ev.GetDrivers(), d => Assert.Equal("Morning", d.GetRunGroup().GetName()));
        Assert.Equal("Morning", ev.FindCarClass("STR", false, null).GetRunGroup().GetName());

        // A last group keeps its runs after its class has moved away, so it is not removed.
        form = new EditRunGroups(ev, window);
        Click(form, "mAdd_Click");
        // Heat 2 is made current only while AddDriver runs, so the SM driver and its run land in
        // Heat 2.
        ev.SetRunGroup(ev.FindRunGroup("Heat 2", false));
        AddDriver(ev, "SM", "5", "Di", 52.0);
        ev.SetRunGroup(ev.FindRunGroup("Morning", false));
        // The form was built before SM existed; this refreshes its class list so SM can be
        // selected.
        form.UpdateCarClasses();
        Select(Field<ListView>(form, "mClasses"), i => i.Text == "SM");
        moveTo = Field<ComboBox>(form, "mMoveTo");
        moveTo.SelectedItem = ev.FindRunGroup("Morning", false);
        Click(form, "mMove_Click");
        // Remove runs inside the scope TimerTests.CloseMessages returns. Two groups remaining
        // afterwards shows Heat 2 was kept.
        using (TimerTests.CloseMessages())
        {
            Click(form, "mRemove_Click");
        }
        Assert.Equal(2, ev.GetRunGroupSize());
    }

    [Fact]
    public void SeasonsKeepsASeasonsPointsAndEvents()
    {
        EventWindow window;
        Event ev = Open("edt_seasons", out window);
        int id = ev.GetID();

        // New Season: the season dialog's fields, then what OK does.
        EditSeason dialog = new EditSeason(null);
        Field<TextBox>(dialog, "mName").Text = "Summer";
        Field<NumericUpDown>(dialog, "mEvents").Value = 4;
        Field<NumericUpDown>(dialog, "mCount").Value = 3;
        DataGridView points = Field<DataGridView>(dialog, "mPoints");
        // Four rows are filled (10, 9, 8, 6), and row 1 is removed below, leaving 10, 8 and 6.
        int[] values = { 10, 9, 8, 6 };
        for (int i = 0; i < values.Length; i++)
        {
            Click(dialog, "mAdd_Click");
            points.Rows[i].Cells[1].Value = values[i];
        }
        // A Points cell typed with no whole number is refused as a blank one is.
        points.Rows[1].Cells[1].Value = "ten";
        // "ten" disables OK; typing "9" back enables it again.
        Assert.False(Field<Button>(dialog, "mOK").Enabled);
        points.Rows[1].Cells[1].Value = "9";
        Assert.True(Field<Button>(dialog, "mOK").Enabled);
        // Remove takes the row of the current cell, and the rows are numbered again.
        points.CurrentCell = points.Rows[1].Cells[1];
        Click(dialog, "mRemove_Click");
        // The row numbers run 1, 2, 3 again after the second row is removed.
        Assert.Equal(new object[] { 1, 2, 3 }, points.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[0].Value));
        // The season takes the next id from the event and gets the dialog's fields through
        // SetSeason.
        Season season = new Season(ev, ev.GetNextID("season"));
        dialog.SetSeason(season);
        // The grid's blank new row is no place.
        Assert.Equal(new[] { 10, 8, 6 }, season.GetPoints());
        Assert.True(ev.AddSeason(season));

        Seasons form = new Seasons(ev);
        Field<ListBox>(form, "mSeasonList").SelectedIndex = 0;
        // Each item's Tag is the Options of an event; the item of the test's own event is
        // selected.
        Select(Field<ListView>(form, "mEvents"), i => ((Options)i.Tag).mEventID == id);
        Click(form, "mAddEvents_Click");

        // A Season built from the id alone re-reads what AddSeason and Add Events stored.
        Season loaded = new Season(ev, season.GetID());
        Assert.Equal("Summer", loaded.GetName());
        Assert.Equal(new[] { 10, 8, 6 }, loaded.GetPoints());
        Assert.Equal(3, loaded.GetCount());
        Assert.Equal(4, loaded.GetEventCount());
        Assert.Equal(id, loaded.GetEvents().Single().mEventID);
        // The event takes the season's first free slot.
        Assert.Equal(1, loaded.GetEvents().Single().mSeasonEvent);
    }

    [Fact]
    public void PreferencesAreTheNewEventsOptions()
    {
        EventWindow window;
        Event ev = Open("edt_prefs", out window);
        string[] names = { "conePenalty", "gatePenalty", "useRuns", "useGate", "points", "runs" };
        // These values are shared settings that Preferences writes. They are read first so the
        // finally block can put them back, a null being written back as it was read.
        object[] saved = names.Select(n => Registry.GetValue(Database.kKey, n, null)).ToArray();
        Options options;
        try
        {
            Preferences form = new Preferences(ev);
            Field<NumericUpDown>(form, "mConePenalty").Value = 3;
            Field<NumericUpDown>(form, "mGatePenalty").Value = 5;
            // Index 1 comes back as Options.kUseAllRuns in the loaded event below.
            Field<ComboBox>(form, "mUseRuns").SelectedIndex = 1;
            Field<CheckBox>(form, "mUseGate").Checked = true;
            Field<NumericUpDown>(form, "mPoints").Value = 100;
            Field<NumericUpDown>(form, "mRuns").Value = 6;
            Click(form, "mOK_Click");
            // New Event: the event dialog starts from a new Options.
            options = new Options();
        }
        finally
        {
            // The settings are shared with every program on the machine.
            for (int i = 0; i < names.Length; i++)
            {
                Registry.SetValue(Database.kKey, names[i], saved[i]);
            }
        }
        // OK also changed the open event's options, not only the settings for new events.
        Assert.Equal(100, ev.mOptions.mPoints);

        // The event dialog's OK copies its fields back.
        new EditEvent(options).GetOptions(options);
        options.mName = "Next";
        Assert.True(ev.AddEvent(options));
        // AddEvent has set mEventID, so Load reads the new event.
        Options loaded = Load(ev, options.mEventID).mOptions;
        Assert.Equal(3, loaded.mConePenalty);
        Assert.Equal(5, loaded.mGatePenalty);
        Assert.Equal(Options.kUseAllRuns, loaded.mUseRuns);
        Assert.True(loaded.mUseGate);
        Assert.Equal(6, loaded.mRuns1);
    }

    [Fact]
    public void AuditWindowGridCorrectsARun()
    {
        EventWindow window;
        Event ev = Open("edt_audit", out window);
        int id = ev.GetID();
        Driver ann = AddDriver(ev, "STR", "7", "Ann", 50.0);
        AddDriver(ev, "STR", "8", "Bob", 51.0);
        AuditWindowGrid form = new AuditWindowGrid(window, ev);
        DataGridView grid = Field<DataGridView>(form, "mRuns");
        // The grid lists the runs by car number, 7 then 8.
        Assert.Equal(new[] { "7", "8" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));

        // Cells 4 and 5 hold the raw time and cones, as the checks below show. No save handler is
        // clicked: Load follows at once and finds the change.
        grid.Rows[0].Cells[4].Value = "52.5";
        grid.Rows[0].Cells[5].Value = "1";

        Load(ev, id);
        Run run = ev.FindCarClass("STR", false, null).FindDriver("7").GetRuns(ev.GetCurrentCourse()).Single();
        Assert.Equal(52.5, run.GetRawTime(false), 3);
        Assert.Equal(1, run.GetCones());
        // Ann's corrected 52.5 s with a cone is now slower than Bob's 51.0 s, and the class lists
        // 8 first.
        Assert.Equal(new[] { "8", "7" }, ev.FindCarClass("STR", false, null).GetDrivers().Select(d => d.GetNumber()));
    }
}
