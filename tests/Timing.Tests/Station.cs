using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Timing;
using TimingShared;
using Xunit;

/// <summary>
/// Timing as the tests start it, behind the licence check: the main window, its event, and a
/// fresh database opened through the event, whose schema check lays the tables; and the
/// reflection the tests reach the program's private fields and handlers with.
/// </summary>
static class Station
{
    const BindingFlags kAny = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

    class EventList : GetEventListInterface
    {
        public List<Options> mEvents = new List<Options>();
        public void Event(Options options) { mEvents.Add(options); }
    }

    public static Event Event(EventWindow window)
    {
        return Field<Event>(window, "mEvent");
    }

    public static string Open(Event ev, string name)
    {
        string connect = Database.Create(name);
        Assert.True(ev.OpenDatabase(connect, "127.0.0.1", true));
        return connect;
    }

    /// <summary>
    /// A new main window and its event on a fresh database, with no event stored yet.
    /// </summary>
    public static Event Open(string name, out EventWindow window)
    {
        window = new EventWindow();
        Event ev = Event(window);
        Open(ev, name);
        return ev;
    }

    /// <summary>
    /// The events the database lists, as the station's event list gets them.
    /// </summary>
    public static List<Options> Events(Event ev)
    {
        EventList list = new EventList();
        ev.GetEventList(list);
        return list.mEvents;
    }

    /// <summary>
    /// Stores a new event and loads it as the station loads it.
    /// </summary>
    public static Event Add(Event ev, Options options)
    {
        Assert.True(ev.AddEvent(options));
        return Load(ev, options.mEventID);
    }

    /// <summary>
    /// Reads the event back from the database into the station's event, as opening it does.
    /// </summary>
    public static Event Load(Event ev, int id)
    {
        Options options = Events(ev).Single(o => o.mEventID == id);
        ev.Init(options);
        if (ev.GetRunGroupSize() < 1)
        {
            ev.AddRunGroup("Heat 1");
        }
        ev.SetRunGroup(ev.GetRunGroups()[0]);
        ev.SetCourse(options.mCourse1ID);
        return ev;
    }

    /// <summary>
    /// A field of an object, private or not.
    /// </summary>
    public static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, kAny).GetValue(o);
    }

    /// <summary>
    /// Sets a field of an object, private or not.
    /// </summary>
    public static void SetField(object o, string name, object value)
    {
        o.GetType().GetField(name, kAny).SetValue(o, value);
    }

    /// <summary>
    /// Calls a method of an object, private or not, chosen among its overloads by the arguments.
    /// </summary>
    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethods(kAny)
            .Single(m => m.Name == method && m.GetParameters().Length == args.Length
                && m.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(x => x))
            .Invoke(target, args);
    }

    /// <summary>
    /// Runs a form's event handler as its control does, without a sender.
    /// </summary>
    public static void Click(object form, string handler, EventArgs e = null)
    {
        Call(form, handler, null, e ?? EventArgs.Empty);
    }
}
