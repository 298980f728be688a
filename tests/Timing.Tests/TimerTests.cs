/*
 * Drives a timing station's window through its private handlers, key presses, scanner input and
 * parsed timer records, against a database seeded per test, and checks the run, driver and event
 * rows by query. Open loads the seeded event into a new window with its old time log deleted.
 * Timer, Stage and Select then feed records, stage car text and pick a grid row. Query flattens a
 * select into one string for a single comparison. CloseMessages answers any modal boxes the steps
 * raise, and the last test has a second window find the first and follow its runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Npgsql;
using Timing;
using TimingShared;
using Xunit;
using static Station;

/// <summary>
/// The timing station's timing jobs: the timer's records, staging, penalties, the finish times,
/// the time log and a second station.
/// </summary>
public class TimerTests
{
    // Event {0} "Timer {1}": courses A (10) and B (11), groups Heat 1 (20) and Heat 2 (21), class
    // STR in Heat 1 and driver 42 (member A12345), no runs yet.
    const string kEvent =
        "insert into event (id, name, currentrungroup, currentcourse) values ({0}, 'Timer {1}', null, 10);" +
        "insert into settings (id, event, cone, gate, options) values ({0}, {0}, 2, 10, 9);" +
        "insert into course (id, name, event, runs, practice) values (10, 'Course A', {0}, 4, false), (11, 'Course B', {0}, 4, false);" +
        "insert into rungroups (id, event, name, \"index\") values (20, {0}, 'Heat 1', 0), (21, {0}, 'Heat 2', 1);" +
        "update event set currentrungroup = 20 where id = {0};" +
        "insert into carclass (id, event, name, \"index\", description, rungroup, novice) values (30, {0}, 'STR', 1.0, 'Street', 20, false);" +
        "insert into driver (id, carclass, rungroup, number, member, firstname, lastname) values (40, 30, 20, '42', 'A12345', 'Ann', 'Driver');" +
        "insert into sequence (name, value) values ('run', 100), ('driver', 100), ('carclass', 100), ('rungroups', 100), ('course', 100);";

    /// <summary>
    /// A station with the event loaded as SetEvent loads it, behind the licence check, with a new
    /// time log.
    /// </summary>
    static EventWindow Open(string db, out string connect, int id = 1)
    {
        // The order matters: the event row must be inserted before Station.Events can list it, the
        // old log removed before OpenLog, and Init run before the lists refresh and before
        // InitBuffer, SetRunGroup and SetCourse pick the current group and course.
        EventWindow window = new EventWindow();
        Event ev = Station.Event(window);
        connect = Station.Open(ev, db);
        // kEvent is formatted with the id and the database name, so each test's event is called
        // "Timer " plus its database name, which is also the name its time log is kept under.
        Database.Execute(connect, string.Format(kEvent, id, db));
        // Takes the first listed event, the one kEvent just inserted.
        Options options = Station.Events(ev)[0];
        // Deleting the log first means OpenLog reads back no times left by an earlier run of the
        // same test.
        File.Delete(TimeLog(options.mName));
        ev.OpenLog(options.mName);
        ev.Init(options);
        window.RunGroupsUpdated();
        window.CoursesUpdated();
        ev.InitBuffer(options);
        // kEvent sets currentrungroup to 20, so Heat 1 is the group selected here.
        ev.SetRunGroup(ev.FindRunGroup(options.mCurrentRunGroup));
        ev.SetCourse(options.mCourse1Name);
        // mInSetup is cleared only after everything is loaded, and the window is returned in that
        // state.
        SetField(window, "mInSetup", false);
        return window;
    }

    static string TimeLog(string name)
    {
        // Each event's log lives in MyDocuments under SelbeBex, named after the event; the tests
        // open, flush and read it through this path.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SelbeBex", name + ".Timing.times.log.txt");
    }

    /// <summary>
    /// Hands records to the parser the serial handler feeds, then runs the actions it posts.
    /// </summary>
    static void Timer(EventWindow window, params string[] records)
    {
        // DoEvents after each record lets that record's posted actions run before the next is
        // parsed, so a start is handled before its finish.
        foreach (string record in records)
        {
            Call(window, "ParseTime", record);
            Application.DoEvents();
        }
    }

    static void Stage(EventWindow window, string car)
    {
        Field<TextBox>(window, "mNextCar").Text = car;
        // Staging works as a click on the stage button with the car text already in mNextCar.
        Call(window, "mStage_Click", null, null);
    }

    static DataGridView Select(EventWindow window, int row)
    {
        DataGridView runs = Field<DataGridView>(window, "mRuns");
        // Clearing first leaves exactly one selected cell, so the keys that follow act on that row
        // alone.
        runs.ClearSelection();
        runs.Rows[row].Cells[0].Selected = true;
        return runs;
    }

    /// <summary>
    /// Closes the message boxes shown meanwhile with the answer given, so that a refusal fails the
    /// test instead of stopping it.
    /// </summary>
    internal static IDisposable CloseMessages(DialogResult answer = DialogResult.Cancel)
    {
        // A Windows Forms timer ticks on the UI thread, also while a modal box runs its own
        // message loop, so every 200 ms each open modal form gets the answer as its DialogResult,
        // which closes it; disposing the returned timer ends this.
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) => Array.ForEach(Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray(), f => f.DialogResult = answer);
        timer.Start();
        return timer;
    }

    static string Query(string connect, string sql)
    {
        List<string> rows = new List<string>();
        using (var conn = new NpgsqlConnection(connect))
        {
            conn.Open();
            NpgsqlDataReader reader = new NpgsqlCommand(sql, conn).ExecuteReader();
            while (reader.Read())
            {
                // Invariant culture keeps a dot in decimals, so numeric columns read as "45.3330"
                // and booleans as "False" or "True".
                rows.Add(string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
            }
        }
        // Fields are joined by commas and rows by semicolons; no rows gives an empty string.
        return string.Join(";", rows);
    }

    /// <summary>
    /// Ordered by run id, so rows come in the order the runs were created.
    /// </summary>
    const string kRuns = "select d.number, d.eventstate, r.rawtime, r.cones, r.gates, r.dnf from run r join driver d on d.id = r.driver order by r.id";

    [Fact]
    public void TimerRecordsTimeTheStagedCar()
    {
        EventWindow window = Open("timer_records", out string connect);
        Stage(window, "42 STR");
        // Staging alone creates 42's run with raw time 0 and driver eventstate 1.
        Assert.Equal("42,1,0.0000,0,0,False", Query(connect, kRuns));
        Stage(window, "43 STR");
        // The splits go to the first car on course, 42, not to 43 started after it.
        Timer(window, "T 0001      01 13:45:07.123", "T 0001      01 13:45:10.000", "T 0001      03 13:45:20.000", "T 0001      04 13:45:30.000", "T 0001      99 13:45:31.000");
        // After the start and splits, 42 is on course with eventstate 2.
        Assert.Equal("2", Query(connect, "select eventstate from driver where id = 40"));
        Timer(window, "T 0001      02 13:45:52.456");
        // The raw time and the event's lasttime are 13:45:52.456 − 13:45:07.123 = 45.333; 43 stays
        // on course with state 2 and no time.
        Assert.Equal("42,3,45.3330,0,0,False,11.8770,22.8770,10,45.3330;43,2,0.0000,0,0,False,0.0000,0.0000,10,45.3330", Query(connect, "select d.number, d.eventstate, r.rawtime, r.cones, " +
            "r.gates, r.dnf, r.split1, r.split2, r.course, e.lasttime from run r join driver d on d.id = r.driver join event e on true order by r.id"));
        // The finish is the driver's best at once.
        Assert.Equal(45.333, Station.Event(window).FindDriver(40).GetBest(10).GetRawTime());
    }

    [Fact]
    public void UndoStartAndUndoFinish()
    {
        EventWindow window = Open("timer_undo", out string connect);
        Stage(window, "42 STR");
        // The record with the minus sign undoes the start just given, so 42 is back to staged,
        // state 1.
        Timer(window, "T 0001      01 10:00:00.000", "T-0001      01 10:00:00.000");
        Assert.Equal("42,1,0.0000,0,0,False", Query(connect, kRuns));
        Timer(window, "T 0001      01 10:00:10.000", "T 0001      02 10:00:55.000", "T-0001      02 10:00:55.000");
        // Undoing the finish leaves 42 running, state 2, so the next finish gives 10:00:56.500 −
        // 10:00:10.000 = 46.5.
        Assert.Equal("42,2,0.0000,0,0,False", Query(connect, kRuns));
        Timer(window, "T 0001      02 10:00:56.500");
        Assert.Equal("42,3,46.5000,0,0,False", Query(connect, kRuns));
    }

    [Fact]
    public void EyeAndFullRunTimes()
    {
        EventWindow window = Open("timer_eyes", out string connect);
        Stage(window, "42 STR");
        // Start count 123456 and finish 168789 differ by 45333, stored as 45.333.
        Timer(window, "A123456", "B168789");
        // After the swap B starts and A finishes, so 43 gets 3000 − 1000 = 2.000; the second swap
        // restores the order for 44.
        Call(window, "swapStartFinishToolStripMenuItem_Click", null, null);
        Stage(window, "43 STR");
        Timer(window, "B1000", "A3000");
        Call(window, "swapStartFinishToolStripMenuItem_Click", null, null);
        Stage(window, "44 STR");
        // Here the finish count is below the start, yet the assertion still expects 45.333.
        Timer(window, "A999000", "B44333");
        Stage(window, "45 STR");
        Timer(window, "?32154");
        Stage(window, "46 STR");
        Timer(window, "\x0E 1 47.5");
        // With no car staged the time goes to an auto-created 999 Z.
        Timer(window, "?00005");
        Assert.Equal("42,3,45.3330,0,0,False;43,3,2.0000,0,0,False;44,3,45.3330,0,0,False;45,3,45.1230,0,0,False;" +
            "46,3,47.5000,0,0,False;999,3,50.0000,0,0,False", Query(connect, kRuns));
    }

    [Fact]
    public void StagingUnknownCarsAndTheManualAndStopwatchKeys()
    {
        EventWindow window = Open("timer_keys", out string connect);
        // A class text that matches no class yields a driver in a class named NEW, staged with
        // state 1.
        Stage(window, "77 new");
        Assert.Equal("77,NEW,1", Query(connect, "select d.number, c.name, d.eventstate from driver d join carclass c on c.id = d.carclass where d.number = '77'"));
        // Ctrl+G starts 77 (state 2); the sleep makes the Ctrl+H finish give a raw time above
        // zero.
        Assert.True(window.HandleKey(Keys.Control | Keys.G));
        Assert.Equal("2", Query(connect, "select eventstate from driver where number = '77'"));
        Thread.Sleep(50);
        Assert.True(window.HandleKey(Keys.Control | Keys.H));
        // Starts with no car staged take 999 Z, then 998 Z while 999 is on course.
        Assert.True(window.HandleKey(Keys.Alt | Keys.S));
        Assert.True(window.HandleKey(Keys.Alt | Keys.S));
        Assert.True(window.HandleKey(Keys.Alt | Keys.Shift | Keys.S));
        // The three key starts leave 999 on course and 998 staged.
        Assert.Equal("2;1", Query(connect, "select eventstate from driver where number in ('999', '998') order by number desc"));
        Thread.Sleep(50);
        Assert.True(window.HandleKey(Keys.Alt | Keys.F));
        // Alt+F finishes 999, the car on course; 998 has no run time yet.
        Assert.Equal("77,3,True;999,3,True;998,1,False", Query(connect, "select d.number, d.eventstate, r.rawtime > 0 from run r join driver d on d.id = r.driver order by r.id"));
    }

    [Fact]
    public void PenaltiesAndDnfByKeysAndCells()
    {
        EventWindow window = Open("timer_penalties", out string connect);
        Stage(window, "42 STR");
        Timer(window, "T 0001      01 13:45:07.123", "T 0001      02 13:45:52.456");
        DataGridView runs = Select(window, 0);
        // These four keys together leave one cone and one gate, which the Penalty cell shows as "1
        // (1)".
        window.HandleKey(Keys.Oemplus);
        window.HandleKey(Keys.Add);
        window.HandleKey(Keys.Control | Keys.Add);
        window.HandleKey(Keys.Subtract);
        Assert.Equal("42,3,45.3330,1,1,False", Query(connect, kRuns));
        Assert.Equal("1 (1)", runs.Rows[0].Cells[5].Value);
        // Ctrl+D marks the run DNF and keeps the cone and gate counts.
        window.HandleKey(Keys.Control | Keys.D);
        Assert.Equal("42,3,45.3330,1,1,True", Query(connect, kRuns));

        // The cell can be typed in and takes the text the grid shows; the raw time stays, and text
        // that is no penalty gives the stored one back.
        Call(window, "OnCellEnter", null, new DataGridViewCellEventArgs(5, 0));
        Assert.False(runs.Rows[0].Cells[5].ReadOnly);
        string[] cells = { "2 (1)", "(3)", "4", "", "dnf", "two" };
        // Each text pairs with the row at the same index: "2 (1)" gives 2 cones and 1 gate, "(3)"
        // gives 3 gates, "4" gives 4 cones, an empty text clears both, and "dnf" sets dnf with
        // counts of 0.
        string[] rows = { "2,1,False", "0,3,False", "4,0,False", "0,0,False", "0,0,True", "0,0,True" };
        for (int i = 0; i < cells.Length; i++)
        {
            runs.Rows[0].Cells[5].Value = cells[i];
            Assert.Equal("42,3,45.3330," + rows[i], Query(connect, kRuns));
        }
        // After "two" the cell shows the stored DNF again.
        Assert.Equal("DNF", runs.Rows[0].Cells[5].Value);

        // A change made while a notice waits for the window is stored.
        Database.Execute(connect, "update driver set firstname = 'Anne' where id = 40");
        // The pause gives the driver-change notice time to arrive before the cell edit.
        Thread.Sleep(1000);
        runs.Rows[0].Cells[5].Value = "3";
        Assert.Equal("42,3,45.3330,3,0,False", Query(connect, kRuns));
        // WaitFor polls until the window has applied the new first name.
        Assert.True(Database.WaitFor(() => "Anne" == Station.Event(window).FindDriver(40).GetDriverInfo().mFirstName));
    }

    [Fact]
    public void RemoveTakesAnUntimedRunAndKeepsTheDriver()
    {
        EventWindow window = Open("timer_remove", out string connect);
        Stage(window, "43 STR");
        Timer(window, "T 0001      01 10:00:00.000", "T 0001      02 10:00:45.000");
        Stage(window, "42 STR");
        Timer(window, "T 0001      01 10:01:00.000", "T 0001      02 10:01:46.000");
        // A penalty typed in, then the time cleared: the current cell stays in the Penalty column.
        DataGridView runs = Field<DataGridView>(window, "mRuns");
        runs.CurrentCell = runs.Rows[1].Cells[5];
        runs.Rows[1].Cells[5].Value = "1";
        // Yes answers the confirmation boxes that Ctrl+R and Ctrl+X may raise.
        using (CloseMessages(DialogResult.Yes))
        {
            Assert.True(window.HandleKey(Keys.Control | Keys.R));
            Assert.True(window.HandleKey(Keys.Control | Keys.X));
        }
        // Only 43's timed run is left, and driver 40 still exists.
        Assert.Equal(1, runs.RowCount);
        Assert.Equal("43,3,45.0000,0,0,False", Query(connect, kRuns));
        Assert.NotNull(Station.Event(window).FindDriver(40));
    }

    [Fact]
    public void AScanStagesTheDriver()
    {
        EventWindow window = Open("timer_scan", out string connect);
        // The two member scans together stage 42 only once, and "43 STR" stages 43 by number and
        // class.
        window.HandleScanner("a12345");
        window.HandleScanner("A12345");
        window.HandleScanner("43 STR");
        Assert.Equal("42,1,0.0000,0,0,False;43,1,0.0000,0,0,False", Query(connect, kRuns));
    }

    [Fact]
    public void MovingRowsAndSwitchingCourseAndRunGroup()
    {
        EventWindow window = Open("timer_moves", out string connect);
        Stage(window, "42 STR");
        Stage(window, "43 STR");
        DataGridView runs = Select(window, 1);
        // Alt+Up moves 43 above 42 and stores command 1 and commandindex 1; Ctrl+Down moves it
        // back and stores 2 and 2.
        Assert.True(window.HandleKey(Keys.Alt | Keys.Up));
        Assert.Equal("43", runs.Rows[0].Cells[0].Value);
        Assert.Equal("1,1", Query(connect, "select command, commandindex from driver where number = '43'"));
        Assert.True(window.HandleKey(Keys.Control | Keys.Down));
        Assert.Equal("42", runs.Rows[0].Cells[0].Value);
        Assert.Equal("2,2", Query(connect, "select command, commandindex from driver where number = '43'"));

        // Course B has no runs and Heat 2 none either; switching back to course A shows both
        // staged rows again.
        Field<ComboBox>(window, "mCourse").SelectedIndex = 1;
        Assert.Equal(0, runs.RowCount);
        Field<ComboBox>(window, "mCourse").SelectedIndex = 0;
        Assert.Equal(2, runs.RowCount);
        Field<ComboBox>(window, "mRunGroup").SelectedIndex = 1;
        Assert.Equal(0, runs.RowCount);
        // The run-group switch is stored in the event as group 21, with course 10 kept.
        Assert.Equal("21,10", Query(connect, "select currentrungroup, currentcourse from event"));

        // 42 finishes and is staged again: 43 staged below 42's finished run stays there.
        Field<ComboBox>(window, "mRunGroup").SelectedIndex = 0;
        Timer(window, "T 0001      01 10:00:00.000", "T 0001      02 10:00:45.000");
        Stage(window, "42 STR");
        Select(window, 1);
        Assert.True(window.HandleKey(Keys.Alt | Keys.Up));
        Assert.Equal("42,1,45.0000,0,0,False;43,1,0.0000,0,0,False;42,1,0.0000,0,0,False", Query(connect, kRuns));
    }

    [Fact]
    public void TheTimeLogIsReadBackOnReopening()
    {
        EventWindow window = Open("timer_log", out string connect);
        Stage(window, "42 STR");
        Timer(window, "T 0001      01 13:45:07.123", "T 0001      02 13:45:52.456");
        Stage(window, "43 STR");
        Timer(window, "A999000", "B44333", "?32154", "T 0001      01 13:50:00.000", "T 0001      01 13:50:01.000", "T-0001      01 13:50:01.000");
        Event ev = Station.Event(window);
        // Flushing makes the file hold every line before another window reads it.
        Call(ev, "FlushTimeLog");

        EventWindow again = new EventWindow();
        using (CloseMessages())
        {
            // CloseMessages cancels any box OpenLog shows while reading the log.
            Station.Event(again).OpenLog(ev.mOptions.mName);
        }
        Call(again, "showFinishTimesToolStripMenuItem_Click", null, null);
        ListBox finished = Field<ListBox>(Field<FinishTimes>(again, "mFinishTimes"), "mRunTimes");
        // Three finished times come back from the log: 45.123 and twice 45.333.
        Assert.Equal(new object[] { "45.123", "45.333", "45.333" }, finished.Items.Cast<object>());
        // 13:50:00.000 is 49,800 s after midnight, so 49800000 ms; the 13:50:01 start was undone,
        // leaving one running time.
        Assert.Equal(49800000, Field<List<RunTime>>(again, "mRunningTimes").Single().start);

        // A line cut short, as a crash leaves it, still lets the log be opened to write on.
        Call(Station.Event(again), "FlushTimeLog");
        string log = TimeLog(ev.mOptions.mName);
        // The appended text has no line end, like a line cut off mid-write.
        File.AppendAllText(log, "2024-05-04 13:5");
        Event third = Station.Event(new EventWindow());
        using (CloseMessages())
        {
            third.OpenLog(ev.mOptions.mName);
        }
        third.WriteTimeLog("Start 1000");
        Call(third, "FlushTimeLog");
        // The new entry is a whole line ending in CRLF, with a prefix before " Start 1000".
        Assert.EndsWith(" Start 1000\r\n", File.ReadAllText(log));
    }

    [Fact]
    public void TheTimeLogKeepsItsLinesThroughFailedWrites()
    {
        EventWindow window = Open("timer_log_fail", out _);
        Event ev = Station.Event(window);
        string log = TimeLog(ev.mOptions.mName);
        // The disk takes none of the start's two lines, then takes the finish.
        FileStream file = Field<FileStream>(ev, "mTimeLog");
        // A read-only stream makes every write fail, and FileShare.ReadWrite lets it open while
        // the station's stream still holds the file.
        using (FileStream refusing = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            SetField(ev, "mTimeLog", refusing);
            Stage(window, "42 STR");
            Timer(window, "T 0001      01 10:00:00.000");
        }
        SetField(ev, "mTimeLog", file);
        Timer(window, "T 0001      02 10:00:45.000");
        Call(ev, "FlushTimeLog");
        // The third word of each four-word line shows the start's two lines written before Finish
        // and Total once the real stream is back.
        Assert.Equal(new[] { "Start", "Offset", "Finish", "Total" },
            File.ReadAllLines(log).Select(l => l.Split(' ')).Where(t => t.Length == 4).Select(t => t[2]));
    }

    [Fact]
    public void ASecondStationFindsTheFirstAndOpensItsEventReadOnly()
    {
        // The Test event (id 0), as SetEvent opens only that one unlicensed, with no run group
        // stored yet, as Timing stores a new event. Under Mono the stations' responders share the
        // port and the newest answers, so its thread is let bind; a newer station of another run
        // on this machine may answer instead, so it asks again.
        EventWindow first = new EventWindow();
        string connect = Station.Open(Station.Event(first), "timer_second");
        // kEvent is loaded with id 0, then currentrungroup is set back to null.
        Database.Execute(connect, string.Format(kEvent, 0, "timer_second") + "update event set currentrungroup = null;");
        File.Delete(TimeLog("Timer timer_second"));
        first.SetEvent(Station.Events(Station.Event(first))[0]);
        SetField(first, "mInSetup", false);
        EventWindow second = null;
        Event ev = null;
        using (CloseMessages())
        {
            // Up to five tries, 500 ms apart, until the event found is this run's.
            for (int i = 0; i < 5 && "Timer timer_second" != ev?.mOptions.mName; i++)
            {
                Thread.Sleep(500);
                second = new EventWindow();
                Assert.True(second.FindExisting());
                ev = Station.Event(second);
            }
        }
        Assert.Equal("Timer timer_second", ev.mOptions.mName);
        // The second station's log id is ".1", and its event is read-only.
        Assert.Equal(".1", ev.GetLogID());
        Assert.True(ev.IsReadOnly());
        Assert.Equal("Ann", ev.FindDriver(40).GetDriverInfo().mFirstName);
        SetField(second, "mInSetup", false);

        // A run timed at the first station shows in the second's grid.
        Stage(first, "42 STR");
        Timer(first, "T 0001      01 10:00:00.000", "T 0001      02 10:00:45.000");
        DataGridView runs = Field<DataGridView>(second, "mRuns");
        // WaitFor polls until the second grid shows the single run with 45.000 in its time column.
        Assert.True(Database.WaitFor(() => 1 == runs.RowCount && "45.000" == (string)runs.Rows[0].Cells[2].Value));
    }
}
