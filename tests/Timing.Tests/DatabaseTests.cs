/*
 * Drives Timing's own forms and Event class against a fresh local PostgreSQL database, then
 * reloads the event and checks what was stored. Modal dialogs are answered by Answer: it starts a
 * forms timer that waits for the next visible dialog of a given type, fills it through Set, then
 * presses a button. So each Answer call must come before the click that opens its dialog, because
 * that click does not return until the dialog closes. Load repeats the steps SetEvent takes after
 * its licence check, so a second Load reads back from the database what the forms wrote.
 * DropTiming removes the shared timing database and role before and after the one test that
 * creates them.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Npgsql;
using Timing;
using TimingShared;
using Xunit;
using static Station;

/// <summary>
/// Timing's database jobs against the local PostgreSQL, through its own forms and classes.
/// </summary>
public class DatabaseTests
{
    /// <summary>
    /// The value's type must match the control: a bool for a CheckBox, a listed item for a
    /// drop-down-list ComboBox, and a string for any other control, which gets it as Text.
    /// </summary>
    static void Set(object form, string field, object value)
    {
        object control = Field<object>(form, field);
        // For a drop-down list, a value that is not in Items gives IndexOf -1, which clears the
        // selection rather than throwing; the mGroup edits below set "" this way.
        if (control is CheckBox box) box.Checked = (bool)value;
        else if (control is ComboBox combo && combo.DropDownStyle == ComboBoxStyle.DropDownList) combo.SelectedIndex = combo.Items.IndexOf(value);
        else ((Control)control).Text = (string)value;
    }

    /// <summary>
    /// Answers the next dialog of type T: fills it, then clicks the named button (a disabled
    /// button cancels, so a refused entry ends the dialog instead of the test).
    /// </summary>
    static void Answer<T>(Action<T> fill, string button) where T : Form
    {
        // This is the Windows Forms timer, so it ticks on the UI thread, including inside the
        // message loop of a modal ShowDialog started later by the test's Click.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Only a shown form counts, so a dialog that is constructed but not yet displayed is
            // not filled early.
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (form != null)
            {
                // Stopped before filling, so each Answer handles exactly one dialog; a second
                // dialog of the same type needs a second Answer.
                timer.Stop();
                fill(form);
                Button ok = Field<Button>(form, button);
                // Setting DialogResult on a modal form closes it, so a rejected entry returns
                // control to the test, and the later asserts report the failure.
                if (ok.Enabled) ok.PerformClick(); else form.DialogResult = DialogResult.Cancel;
            }
        };
        timer.Start();
    }

    /// <summary>
    /// Opens its own connection for each query and returns the first column of the first row;
    /// Npgsql gives count() as a long, hence the 4L and 2L below.
    /// </summary>
    static object Scalar(string database, string sql)
    {
        using (var conn = new NpgsqlConnection(Database.Server(database)))
        {
            conn.Open();
            return new NpgsqlCommand(sql, conn).ExecuteScalar();
        }
    }

    static void DropTiming()
    {
        // Pooled connections are dropped first, so later tests do not reuse connections that the
        // forced drop has ended.
        NpgsqlConnection.ClearAllPools();
        string server = Database.Server("postgres");
        Database.Execute(server, "drop database if exists timing with (force)");
        // The role goes after the database, because PostgreSQL refuses to drop a role that still
        // owns a database.
        Database.Execute(server, "drop role if exists timing");
    }

    /// <summary>
    /// The events SelectEvent lists under a season, as OK hands them to SetEvent.
    /// </summary>
    static Options[] Listed(EventWindow window, Event ev, string season = "No Season")
    {
        SelectEvent select = new SelectEvent(window, ev);
        Field<ListBox>(select, "mSeasonList").SelectedItem = season;
        // Each list item's Tag is the Options that OK would pass to SetEvent, so the array is what
        // a user could open.
        return Field<ListView>(select, "mEvents").Items.Cast<ListViewItem>().Select(i => (Options)i.Tag).ToArray();
    }

    /// <summary>
    /// What SetEvent does behind its licence check.
    /// </summary>
    static void Load(Event ev, Options options)
    {
        ev.OpenLog(options.mName);
        ev.Init(options);
        // An event with no run groups is given "Heat 1" before its course is chosen, which is why
        // every opened event below starts with that group.
        if (ev.GetRunGroupSize() < 1) ev.AddRunGroup("Heat 1");
        ev.SetCourse(options.mCourse1Name);
    }

    /// <summary>
    /// A window and an event with one course, stored and opened in a fresh database.
    /// </summary>
    static Event Open(string database, out EventWindow window)
    {
        // AddEvent stores the event row; Load then opens it from that row, as the window would.
        Event ev = Station.Open(database, out window);
        Options options = new Options();
        options.mName = database;
        Assert.True(ev.AddEvent(options));
        Load(ev, options);
        return ev;
    }

    static void AddDriver(EditDrivers drivers, string number, string carClass, string index, string first, string group, string codriver = null)
    {
        // Registered before DoAddRow, which opens the EditDriver dialog; co-driver and group are
        // set only when given.
        Answer<EditDriver>(d =>
        {
            Set(d, "mNumber", number);
            Set(d, "mClass", carClass);
            if (index != null) Set(d, "mIndex", index);
            Set(d, "mFirstName", first);
            if (group != null) Set(d, "mGroup", group);
            if (codriver != null) Set(d, "mCodriverList", codriver);
        }, "mOK");
        Click(drivers, "DoAddRow");
    }

    [Fact]
    public void CreatesTheTimingDatabaseWithThePostgresPasswordAndAdvertisesThisMachine()
    {
        // Dropped first so a database left by an earlier failed run cannot make CreateDatabase
        // find one already there.
        DropTiming();
        try
        {
            EventWindow window = new EventWindow();
            Event ev = Station.Event(window);
            // CreateDatabase asks for the postgres password; the answer lets it create the timing
            // database owned by the timing role.
            Answer<GetPassword>(p => Set(p, "mPassword", Database.kPassword), "mOK");
            Call(window, "CreateDatabase");
            Assert.Equal("timing", Scalar("postgres", "select pg_get_userbyid(datdba) from pg_database where datname='timing'"));

            // The automatic connection lays the schema and advertises this machine's address.
            string ip = IPHelper.GetAddressList()[0].ToString();
            // The first address in the list is what the reply should advertise as the server.
            Assert.True(ev.OpenDatabase("User Id=timing;Password=CHANGE_ME;Database=timing;", ip, true));
            Assert.Equal("timing", Scalar("timing", "select tableowner from pg_tables where tablename='driver'"));
            Assert.NotNull(Scalar("timing", "select current from dataversion"));
            ev.InitBuffer(new Options(0));
            // mBuffer holds the reply as encrypted UTF-8 text; decrypting it with the shared key
            // gives fields joined by "~".
            string reply = Crypto.DecryptStringAES(Encoding.UTF8.GetString(Field<byte[]>(ev, "mBuffer")), Crypto.kSharedKey);
            Assert.StartsWith("Connect~Server=" + ip + ";User Id=timing;Password=CHANGE_ME;Database=timing;~", reply);

            // The dialog's named server is used and advertised as typed.
            OpenDatabase dialog = new OpenDatabase(IPHelper.GetAddressList());
            Set(dialog, "mServer", "localhost");
            // GetHost returns the name typed in mServer, so the reply carries "localhost" and not
            // an address.
            Assert.True(ev.OpenDatabase(dialog.GetDBConnectString(), dialog.GetHost(), true));
            ev.InitBuffer(new Options(0));
            reply = Crypto.DecryptStringAES(Encoding.UTF8.GetString(Field<byte[]>(ev, "mBuffer")), Crypto.kSharedKey);
            Assert.StartsWith("Connect~Server=localhost;User Id=timing;", reply);
        }
        finally
        {
            DropTiming();
        }
    }

    [Fact]
    public void CreatesListsEditsAndOpensAnEventWithTwoCourses()
    {
        Event ev = Station.Open("timing_dbtests_event", out EventWindow window);
        // Answered before NewEvent_Click, which opens EditEvent; course two gets 3 runs, cones
        // cost 3 and gates 5.
        Answer<EditEvent>(e =>
        {
            Set(e, "mEventName", "Autocross 1");
            Set(e, "mCourseCount", "2");
            Set(e, "mCourse1Name", "North");
            Set(e, "mCourse2Name", "South");
            Set(e, "mRuns2", "3");
            Set(e, "mConePenalty", "3");
            Set(e, "mUseRuns", "All Runs");
            Set(e, "mUseGatePenalty", true);
            Set(e, "mGatePenalty", "5");
            Set(e, "mSplit1", true);
            Set(e, "mSplit1Name", "Slalom");
        }, "mOKButton");
        Click(new SelectEvent(window, ev), "NewEvent_Click");

        // An empty slot of a season is created through the same dialog.
        Assert.True(ev.AddSeason(new Season(ev.GetNextID("season"), "Spring", false, 1, 0, false)));
        // The empty slot under "Spring" is item 0 once that season is selected.
        SelectEvent select = new SelectEvent(window, ev);
        Field<ListBox>(select, "mSeasonList").SelectedItem = "Spring";
        ListView slots = Field<ListView>(select, "mEvents");
        _ = slots.Handle; // Mono's ListView selects only once its handle exists.
        slots.Items[0].Selected = true;
        Answer<EditEvent>(e => Set(e, "mEventName", "Spring 1"), "mOKButton");
        Click(select, "OKButton_Click");
        Assert.Equal("Spring 1", Listed(window, ev, "Spring").Single().mName);

        // The new event has no season, so it is listed under the default "No Season".
        Options listed = Listed(window, ev).Single();
        Assert.Equal("Autocross 1", listed.mName);
        Load(ev, listed);
        Assert.Equal(new[] { "North", "South" }, ev.GetCourses());
        // mRuns2 from the dialog becomes the run count of the second course, found by its id.
        Assert.Equal(3, ev.GetRunCount(listed.mCourse2ID));
        Assert.Equal(3, listed.mConePenalty);
        Assert.Equal(Options.kUseAllRuns, listed.mUseRuns);
        Assert.True(listed.mUseGate);
        Assert.Equal(5, listed.mGatePenalty);
        Assert.Equal("Slalom", listed.mSplit1Name);
        Assert.Equal("Heat 1", ev.GetRunGroups().Single().GetName());

        // Edit→Event: down to one course and a second split; then, in the same session, back to
        // two courses.
        Answer<EditEvent>(e =>
        {
            Set(e, "mCourseCount", "1");
            Set(e, "mSplit2", true);
            Set(e, "mSplit2Name", "Offset");
        }, "mOKButton");
        // The edit reduces the event to one course; the gate penalty, untouched in this dialog,
        // must still be 5 afterwards.
        Click(window, "EditEventMenuItem_Click");
        listed = Listed(window, ev).Single();
        Assert.Equal(1, listed.mCourseCount);
        Assert.Equal("Offset", listed.mSplit2Name);
        Assert.Equal(5, listed.mGatePenalty);
        Answer<EditEvent>(e => { Set(e, "mCourseCount", "2"); Set(e, "mCourse2Name", "East"); }, "mOKButton");
        Click(window, "EditEventMenuItem_Click");
        // Course two comes back with the new name typed in this session, not its old "South".
        Load(ev, Listed(window, ev).Single());
        Assert.Equal(new[] { "North", "East" }, ev.GetCourses());
        Assert.Equal("Heat 1", ev.GetRunGroups().Single().GetName());
    }

    [Fact]
    public void ClassesAndRunGroupsAreWrittenAndReadBack()
    {
        Event ev = Open("timing_dbtests_classes", out EventWindow window);
        EditRunGroups groups = new EditRunGroups(ev, window);
        Click(groups, "mAdd_Click");
        // After mAdd_Click the new group is at index 1, after "Heat 1", so this rename applies to
        // it.
        Field<ListBox>(groups, "mGroups").SelectedIndex = 1;
        Set(groups, "mName", "Novices");
        Click(groups, "mRename_Click");

        EditClasses classes = new EditClasses(ev, window);
        Set(classes, "mName", "str");
        Set(classes, "mIndex", "0.85");
        Set(classes, "mDescription", "Street");
        Set(classes, "mGroup", "Heat 1");
        Click(classes, "mAdd_Click");
        // The second class reuses the same form; only its name, indexed box and group are changed
        // before adding it.
        Set(classes, "mName", "pro");
        Set(classes, "mIndexed", true);
        Set(classes, "mGroup", "Novices");
        Click(classes, "mAdd_Click");

        // On a fresh registry a class made from typed text is neither indexed nor in a group.
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\SelbeBex\Classes", false);
        // Passing true makes FindCarClass create "sm" when it is not found; the reload below shows
        // its name stored in upper case.
        Assert.NotNull(ev.FindCarClass("sm", true, null));

        Load(ev, ev.mOptions);
        Assert.Equal(new[] { "Heat 1", "Novices" }, ev.GetRunGroups().Select(g => g.GetName()));
        CarClass str = ev.FindCarClass("STR", false, null);
        Assert.Equal(0.85, str.GetIndex(), 3);
        Assert.Equal("Street", str.GetDescription());
        Assert.Equal("Heat 1", str.GetRunGroup().GetName());
        Assert.True(ev.FindCarClass("PRO", false, null).IsIndexed());
        Assert.Equal("Novices", ev.FindCarClass("PRO", false, null).GetRunGroup().GetName());
        CarClass sm = ev.FindCarClass("SM", false, null);
        Assert.False(sm.IsIndexed());
        Assert.Null(sm.GetRunGroup());

        // A class renamed, and the last group removed with its class moved to the first.
        classes = new EditClasses(ev, window);
        DataGridView grid = Field<DataGridView>(classes, "mClasses");
        _ = grid.Handle;
        // Rows are matched by their Tag, the CarClass itself, so the edit targets STR whatever the
        // grid's sort order.
        grid.Rows.Cast<DataGridViewRow>().First(r => r.Tag == str).Selected = true;
        Set(classes, "mName", "sts");
        Set(classes, "mDescription", "Stock");
        Click(classes, "mUpdate_Click");
        Click(new EditRunGroups(ev, window), "mRemove_Click");

        Load(ev, ev.mOptions);
        Assert.Equal("Heat 1", ev.GetRunGroups().Single().GetName());
        Assert.Equal("Stock", ev.FindCarClass("STS", false, null).GetDescription());
        Assert.Equal("Heat 1", ev.FindCarClass("PRO", false, null).GetRunGroup().GetName());

        // A category of the event is stored.
        using (TimerTests.CloseMessages())
        {
            // AddCategory is called on the private mSQLUpdate object; the database check
            // afterwards confirms the row was written.
            Assert.True((bool)Call(Field<object>(ev, "mSQLUpdate"), "AddCategory", ev.GetID(), "Ladies"));
        }
        Assert.Equal("Ladies", Scalar("timing_dbtests_classes", "select name from category where event=" + ev.GetID()));
    }

    [Fact]
    public void DriversAndCoDriversAreAddedEditedDeletedAndReloaded()
    {
        Event ev = Open("timing_dbtests_drivers", out EventWindow window);
        ev.AddRunGroup("Heat 2");
        RunGroup heat1 = ev.FindRunGroup("Heat 1");
        new CarClass(ev, "STR", 0.85, "Street", heat1, false);
        new CarClass(ev, "PRO", 0.0, "Pro", heat1, false);
        // Gives SM an index of 1.0 in the registry before driver 9 is added with that class.
        Registry.SetValue(Database.kKey + "\\Classes", "indexSM", "1.0");
        EditDrivers drivers = new EditDrivers(ev, window);
        DataGridView grid = Field<DataGridView>(drivers, "mDrivers");
        // Finds a row by the number of the Driver in its Tag; First throws when no row has that
        // number.
        DataGridViewRow Row(string number) => grid.Rows.Cast<DataGridViewRow>().First(r => ((Driver)r.Tag).GetNumber() == number);
        AddDriver(drivers, "42", "STR", null, "Ann", "Heat 2");
        AddDriver(drivers, "142", "STR", null, "Bob", null);
        // Car 7 runs in PRO but is scored against STR's index, which the reload checks through
        // GetIndexClass.
        AddDriver(drivers, "7", "PRO", "STR", "Cy", null);
        AddDriver(drivers, "9", "SM", null, "Di", null);
        AddDriver(drivers, "44", "STR", null, "Eve", null);
        AddDriver(drivers, "46", "STR", null, "Fay", null, "44");
        Assert.Equal(6, ev.GetDriverCount());
        // Both pairs are stored on both sides, and the partners' rows show them.
        Assert.Equal(4L, Scalar("timing_dbtests_drivers", "select count(codriver) from driver"));
        Assert.StartsWith("142", (string)Row("42").Cells[4].Value);
        Assert.StartsWith("46", (string)Row("44").Cells[4].Value);

        Load(ev, ev.mOptions);
        Driver ann = ev.FindDriver("STR", "42");
        Assert.Equal("Ann", ann.GetDriverInfo().mFirstName);
        Assert.Equal("Heat 2", ann.GetRunGroup().GetName());
        Assert.Equal("142", ann.GetCodriver().GetNumber());
        Assert.Equal(ann, ev.FindDriver("STR", "142").GetCodriver());
        Assert.Equal("44", ev.FindDriver("STR", "46").GetCodriver()?.GetNumber());
        Assert.Equal("46", ev.FindDriver("STR", "44").GetCodriver()?.GetNumber());
        Assert.Equal("STR", ev.FindDriver("PRO", "7").GetIndexClass().GetName());
        Assert.Null(ev.FindDriver("SM", "9").GetRunGroup());

        // Edits with the group box empty (a driver without a group, or whose group is no longer
        // listed) keep the group; the driver paired with 42 is deleted. 9, staged in the main
        // window, shows there with the new name.
        ev.SetRunGroup(ev.FindRunGroup("Heat 1"));
        SetField(window, "mInSetup", false);
        // The main window's next-car box takes the number followed by the class.
        Field<TextBox>(window, "mNextCar").Text = "9 SM";
        Click(window, "mStage_Click");
        drivers = new EditDrivers(ev, window);
        grid = Field<DataGridView>(drivers, "mDrivers");
        foreach (string number in new[] { "9", "42" })
        {
            grid.ClearSelection();
            Row(number).Selected = true;
            Answer<EditDriver>(d => { Set(d, "mCity", "Town"); Set(d, "mLastName", "Lind"); Set(d, "mGroup", ""); }, "mOK");
            Click(drivers, "DoEditRow");
        }
        // Cell 7 of the staged row shows the first and last name, so the edit reaches the main
        // window at once.
        Assert.Equal("Di Lind", Field<DataGridView>(window, "mRuns").Rows[0].Cells[7].Value);
        grid.ClearSelection();
        Row("142").Selected = true;
        // Deleting 142 also clears 42's side of the pair, in memory and in the co-driver cell.
        Click(drivers, "DoDeleteRow");
        Assert.Null(ev.FindDriver("STR", "42").GetCodriver());
        Assert.Equal("", Row("42").Cells[4].Value);

        Load(ev, ev.mOptions);
        Assert.Equal("Town", ev.FindDriver("SM", "9").GetDriverInfo().mCity);
        ann = ev.FindDriver("STR", "42");
        Assert.Equal("Town", ann.GetDriverInfo().mCity);
        Assert.Equal("Heat 2", ann.GetRunGroup().GetName());
        Assert.Null(ann.GetCodriver());
        Assert.Null(ev.FindDriver("STR", "142"));

        // 46, paired with 42 in place of 44, is paired with 44 again after its number is typed
        // anew (which looks up the pairing it was loaded with): 42 lets go of it.
        drivers = new EditDrivers(ev, window);
        grid = Field<DataGridView>(drivers, "mDrivers");
        Row("46").Selected = true;
        Answer<EditDriver>(d => Set(d, "mCodriverList", "42"), "mOK");
        Click(drivers, "DoEditRow");
        // Typing 4 and then 46 again makes the dialog look up 46's stored pairing before 44 is
        // chosen.
        Answer<EditDriver>(d => { Set(d, "mNumber", "4"); Set(d, "mNumber", "46"); Set(d, "mCodriverList", "44"); }, "mOK");
        Click(drivers, "DoEditRow");
        Assert.Null(ev.FindDriver("STR", "42").GetCodriver());
        // Only the 44 and 46 pair remains, stored on both drivers.
        Assert.Equal(2L, Scalar("timing_dbtests_drivers", "select count(codriver) from driver"));
    }

    [Fact]
    public void ResetFinishesStagedAndOnCourseCars()
    {
        Event ev = Open("timing_dbtests_reset", out _);
        CarClass str = new CarClass(ev, "STR", 1.0, "", ev.FindRunGroup("Heat 1"), false);
        new Driver(ev, str, "1").SetState(Driver.STATE_STAGED, false);
        new Driver(ev, str, "2").SetState(Driver.STATE_ONCOURSE, false);
        new Driver(ev, str, "3");

        // Staged and on-course cars end as finished, while a car that was never staged keeps
        // STATE_NONE.
        ev.Reset();
        Assert.Equal(Driver.STATE_FINISHED, ev.FindDriver("STR", "1").GetState());
        Assert.Equal(Driver.STATE_FINISHED, ev.FindDriver("STR", "2").GetState());
        Assert.Equal(Driver.STATE_NONE, ev.FindDriver("STR", "3").GetState());
    }

    [Fact]
    public void DeleteArchivesTheEventOnlyFromThePrimaryStation()
    {
        Event ev = Open("timing_dbtests_delete", out EventWindow window);
        int id = ev.mOptions.mEventID;

        // With mInitialConnection false, DeleteEvent leaves the event listed.
        SetField(window, "mInitialConnection", false);
        ev.DeleteEvent(id);
        Assert.Single(Listed(window, ev));

        SetField(window, "mInitialConnection", true);
        ev.DeleteEvent(id);
        Assert.Empty(Listed(window, ev));
        // The event row is kept but marked inactive, so the event is archived rather than deleted.
        Assert.Equal(false, Scalar("timing_dbtests_delete", "select active from event where id=" + id));

        // Archived in Select Event, an event stays off its season's list when the season is picked again.
        Assert.True(ev.AddEvent(new Options { mName = "Second" }));
        SelectEvent select = new SelectEvent(window, ev);
        ListBox seasons = Field<ListBox>(select, "mSeasonList");
        seasons.SelectedItem = "No Season";
        ListView events = Field<ListView>(select, "mEvents");
        _ = events.Handle;
        events.Items[0].Selected = true;
        // The confirmation that mDelete_Click shows is answered Yes.
        using (TimerTests.CloseMessages(DialogResult.Yes))
        {
            Click(select, "mDelete_Click");
        }
        // The selection is cleared first so that choosing the same season again reloads the list.
        seasons.SelectedIndex = -1;
        seasons.SelectedItem = "No Season";
        Assert.Empty(events.Items);
    }
}
