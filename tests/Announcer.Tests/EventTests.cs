extern alias live;
extern alias timing;
using System.Reflection;
using System.Threading.Tasks;
using Announcer;
using TimingShared;
using Xunit;
using LiveCrypto = live::TimingShared.Crypto;

public class EventTests
{
    [Fact]
    public void FindsAStationThatAnotherProgramEncryptsFor()
    {
        string connect = Database.Create("announcer_test");
        new timing::Timing.Event(null).OpenDatabase(connect, "127.0.0.1");
        Database.Execute(connect, Database.kSampleEvent);
        Task<string> station = Database.Station(connect,
            text => LiveCrypto.DecryptStringAES(text, LiveCrypto.kSharedKey), text => LiveCrypto.EncryptStringAES(text, LiveCrypto.kSharedKey));
        EventWindow window = new EventWindow();

        Assert.True((bool)typeof(EventWindow).GetMethod("SetupNetwork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null));
        Assert.Equal("Name~Announce", station.Result);

        // A run recorded at the station reaches the driver.
        Event ev = (Event)typeof(EventWindow).GetField("mEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        Driver driver = ev.FindDriver(1);
        Database.Execute(connect, "insert into run (id, driver, course, rawtime, cones, gates, dnf, rungroup) values (2, 1, 1, 44.5, 0, 0, false, 1)");
        Assert.True(Database.WaitFor(() => driver.GetRuns(1).Count == 2));
        Assert.Equal(44.5, driver.GetBest(1).GetTime(), 3);
    }

    [Fact]
    public void ReadsNoMessageOfAnotherKey()
    {
        Assert.Equal("", Crypto.DecryptStringAES(LiveCrypto.EncryptStringAES("Name~LiveTiming", "another key"), Crypto.kSharedKey));
        Assert.Equal("", Crypto.DecryptStringAES("not a message", Crypto.kSharedKey));
    }
}
