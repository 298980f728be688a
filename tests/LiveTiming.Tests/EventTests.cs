extern alias timing;
using System.Reflection;
using System.Threading.Tasks;
using LiveTiming;
using TimingShared;
using Xunit;

public class EventTests
{
    [Fact]
    public void FindsTheStationLoadsItsEventAndFollowsNotices()
    {
        string connect = Database.Create("livetiming_test");
        new timing::Timing.Event(null).OpenDatabase(connect, "127.0.0.1");
        Database.Execute(connect, Database.kSampleEvent);
        Task<string> station = Database.Station(connect,
            text => Crypto.DecryptStringAES(text, Crypto.kSharedKey), text => Crypto.EncryptStringAES(text, Crypto.kSharedKey));
        EventWindow window = new EventWindow();

        Assert.True(window.SetupNetwork());
        Assert.Equal("Name~LiveTiming", station.Result);

        Event ev = (Event)typeof(EventWindow).GetField("mEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        Assert.Equal("Heat 1", ev.GetRunGroup().GetName());
        Assert.Equal(1, ev.GetCurrentCourse());
        Driver driver = ev.FindDriver(1);
        Assert.Equal("STR", driver.GetClass().GetName());
        Assert.Same(ev.GetRunGroup(), driver.GetRunGroup());
        Assert.Equal(47.123, driver.GetBest(1).GetTime(), 3);

        // A class edit by another station arrives as a notice and keeps the class's index.
        Database.Execute(connect, "update carclass set description='Street tires' where id=1");
        Assert.True(Database.WaitFor(() => driver.GetClass().GetDescription() == "Street tires"));
        Assert.Equal(1.0, driver.GetClass().GetIndex());
    }
}
