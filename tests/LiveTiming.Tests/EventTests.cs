extern alias timing;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using LiveTiming;
using Microsoft.Win32;
using TimingShared;
using Xunit;
using TimingDriver = timing::TimingShared.Driver;

public class EventTests
{
    [Fact]
    public void FindsTimingAndPostsTheRunsItRecords()
    {
        var station = TimingStation.Start("livetiming_test");
        using (Process site = Database.Stub("live_site.py", 18732))
        {
            try
            {
                Registry.SetValue(Database.kKey, "site", "http://127.0.0.1:18732/");
                EventWindow window = new EventWindow();
                Assert.True(window.SetupNetwork());

                Event ev = (Event)typeof(EventWindow).GetField("mEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                Assert.Equal("Heat 1", ev.GetRunGroup().GetName());
                Driver driver = ev.FindDriver(1);
                Assert.Equal("STR", driver.GetClass().GetName());
                Assert.Equal(47.123, driver.GetBest(1).GetTime(), 3);
                WebClient web = new WebClient();
                Assert.True(Database.WaitFor(() => web.DownloadString("http://127.0.0.1:18732/").Contains("\"time\": \"45.123\"")));

                // A class edit arrives as a notice with the class's index.
                Database.Execute(TimingStation.sConnect, "update carclass set description='Street tires', \"index\"=0.85 where id=1");
                Assert.True(Database.WaitFor(() => driver.GetClass().GetDescription() == "Street tires"));
                Assert.Equal(0.85, driver.GetClass().GetIndex());

                // Timing stages the car while the site cannot be reached: that post fails, and does
                // not hold up the later ones.
                ev.mOptions.mSite = "http://127.0.0.1:1/";
                TimingDriver timed = station.FindDriver(1);
                timed.SetState(TimingDriver.STATE_STAGED, true);
                var messages = (System.Windows.Forms.TextBox)typeof(EventWindow).GetField("mRuns", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                Assert.True(Database.WaitFor(() => messages.Text.Contains("Failed to access web '/update.php'")));
                ev.mOptions.mSite = "http://127.0.0.1:18732/";

                // Timing times its run; the run reaches LiveTiming, and the site at its class's index.
                timed.SetTime(44.5, 1);
                station.UpdateRun(timed, timed.GetLastRun(1));
                Assert.True(Database.WaitFor(() => driver.GetRuns(1).Count == 2 && 44.5 == driver.GetBest(1).GetRawTime()));
                Assert.True(Database.WaitFor(() => web.DownloadString("http://127.0.0.1:18732/").Contains("\"time\": \"44.500\"")));
                Assert.Matches("\"index\": \"0.850\",\\s*\"driver\"", web.DownloadString("http://127.0.0.1:18732/"));

                // Reset drops the event and reads it again.
                typeof(EventWindow).GetMethod("mReset_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, null });
                Driver reloaded = ev.FindDriver(1);
                Assert.NotSame(driver, reloaded);
                Assert.Equal(2, reloaded.GetRuns(1).Count);
                Assert.Equal("Street tires", reloaded.GetClass().GetDescription());

                // A car staged under an unknown number and taken off again: Timing deletes its run
                // and then its placeholder driver, who leaves the index standings.
                Database.Execute(TimingStation.sConnect, "insert into driver (id, carclass, rungroup, number) values (2, 1, 1, '43')");
                Assert.True(Database.WaitFor(() => null != ev.FindDriver(2)));
                Database.Execute(TimingStation.sConnect, "insert into run (id, driver, course, rawtime, cones, gates, dnf, rungroup) values (10, 2, 1, 0, 0, 0, false, 1)");
                Assert.True(Database.WaitFor(() => 1 == ev.FindDriver(2).GetRuns(1).Count));
                Database.Execute(TimingStation.sConnect, "delete from run where id=10; delete from driver where id=2");
                Assert.True(Database.WaitFor(() => null == ev.FindDriver(2)));
                Assert.DoesNotContain(ev.GetIndex(), i => "43" == i.car);

                // Timing's audit removes the timed run; its best goes with it.
                Database.Execute(TimingStation.sConnect, "delete from run where driver=1 and rawtime=44.5");
                Assert.True(Database.WaitFor(() => 1 == reloaded.GetRuns(1).Count && 45.123 == reloaded.GetBest(1).GetRawTime()));

                // With a second course, the reset payload of course two names course one as the other.
                Database.Execute(TimingStation.sConnect, "insert into course (id, name, event, runs, practice) values (2, 'Course B', 1, 4, false)");
                Assert.True(Database.WaitFor(() => 2 == ev.mOptions.mCourseCount));
                LiveEvent course2 = (LiveEvent)typeof(EventWindow).GetMethod("GetLiveEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { 2, "Course B" });
                Assert.Equal(new[] { "Course A" }, course2.otherCourses);
            }
            finally
            {
                if (!site.HasExited)
                {
                    site.Kill();
                }
            }
        }
    }
}
