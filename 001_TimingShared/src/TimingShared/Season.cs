/*
 * Describes a points season and per-class season tallies. A Season holds settings, a list of event
 * Options and a list of point values. It is filled either directly through the first constructor
 * or, through the second, by passing itself to the event's GetSeason.
 */
using System.Collections.Generic;

namespace TimingShared {
  public class SeasonResults {
    public int[] best;
    public int[] points;
    public string className = "";
    public int size;
    public int total;
    public int average;
    public int count;
    public bool novice;
    /// <summary>
    /// Both arrays get count slots, each preset to -1 so an unfilled slot differs from a real 0. A
    /// count of 0 gives empty arrays, and a negative count throws.
    /// </summary>
    public SeasonResults(int count) {
      points = new int[count];
      best = new int[count];
      size = count;
      for (int c = 0; c < count; c++) {
        points[c] = -1;
        best[c] = -1;
      }
    }
  }

  public class Season : GetEventListInterface, GetSeasonPointsListInterface {
    private int mID;
    private string mName;
    private bool mUseIndex;
    private int mEventCount;
    private int mCount;
    private bool mMultiple;
    private List<Options> mEvents = new List<Options>();
    private List<int> mPoints = new List<int>();
    public Season( int season, string name, bool useIndex, int events, int count, bool multiple) {
      mID = season;
      mName = name;
      mUseIndex = useIndex;
      mEventCount = events;
      mCount = count;
      mMultiple = multiple;
    }

    /// <summary>
    /// Only mID is set here; every other field depends on what ev.GetSeason does with this object.
    /// </summary>
    public Season(EventBase ev, int season) {
      mID = season;
      ev.GetSeason( this );
    }

    public int GetID() { return mID; }

    public void Event(Options options) { mEvents.Add(options); }
    public void RemoveEvent(Options option) {
      // Only the first entry equal to option is removed; if none matches, the list is unchanged.
      mEvents.Remove(option);
    }
    public void Count(int points) { mPoints.Add(points); }
    public void Setup(string name, bool useIndex, int count, int eventCount, bool multiple) {
      mName = name;
      mUseIndex = useIndex;
      mCount = count;
      mEventCount = eventCount;
      mMultiple = multiple;
      // Only the points list is cleared, not the events, so Count calls made before Setup are
      // lost.
      mPoints.Clear();
    }
    public string GetName() { return mName; }
    public int GetEventCount() { return mEventCount; }
    public int GetCount() {  return mCount; }
    public bool GetUseIndex() { return mUseIndex; }
    public bool GetMultiple() { return mMultiple; }
    /// <summary>
    /// The live list is returned, not a copy, so changes made by callers alter this season.
    /// </summary>
    public List<int> GetPoints() { return mPoints; }
    public List<Options> GetEvents() { return mEvents; }
  }
}
