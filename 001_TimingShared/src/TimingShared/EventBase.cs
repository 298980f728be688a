/*
 * Holds one event in memory and keeps it in step with the database. The constructor builds default
 * options and, through the overridable CreateSQL, the database layer. Connect opens the connect
 * string from a discovery reply, asks SQLInterface for the event, and counts the instance as
 * connected only when that load succeeds. Init, InitDriver, AddRunGroup and the driver and class
 * hooks fill four collections: the driver list, the class-sorted driver set, the class set and the
 * run-group list. Later database notices arrive through the Notify methods. The course, run-group
 * and settings notices change the shared options and lists here; the others are left to
 * subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TimingShared
{
    public interface GetEventListInterface
    {
        void Event(Options options);
    }

    public interface GetSeasonListInterface
    {
        Season NewSeason(int id, string name, bool useIndex, int events, int count, bool multiple);
    }

    public interface GetSeasonPointsListInterface
    {
        void Count(int points);
    }

    /// <summary>
    /// The event as all three programs hold it: the options, run groups, classes and drivers loaded
    /// through SQLInterface, the hooks that Driver, CarClass, RunGroup and Run call, and the
    /// database notices. Each program adds its own window work and, for Timing, the writes.
    /// </summary>
    public abstract class EventBase
    {
        /// <summary>
        /// The UDP port a timing station answers discovery requests on.
        /// </summary>
        public const int kPort = 51413;

        protected int mPort;
        protected EventWindow mWindow;
        public Options mOptions;
        protected SQLInterface mSQL;
        protected string mAppName;
        /// <summary>
        /// Stays true until Connect loads an event, and IsConnected reports its inverse. Connect
        /// sets it from GetEvent's result, so a failed load leaves the instance unconnected, and a
        /// failed Open leaves the flag as it was.
        /// </summary>
        protected bool mNeedConnect = true;

        /// <summary>
        /// Drivers in the order they were added. AddDriver checks this list with Contains, so
        /// adding the same driver again does not duplicate it.
        /// </summary>
        protected LinkedList<Driver> mDrivers = new LinkedList<Driver>();
        /// <summary>
        /// The same drivers ordered by ClassComparator. A SortedSet silently drops a driver that
        /// the comparator rates equal to one already in it.
        /// </summary>
        protected SortedSet<Driver> mDriversByClass = new SortedSet<Driver>(new ClassComparator());
        /// <summary>
        /// Classes ordered by CarClassComparator. FindCarClass and FindCarClass(int) search it
        /// linearly, by name or by id.
        /// </summary>
        protected SortedSet<CarClass> mClasses = new SortedSet<CarClass>(new CarClassComparator());
        protected LinkedList<RunGroup> mRunGroups = new LinkedList<RunGroup>();
        protected RunGroup mCurrentRunGroup;

        /// <summary>
        /// Both flags are volatile, so a value set on one thread, such as the window thread, is
        /// seen at once by another, such as the thread that delivers notices.
        /// </summary>
        private volatile bool mNotify = true;
        private volatile bool mInNotify = false;
        private StreamWriter mLog;
        /// <summary>
        /// Serialises OpenLog's swap of the writer with WriteLog's writes, so no line goes to a
        /// writer that is being closed.
        /// </summary>
        private readonly object mLogLock = new object();

        public EventBase(EventWindow window, int port)
        {
            mWindow = window;
            mPort = port;
            mOptions = new Options();
            // CreateSQL is virtual and is called from inside this base constructor. An override
            // therefore runs after the subclass's field initialisers but before the subclass
            // constructor body, so it can use only what those initialisers set.
            mSQL = CreateSQL(window);
        }

        protected virtual SQLInterface CreateSQL(EventWindow window)
        {
            return new SQLInterface(window, this);
        }

        #region Connection and discovery

        /// <summary>
        /// Where the discovery request goes: the "discovery" setting, the broadcast address unless
        /// it is set.
        /// </summary>
        public static IPAddress GetDiscoveryAddress()
        {
            // Registry.GetValue returns null when the key or the value is absent.
            object value = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", "discovery", null);
            if (null == value)
            {
                // Writes the broadcast address back as the setting, so the value is there to edit
                // on later starts.
                Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", "discovery", IPAddress.Broadcast.ToString());
                return IPAddress.Broadcast;
            }
            // The stored value must be text holding an address, because IPAddress.Parse throws on
            // anything else.
            return IPAddress.Parse((string)value);
        }

        public string GetAppName()
        {
            // Returns the subclass's log name, not mAppName, which holds the sanitised event name
            // that OpenLog last used.
            return GetLogName();
        }

        /// <summary>
        /// remote is the version the timing station reports; an empty one is not checked.
        /// </summary>
        public static void CheckVersion(string remote, string other, string local)
        {
            // Only warns, and only when the station sent a version that differs from the local
            // one. The caller goes on connecting in either case.
            if (!string.IsNullOrEmpty(remote) && remote != local)
            {
                MessageBox.Show("The timing station reports version " + remote + ", this is version " + local + ".",
                    "Version");
            }
        }

        /// <summary>
        /// Opens the station's database with the connect string from its discovery reply and loads
        /// the event it has open.
        /// </summary>
        public void Connect(string connect, string eventID, string course)
        {
            // Gives a subclass its turn before the database opens; the base does nothing here.
            RequestConnection();
            if (mSQL.Open(connect, ""))
            {
                // Convert.ToInt32 throws on text that is not a number. On success GotData receives
                // the same three strings, so a subclass can keep or pass on the connection
                // details.
                mNeedConnect = !mSQL.GetEvent(Convert.ToInt32(eventID), Convert.ToInt32(course));
                if (!mNeedConnect)
                {
                    GotData(new string[] { connect, eventID, course });
                }
            }
        }

        /// <summary>
        /// A second timing station: opens the database and returns the event's options without
        /// loading it.
        /// </summary>
        public Options ConnectExisting(string connect, string eventID, string course)
        {
            // Stays null when the database does not open or the event's options are not found.
            Options options = null;
            if (mSQL.Open(connect, ""))
            {
                int group = 0;
                options = mSQL.GetEventOptions(Convert.ToInt32(eventID), Convert.ToInt32(course), ref group);
                if (null != options)
                {
                    // GetEventOptions hands the current run group back through the ref argument,
                    // so the course and group are stamped onto the options here.
                    options.mCurrentCourse = Convert.ToInt32(course);
                    options.mCurrentRunGroup = group;
                }
            }
            return options;
        }

        public bool IsConnected()
        {
            return !mNeedConnect;
        }

        protected virtual void RequestConnection()
        {
        }

        public virtual void GotData(string[] parts)
        {
        }

        protected virtual void Setup(string path)
        {
            SetupNetwork();
        }

        protected virtual void SetupNetwork()
        {
        }

        /// <summary>
        /// Drops the loaded event; the database connection and its notices stay.
        /// </summary>
        public virtual void Close()
        {
            // Each class is cleared before the set is emptied. The options, mAppName and the open
            // log stay, so a later OpenLog with the same event name keeps the current log file.
            foreach (CarClass carClass in mClasses)
            {
                carClass.Clear();
            }
            mClasses.Clear();
            mRunGroups.Clear();
            mDrivers.Clear();
            mDriversByClass.Clear();
            mCurrentRunGroup = null;
        }

        #endregion

        #region Logging

        protected abstract string GetLogName();

        public virtual string GetLogID()
        {
            return "";
        }

        protected string Sanitize(string name)
        {
            // Replaces every character that is invalid in a file name, plus the path separators
            // and the colon, with '_'. For example, "Spring: Round 1/2" becomes "Spring_ Round
            // 1_2".
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new char[] { '\\', '/', ':' }))
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        /// <summary>
        /// Opens the event's log beside the time log, in the documents folder.
        /// </summary>
        public virtual void OpenLog(string name)
        {
            name = Sanitize(name);
            // The name is compared after sanitising, so loading the same event again keeps the
            // writer that is already open.
            if (mAppName == name)
            {
                return;
            }
            lock (mLogLock)
            {
                if (null != mLog)
                {
                    mLog.Close();
                    mLog = null;
                }
                try
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SelbeBex");
                    Directory.CreateDirectory(path);
                    // Appends to the file, for example "Spring_ Round 1.Timing2.log.txt" when
                    // GetLogName returns "Timing" and GetLogID returns "2".
                    mLog = new StreamWriter(Path.Combine(path, name + "." + GetLogName() + GetLogID() + ".log.txt"), true);
                }
                catch (Exception e)
                {
                    // A folder or file failure leaves mLog null, so WriteLog sends lines to the
                    // console instead.
                    Console.WriteLine("Logging unavailable: " + e.Message);
                }
            }
            // Set even when the open failed, so a later call with the same name does not try
            // again.
            mAppName = name;
        }

        /// <summary>
        /// Called from the notice thread too. An empty message only flushes; with no log open the
        /// line goes to the console.
        /// </summary>
        public void WriteLog(string message)
        {
            lock (mLogLock)
            {
                if (message.Length > 0)
                {
                    // Local time, to the millisecond.
                    string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
                    if (null != mLog)
                    {
                        mLog.WriteLine(line);
                    }
                    else
                    {
                        Console.WriteLine(line);
                    }
                }
                // Flushes on every call, so each line reaches the file at once; the
                // null-conditional skips this when no log is open.
                mLog?.Flush();
            }
        }

        #endregion

        #region Load and init

        /// <summary>
        /// Takes the options of the event being loaded (null when the query failed keeps the old
        /// ones) and sets the program up for it before the run groups load.
        /// </summary>
        public virtual void Init(Options options)
        {
            if (null != options)
            {
                mOptions = options;
            }
            // Setup gets the event name from whichever options are now current.
            Setup(mOptions.mName);
        }

        public virtual void InitBuffer(Options options)
        {
        }

        public void InitDriver(CarClass carClass, CarClass indexClass, DriverInfo info, int id, string number,
            int runGroupID, int state, int command, int commandIndex, int codriver)
        {
            // The run group is looked up by id, so an id of 0 or an unknown id gives the driver no
            // group. The driver info is set after construction.
            Driver driver = new Driver(this, carClass, indexClass, id, number, FindRunGroup(runGroupID),
                state, command, commandIndex, codriver);
            driver.SetDriverInfo(info);
        }

        public void GetSeason(Season season)
        {
            mSQL.GetSeason(season);
        }

        #endregion

        #region Run groups

        public virtual void SetRunGroup(int groupID)
        {
            // An unknown id, or one that is not positive, resolves to null, and the base then
            // clears the current group.
            SetRunGroup(FindRunGroup(groupID));
        }

        /// <summary>
        /// The base accepts any group, null included; overrides can refuse by returning false.
        /// </summary>
        public virtual bool SetRunGroup(RunGroup group)
        {
            mCurrentRunGroup = group;
            return true;
        }

        public virtual bool SetRunGroup(Driver driver, RunGroup group)
        {
            return true;
        }

        public RunGroup GetRunGroup()
        {
            return mCurrentRunGroup;
        }

        /// <summary>
        /// By position, in run-group order.
        /// </summary>
        protected RunGroup GetRunGroup(int index)
        {
            // ElementAtOrDefault returns null for an index that is negative or past the end.
            return mRunGroups.ElementAtOrDefault(index);
        }

        public RunGroup[] GetRunGroups()
        {
            // Returns a copy, so the caller can iterate while notices change the list.
            return mRunGroups.ToArray();
        }

        public int GetRunGroupSize()
        {
            return mRunGroups.Count;
        }

        public void AddRunGroup(RunGroup group)
        {
            // Does not check for duplicates; NotifyRunGroups looks the id up before calling this.
            mRunGroups.AddLast(group);
        }

        protected void DeleteRunGroup(RunGroup group)
        {
            mRunGroups.Remove(group);
            // Clears the current group when it is the one removed, so GetRunGroup does not return
            // a group that is no longer listed.
            if (mCurrentRunGroup == group)
            {
                mCurrentRunGroup = null;
            }
        }

        public virtual void CreateRunGroup(RunGroup group, bool hasPriority)
        {
        }

        public virtual void RunGroupChanged(RunGroup group)
        {
        }

        public virtual RunGroup FindRunGroup(string name, bool create = false)
        {
            // Exact, case-sensitive name match; the first such group wins, or null when none
            // matches.
            return mRunGroups.FirstOrDefault(g => g.GetName() == name);
        }

        public RunGroup FindRunGroup(int id)
        {
            // Ids of 0 or less stand for no group and return null without a search.
            if (0 < id)
            {
                return mRunGroups.FirstOrDefault(g => g.GetID() == id);
            }
            return null;
        }

        #endregion

        #region Courses

        /// <summary>
        /// Makes the course current and re-sorts every class for it. False when the event has no
        /// such course.
        /// </summary>
        public virtual bool SetCourse(int course)
        {
            // The course becomes current and the classes are re-sorted before validity is checked,
            // so these changes stand even when false is returned.
            mOptions.mCurrentCourse = course;
            DoSetCourse(mOptions.mEventID, course);
            foreach (CarClass carClass in mClasses)
            {
                carClass.Reorder();
            }
            CourseChanged();
            // Course 2 counts only when the event has two courses. For example, with mCourseCount
            // 1 and course equal to mCourse2ID the result is false.
            return course == mOptions.mCourse1ID || (1 < mOptions.mCourseCount && course == mOptions.mCourse2ID);
        }

        public void SetCourse(string courseName)
        {
            // Any name other than course 2's, or any name when the event has one course, selects
            // course 1.
            SetCourse(courseName == mOptions.mCourse2Name && 1 < mOptions.mCourseCount
                ? mOptions.mCourse2ID : mOptions.mCourse1ID);
        }

        public virtual void DoSetCourse(int eventID, int course)
        {
        }

        public virtual void CourseChanged()
        {
        }

        public int GetCurrentCourse()
        {
            return mOptions.mCurrentCourse;
        }

        protected string GetCurrentCourseName()
        {
            // Course 1 is checked first; a course matching neither gives "".
            if (mOptions.mCurrentCourse == mOptions.mCourse1ID)
            {
                return mOptions.mCourse1Name;
            }
            if (mOptions.mCurrentCourse == mOptions.mCourse2ID)
            {
                return mOptions.mCourse2Name;
            }
            return "";
        }

        public string[] GetCourses()
        {
            // Take trims the pair to the course count: 1 gives only course 1's name, 0 gives an
            // empty array, and 2 or more gives both.
            return new string[] { mOptions.mCourse1Name, mOptions.mCourse2Name }.Take(mOptions.mCourseCount).ToArray();
        }

        public int GetRunCount(int course)
        {
            return mOptions.GetRuns(course);
        }

        public void SetRunCount(int course, int runs)
        {
            mOptions.SetRuns(course, runs);
        }

        public bool IsPractice(int course)
        {
            if (course == mOptions.mCourse1ID)
            {
                return mOptions.mPractice1;
            }
            if (course == mOptions.mCourse2ID)
            {
                return mOptions.mPractice2;
            }
            // An id that matches neither course is not practice.
            return false;
        }

        #endregion

        #region Drivers and classes

        public Driver[] GetDrivers()
        {
            // Returns a copy in insertion order, not class order.
            return mDrivers.ToArray();
        }

        public int GetDriverCount()
        {
            return mDrivers.Count;
        }

        public CarClass[] GetClasses()
        {
            return mClasses.ToArray();
        }

        protected void AddCarClass(CarClass carClass)
        {
            // Skips a class that is already in the set by ==. SortedSet.Add would also drop a
            // class that the comparator rates equal to one already present.
            if (!mClasses.Any(c => c == carClass))
            {
                mClasses.Add(carClass);
            }
        }

        public Driver FindDriver(int id)
        {
            return mDrivers.FirstOrDefault(d => d.GetID() == id);
        }

        /// <summary>
        /// Finds a driver from typed or scanned text: "number class", "class number" or a member
        /// number. With create, a missing class and driver are made, and the driver counts as
        /// auto-created.
        /// </summary>
        public Driver FindDriver(string text, bool create, bool manual)
        {
            // Trims the text and splits on spaces and tabs, dropping empty entries. Blank text
            // gives no words, and so returns null below.
            string[] words = text.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string number;
            string className;
            if (1 == words.Length)
            {
                // A single word is compared with an empty class name, and no driver is ever
                // created on this path.
                return mDrivers.FirstOrDefault(d => d.Compare("", words[0]));
            }
            if (2 != words.Length)
            {
                return null;
            }
            // A leading digit means "number class"; otherwise the text is read as "class number".
            // Only the part before '/' is kept as the class. For example, "12 STR/N" gives number
            // "12" and class "STR", while "STR 12" gives the same pair.
            if (char.IsDigit(words[0][0]))
            {
                number = words[0];
                className = words[1].Split('/')[0];
            }
            else
            {
                className = words[0].Split('/')[0];
                number = words[1];
            }
            Driver driver = FindDriver(className, number);
            if (null == driver && create)
            {
                // A missing class is made in the current run group. The new driver takes the
                // class's group, or the current group when the class has none.
                CarClass carClass = FindCarClass(className, true, mCurrentRunGroup);
                driver = new Driver(this, carClass, number, carClass.GetRunGroup() ?? mCurrentRunGroup);
                driver.SetAutoCreated(true);
            }
            return driver;
        }

        public Driver FindDriver(string className, string number)
        {
            return mDrivers.FirstOrDefault(d => d.Compare(className, number));
        }

        public Driver FindDriverByName(string firstName, string lastName)
        {
            return mDrivers.FirstOrDefault(d => d.CompareName(firstName, lastName));
        }

        public CarClass FindCarClass(int id)
        {
            return mClasses.FirstOrDefault(c => c.GetID() == id);
        }

        public CarClass FindCarClass(string name, bool create, RunGroup group)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // The search name is trimmed and upper-cased, so "str " finds a class named "STR". A
            // class created here receives the name as it was passed.
            CarClass carClass = mClasses.FirstOrDefault(c => c.GetName() == name.Trim().ToUpper());
            if (null == carClass && create)
            {
                carClass = new CarClass(this, name, group);
            }
            return carClass;
        }

        #endregion

        #region Notices

        public bool Notify()
        {
            return mNotify;
        }

        public void SetNotify(bool notify)
        {
            mNotify = notify;
        }

        public bool InNotify()
        {
            return mInNotify;
        }

        public void SetInNotify(bool inNotify)
        {
            mInNotify = inNotify;
        }

        /// <summary>
        /// The four abstract notices carry one database row change each for events, runs, drivers
        /// and classes. Each program handles them in its own way.
        /// </summary>
        public abstract void NotifyEvent(string action, string name, int id, int currentRunGroup, int currentCourse, double lastTime);

        public abstract void NotifyRun(string action, int runID, int driverID, int runGroup, DateTime created, double rawTime,
            int cones, int gates, bool dnf, int course, double split1, double split2);

        public abstract void NotifyDriver(string action, int driverID, int carClassID, int indexClassID, string number,
            int runGroupID, int state, int command, int commandIndex, int codriver, DriverInfo info);

        public abstract void NotifyCarClass(string action, int carClassID, string name, double index, string description,
            string category, int rungroup, bool novice);

        /// <summary>
        /// A second course is an INSERT, an edit an UPDATE, removing the second course a DELETE.
        /// </summary>
        public virtual void NotifyCourse(string action, int id, string name, int runs, bool practice)
        {
            switch (action)
            {
                // An insert always fills the second course slot and sets the count to 2.
                case "INSERT":
                    mOptions.mCourse2ID = id;
                    mOptions.mCourse2Name = name;
                    mOptions.mCourseCount = 2;
                    mOptions.mRuns2 = runs;
                    mOptions.mPractice2 = practice;
                    break;
                case "UPDATE":
                    if (id == mOptions.mCourse1ID)
                    {
                        mOptions.mCourse1Name = name;
                        mOptions.mRuns1 = runs;
                        mOptions.mPractice1 = practice;
                    }
                    else if (id == mOptions.mCourse2ID)
                    {
                        mOptions.mCourse2Name = name;
                        mOptions.mRuns2 = runs;
                        mOptions.mPractice2 = practice;
                    }
                    break;
                // Only the second course can be removed; its runs and practice values stay as they
                // were. Any other action is ignored.
                case "DELETE":
                    if (id == mOptions.mCourse2ID)
                    {
                        mOptions.mCourse2ID = -1;
                        mOptions.mCourse2Name = "";
                        mOptions.mCourseCount = 1;
                    }
                    break;
            }
        }

        public virtual void NotifyRunGroups(string action, int id, string name, int index)
        {
            RunGroup group = FindRunGroup(id);
            switch (action)
            {
                case "INSERT":
                    // A repeated insert for an id that is already known is skipped, so the list
                    // gets no duplicate group.
                    if (null == group)
                    {
                        AddRunGroup(new RunGroup(this, id, index, name));
                    }
                    break;
                case "UPDATE":
                    // Only the name changes; the group's position in the list stays the same. An
                    // unknown id is ignored.
                    group?.SetName(name);
                    break;
                case "DELETE":
                    if (null != group)
                    {
                        DeleteRunGroup(group);
                    }
                    break;
            }
        }

        /// <summary>
        /// Penalties of -1 were not in the notice and are left alone.
        /// </summary>
        public virtual void NotifySettings(string action, Options options)
        {
            // Only updates for the loaded event apply; notices for other events are ignored. The
            // run, gate and split settings are always copied, while the two penalties are copied
            // only when sent.
            if ("UPDATE" == action && options.mEventID == mOptions.mEventID)
            {
                if (-1 != options.mConePenalty)
                {
                    mOptions.mConePenalty = options.mConePenalty;
                }
                if (-1 != options.mGatePenalty)
                {
                    mOptions.mGatePenalty = options.mGatePenalty;
                }
                mOptions.mUseRuns = options.mUseRuns;
                mOptions.mUseGate = options.mUseGate;
                mOptions.mSplit1 = options.mSplit1;
                mOptions.mSplit2 = options.mSplit2;
                mOptions.mSplit1Name = options.mSplit1Name;
                mOptions.mSplit2Name = options.mSplit2Name;
            }
        }

        #endregion

        #region Hooks from Driver, CarClass, RunGroup and Run

        public virtual void CreateDriver(Driver driver)
        {
        }

        public virtual void AddDriver(Driver driver)
        {
            // Contains is a linear check, so adding the same driver again leaves the list
            // unchanged while the sorted set is still offered the driver.
            if (!mDrivers.Contains(driver))
            {
                mDrivers.AddLast(driver);
            }
            mDriversByClass.Add(driver);
        }

        public virtual void DeleteDriver(Driver driver)
        {
        }

        public virtual void SetDriverState(Driver driver, int state)
        {
        }

        public virtual void SetCodriver(Driver driver, Driver coDriver)
        {
        }

        public virtual void SetIndexClass(Driver driver, CarClass indexClass)
        {
        }

        public virtual void CreateClass(CarClass carClass)
        {
            AddCarClass(carClass);
        }

        public virtual void UpdateCarClass(CarClass carClass)
        {
        }

        public virtual void DeleteCarClass(CarClass carClass)
        {
            // Removes by ==, not by the set's comparator.
            mClasses.RemoveWhere(c => c == carClass);
        }

        public virtual void UpdateRun(Driver driver, Run run)
        {
        }

        public virtual void RemoveRun(Driver driver, Run run)
        {
        }

        public virtual void BestChanged(Driver driver)
        {
        }

        /// <summary>
        /// The base accepts every change by returning true. An override that returns false refuses
        /// the change.
        /// </summary>
        public virtual bool ChangeInfo(Driver driver, DriverInfo info)
        {
            return true;
        }

        public virtual bool ChangeNumber(Driver driver, string value)
        {
            return true;
        }

        public virtual bool ChangeClass(Driver driver, string value)
        {
            return true;
        }

        public virtual bool ChangeNumberAndClass(Driver driver, string number, string carClassName)
        {
            return true;
        }

        public virtual bool ChangeRunGroup(Driver driver, string value)
        {
            return true;
        }

        public virtual bool UpdateEvent(Options oldOptions, Options newOptions)
        {
            return true;
        }

        public virtual bool ShowIndexErrors()
        {
            return false;
        }

        public virtual bool UseIndex()
        {
            // Read from the current options, so it follows whatever settings are loaded.
            return mOptions.mUseIndex;
        }

        #endregion
    }
}
