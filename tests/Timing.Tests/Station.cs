using System.Reflection;
using Timing;
using Xunit;

/// <summary>
/// Timing as the tests start it, behind the licence check: the main window, its event, and a
/// fresh database opened through the event, whose schema check lays the tables.
/// </summary>
static class Station
{
    public static Event Event(EventWindow window)
    {
        return (Event)typeof(EventWindow).GetField("mEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }

    public static string Open(Event ev, string name)
    {
        string connect = Database.Create(name);
        Assert.True(ev.OpenDatabase(connect, "127.0.0.1", true));
        return connect;
    }
}
