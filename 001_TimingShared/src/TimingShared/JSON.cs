using System;
using System.Collections.Generic;

namespace TimingShared {
  /// <summary>
  /// JSON exchange types keep public fields so Newtonsoft.Json maps them by name; renaming a field
  /// changes the JSON key.
  /// </summary>
  [Serializable]
  public class JSONRun {
    /// <summary>
    /// Times are in seconds as doubles, unlike the millisecond integers used by the live feed.
    /// </summary>
    public double rawtime;           // Raw Time
    public double split1;            // Split 1
    public double split2;            // Split 2
    public int cones;                // Number of Cone penalties
    public int gates;                // Number or gate penalties
    public bool dnf;                 // Did Not Finish
    public string course;            // Name of the course
    public string rungroup;          // Name of the rungroup this run was in
    public DateTime created;         // Date and Time that the driver completed their run.
  }

  [Serializable]
  public class JSONDriver {
    public string index;            // Index
    /// <summary>
    /// May be absent in older JSON, so readers must allow null.
    /// </summary>
    public string codriver;         // Optional codriver. Note this was added sometime in the 8.5 version.
    public string runGroup;         // Name of the run group the driver was in.
    public string number;           // Car number
    public string firstName;        // First Name
    public string lastName;         // Last Name
    public string street;           // Street Address
    public string street2;          // Street Address line 2
    public string city;             // City
    public string state;            // State
    public string zip;              // Zip Code
    public string phone;            // phone
    public string email;            // email
    public string car;              // optional car description
    public string member;           // Optional membership number
    public bool novice;             // true if a novice.
    /// <summary>
    /// May be null or empty for a driver with no runs yet.
    /// </summary>
    public List<JSONRun> runs;      // Contains all runs the driver has.
  }

  [Serializable]
  public class JSONCarClass {
    public string name;             // name of the car class
    /// <summary>
    /// A class-level index; when a driver has an index value, that one applies instead.
    /// </summary>
    public double index;            // course index for class (if present). Use index field of JSONDriver for driver's index.
    public string description;      // Description of class.
    public string category;         // Category class belongs to.
    /// <summary>
    /// Kept for older data; the driver's runGroup is normally the one to use.
    /// </summary>
    public string rungroup;         // Name of the runGroup the class is in. This backports 8.2 information. Generally use the run group that the driver is in.
    public bool novice;             // true if entire class is in novice.
    public List<JSONDriver> drivers;// Drivers in this class.
  }

  [Serializable]
  public class JSONRunGroup {
    public string name;             // Name of the run group
    /// <summary>
    /// This number decides which group drivers are moved into after a group has been closed out.
    /// </summary>
    public int index;               // Index of the pickle barrel (used to determine what group to assign drivers to when a group has been closed out.
  }

  [Serializable]
  public class JSONCourse {
    public string name;             // Name of the course
    public int runs;                // Number of the expected runs on the course.
    public bool practice;           // true if this course is for practice runs.
  }

  [Serializable]
  public class JSONEvent {
    public int version;             // Version number of the JSON format.
    public string name;             // Name of the event
    public DateTime created;        // Date and time the JSON was created.
    /// <summary>
    /// Penalties are whole seconds, added per cone or gate to the raw time when scoring.
    /// </summary>
    public int conePenalty;         // Number of seconds per cone penalty
    public int gatePenalty;         // Number of seconds per gate penalty
    /// <summary>
    /// Only this many runs count toward a driver's result.
    /// </summary>
    public int useRuns;             // How many runs count for the event
    public bool useGate;            // Is GATE scoring enabled.
    public bool split1;             // Does this event use split1
    public bool split2;             // Does this event use split2
    public string split1Name;       // name of split1
    public string split2Name;       // name of split2
    public List<JSONCourse> courses;// Courses that have been assigned to this event
    // As of 8.7 groups are sequences within the courses. Run group is one of the pieces of information
    // required to separate drivers into sequences.
    // The groups are used to indicate car classes that are to be run together.
    public List<JSONRunGroup> groups; // Run groups assigned to this event
    public List<JSONCarClass> carClasses;// List of car classes of the drivers.
  }
}
