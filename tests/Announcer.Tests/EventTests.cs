extern alias timing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Announcer;
using TimingShared;
using Xunit;
using TimingCrypto = timing::TimingShared.Crypto;
using TimingDriver = timing::TimingShared.Driver;
using TimingRun = timing::TimingShared.Run;

public class EventTests
{
    [Fact]
    public void FindsTimingAndFollowsItsStagingAndFinishes()
    {
        var station = TimingStation.Start("announcer_test");
        // Another event in the same database, with a car of its own.
        Database.Execute(TimingStation.sConnect, "insert into event (id, name) values (90, 'Other Event');" +
            "insert into course (id, name, event, runs, practice) values (90, 'Course A', 90, 4, false);" +
            "insert into rungroups (id, event, name, \"index\") values (90, 90, 'Heat 1', 0);" +
            "insert into carclass (id, event, name, \"index\", description, rungroup, novice) values (90, 90, 'SS', 1.0, 'Super Street', 90, false);" +
            "insert into driver (id, carclass, rungroup, number) values (90, 90, 90, '7');");
        EventWindow window = new EventWindow();
        Assert.True((bool)typeof(EventWindow).GetMethod("SetupNetwork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null));
        Event ev = (Event)typeof(EventWindow).GetField("mEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        DataGridView next = (DataGridView)typeof(EventWindow).GetField("mNextFinish", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        DataGridView results = (DataGridView)typeof(EventWindow).GetField("mClassResults", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        // Once connected, the big time no longer shows the attempt count.
        Assert.Equal("", ((Label)typeof(EventWindow).GetField("mTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window)).Text);
        Driver driver = ev.FindDriver(1);

        // A car added to the other event and a run of its car change nothing here, and later
        // notices still show.
        Database.Execute(TimingStation.sConnect, "insert into driver (id, carclass, rungroup, number) values (91, 90, 90, '8')");
        Database.Execute(TimingStation.sConnect, "insert into run (id, driver, course, rawtime, cones, gates, dnf, rungroup) values (90, 90, 90, 50.0, 0, 0, false, 90)");

        // Staged at the station, the car shows as staged in "next to finish".
        TimingDriver timed = station.FindDriver(1);
        timed.SetState(TimingDriver.STATE_STAGED, true);
        Assert.True(Database.WaitFor(() => 1 == next.Rows.Count && ((string)next.Rows[0].Cells[0].Value).EndsWith("staged")));
        // The display lock is free for the window's handlers and other announcer screens.
        using (Mutex display = new Mutex(false, "TimingDataMutex"))
        {
            Assert.True(display.WaitOne(1000));
            display.ReleaseMutex();
        }

        // Another run group made current lists none of Heat 1's cars; back in Heat 1 the car is listed once.
        station.SetRunGroup(station.AddRunGroup("Heat 2"));
        Assert.True(Database.WaitFor(() => "Heat 2" == ev.GetRunGroup()?.GetName() && 0 == next.Rows.Count));
        station.SetRunGroup(station.GetRunGroups()[0]);
        Assert.True(Database.WaitFor(() => "Heat 1" == ev.GetRunGroup().GetName() && 1 == next.Rows.Count));

        // Its finish places it in its class with the new best.
        timed.SetState(TimingDriver.STATE_ONCOURSE, true);
        timed.SetTime(44.5, 1);
        station.UpdateRun(timed, timed.GetLastRun(1));
        timed.SetState(TimingDriver.STATE_FINISHED, true);
        Assert.True(Database.WaitFor(() => 0 == next.Rows.Count && 44.5 == driver.GetBest(1).GetRawTime()));
        Assert.Equal(1, driver.GetClass().GetPosition(driver).mPosition);
        Assert.Equal(1, results.Rows.Count);

        // Run group and course changes at the station arrive as notices, and the window follows
        // them: the title, one column per run, and no class results of another course.
        station.GetRunGroups()[0].SetName("Heat A");
        Assert.True(Database.WaitFor(() => "Heat A" == ev.GetRunGroup().GetName() && window.Text.StartsWith("Test Event run group Heat A ")));
        Database.Execute(TimingStation.sConnect, "update course set runs=3 where id=1");
        Assert.True(Database.WaitFor(() => 3 == ev.GetRunCount(1) && 7 == results.Columns.Count));
        Database.Execute(TimingStation.sConnect, "insert into course (id, name, event, runs, practice) values (2, 'Course B', 1, 2, false)");
        Assert.True(Database.WaitFor(() => 2 == station.mOptions.mCourseCount));
        station.SetCourse(2);
        Assert.True(Database.WaitFor(() => 2 == ev.GetCurrentCourse() && 6 == results.Columns.Count && 0 == results.Rows.Count));
        Assert.StartsWith("Test Event run group Heat A ", window.Text);
        // Each set-up takes the most recent run out and puts it back; the one run stays the best.
        Assert.Equal(44.5, driver.GetBest(1)?.GetRawTime());

        // Timed runs made at the station on Course A, then one on Course B of two runs: it is
        // Course B's best.
        foreach (var made in new[] { (1, 46.0), (1, 47.0), (2, 48.0) })
        {
            TimingRun run = new TimingRun(station, timed, station.GetRunGroup(), made.Item1);
            run.SetTime(made.Item2);
            timed.AddRun(run, true, false);
        }
        Assert.True(Database.WaitFor(() => 48.0 == driver.GetBest(2)?.GetRawTime()));
    }

    [Fact]
    public void ReadsNoMessageOfAnotherKey()
    {
        Assert.Equal("Name~Announce", Crypto.DecryptStringAES(TimingCrypto.EncryptStringAES("Name~Announce", Crypto.kSharedKey), Crypto.kSharedKey));
        Assert.Equal("", Crypto.DecryptStringAES(TimingCrypto.EncryptStringAES("Name~Announce", "another key"), Crypto.kSharedKey));
        Assert.Equal("", Crypto.DecryptStringAES("not a message", Crypto.kSharedKey));
    }
}
