extern alias timing;
using System.Reflection;
using timing::Timing;
using TimingOptions = timing::TimingShared.Options;

/// <summary>
/// A timing station on a fresh database holding the sample event, loaded as Timing loads an event
/// it connects to, and answering discovery on this machine. One per test run: it holds the port.
/// </summary>
static class TimingStation
{
    public static string sConnect;
    public static Event sEvent;

    public static Event Start(string database)
    {
        if (null == sEvent)
        {
            sConnect = Database.Create(database);
            EventWindow window = new EventWindow();
            sEvent = (Event)typeof(EventWindow).GetField("mEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            sEvent.OpenDatabase(sConnect, "127.0.0.1");
            Database.Execute(sConnect, Database.kSampleEvent);
            TimingOptions options = sEvent.ConnectExisting(sConnect, "1", "1");
            sEvent.Init(options);
            sEvent.SetCourse(1);
            sEvent.SetRunGroup(sEvent.GetRunGroups()[0]);
            sEvent.InitBuffer(options);
        }
        return sEvent;
    }
}
