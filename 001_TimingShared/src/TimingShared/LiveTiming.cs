namespace TimingShared {
  // This file contains all the classes needed for LiveTiming
  public class LiveTimingRun {
    public int when;                // Time in Milliseconds.
    public int runID;               // Database primary key of driver record.
    public string heat;
    public string car;
    public string carClass;         // Class Rules abbreviation
    public string indexClass;       // Index Letter
    public string index;            // Index Value
    public string driver;           // full name
    public int runNumber;           // Run (1-6)
    public string time;             // ms converted to string
    public string split1;           // ms converted to string
    public string split2;           // ms converted to string
    public int cones;
    public int gates;
    public bool remove;             // Remove this driver (course officials/ recorders only)
    public bool dnf;
    public bool useBest;
  }

  /// <summary>
  /// Top-level live feed payload; version lets a reader detect a changed layout before trusting the
  /// other fields.
  /// </summary>
  public class LiveEvent {
    public int version = 1;         // version number of the format
    public string season;           // Season/Year
    public string eventName;        // name of the event
    public string course;           // Current course
    public string[] otherCourses;     // List of all other courses.
    public bool useGates;           // Does this event use gates.
    /// <summary>
    /// split1 and split2 are event-wide flags, so a display can decide once whether to show split
    /// columns at all.
    /// </summary>
    public bool split1;             // Does any run in the event have split1 times
    public bool split2;             // Does any run in the event have split2 times
    public string split1Name;       // Name of split 1
    public string split2Name;       // name of split 2
    public LiveTimingRun[] runs;
  }
}
