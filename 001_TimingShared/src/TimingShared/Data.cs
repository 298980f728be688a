/*
 * Holds an event's timing data. Run stores one driver's attempt: finish and split times in whole
 * milliseconds, plus cone and gate counts. RunGroup keeps its drivers in car-number order and,
 * separately, in the order they first ran, and it gathers the current course's runs from that
 * second list. DriverInfo carries a driver's contact and car details. SetFinishTime and the
 * penalty methods on Run report back to the owning EventBase through UpdateRun, while the plain
 * setters only return whether a value changed. The comparators order drivers or runs for result
 * lists, several of them putting drivers with no usable time last and falling back to Comparator,
 * which orders by class name, numeric car number and display string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Npgsql;
using NpgsqlTypes;

namespace TimingShared
{
    using System;
    #region Run

    // This is a single run for a driver.
    public class Run {
        /// <summary>
        /// Finish time in whole milliseconds; -1 marks a run with no finish, and GetRawTime treats
        /// any value of zero or below as no time.
        /// </summary>
        protected int mFinish=-1;
        /// <summary>
        /// Split times are also in milliseconds; zero or below reads back as no split.
        /// </summary>
        protected int mSplit1;
        protected int mSplit2;
        protected int mCones;
        protected int mGates;
        protected bool mDNF;
        protected int mID;
        protected Driver mDriver;
        protected DateTime mWhen;
        protected RunGroup mGroup;
        protected EventBase mEvent;
        protected int mCourseID;
        /// <summary>
        /// Set only by SetTime, to whether its latest call actually changed the finish.
        /// </summary>
        protected bool mTimeChanged;

        /// <summary>
        /// Creates a new, untimed run stamped with the current UTC time; it has no ID yet and
        /// mFinish stays -1 until a time is set.
        /// </summary>
        public Run(EventBase ev, Driver driver, RunGroup group, int courseID) {
            mEvent = ev;
            mDriver = driver;
            mGroup = group;
            mWhen = DateTime.UtcNow;
            mCourseID = courseID;
        }
        
        /// <summary>
        /// Rebuilds a stored run from values in seconds, each rounded to the nearest millisecond:
        /// 45.6789 becomes (int)(45678.9 + 0.5) = 45679.
        /// </summary>
        public Run(EventBase ev, Driver driver, int id, DateTime when,
                double time, int cones, int gates, bool dnf,
                int groupID, int courseID,
                double split1, double split2)
        {
            mEvent = ev;
            mID = id;
            mWhen = when;
            mDriver = driver;
            mFinish = (int)(time*1000.0+0.5);
            mSplit1 = (int)(split1*1000.0+0.5);
            mSplit2 = (int)(split2*1000.0+0.5);
            mCones = cones;
            mGates = gates;
            mDNF = dnf;
            // A group ID of 0 leaves the run without a group, and GetRunGroupID then returns 0.
            if (0 != groupID)
                mGroup = ev.FindRunGroup(groupID);
            mCourseID = courseID;
        }

        public bool WasTimeChanged()
        {
            return mTimeChanged;
        }

        /// <summary>
        /// A virtual hook; the base run always answers true.
        /// </summary>
        public virtual bool CountRun()
        {
            return true;
        }
        
        public void SetID(int id) {
            mID = id;
        }

        public int GetID() {
            return mID;
        }

        public RunGroup GetRunGroup() {
            return mGroup;
        }

        public int GetRunGroupID() {
            return (null != mGroup) ? mGroup.GetID() : 0;
        }

        public Driver GetDriver() {
            return mDriver;
        }

        public void SetDriver(Driver driver) {
            mDriver = driver;
        }

        public int GetCourse() {
            return mCourseID;
        }

        /// <summary>
        /// Compares in milliseconds after rounding, so 45.6791 against a stored 45679 counts as no
        /// change. It returns whether the finish changed and records the same answer in
        /// mTimeChanged.
        /// </summary>
        public bool SetTime(double time) {
            int iTime = (int)(time*1000.0 + 0.5);
            if (mFinish != iTime) {
                mTimeChanged = true;
                mFinish = iTime;
                return true;
            }
            mTimeChanged = false;
            return false;
        }

        /// <summary>
        /// Uses the same rounding as SetTime but leaves mTimeChanged alone; the event is not
        /// notified.
        /// </summary>
        public bool SetSplit1(double time) {
            int iTime = (int)(time*1000.0 + 0.5);
            if (mSplit1 != iTime) {
                mSplit1 = iTime;
                return true;
            }
            return false;
        }

        public bool SetSplit2(double time) {
            int iTime = (int)(time*1000.0 + 0.5);
            if (mSplit2 != iTime) {
                mSplit2 = iTime;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the finish already in milliseconds, unlike SetTime, then has the event refresh
        /// this run for its driver.
        /// </summary>
        public void SetFinishTime(int when) {
            mFinish = when;
            mEvent.UpdateRun(mDriver, this);
        }

        /// <summary>
        /// Returns the run to the no-finish marker without notifying the event.
        /// </summary>
        public void ResetFinish() {
            mFinish = -1;
        }

        /// <summary>
        /// A severe penalty counts as a gate and any other as a cone; each call adds exactly one
        /// and notifies the event.
        /// </summary>
        public void AddPenalty(bool severe) {
            if (severe)
                mGates++;
            else
                mCones++;
            mEvent.UpdateRun(mDriver, this);
        }

        /// <summary>
        /// Counts never drop below zero, and the event hears about it only when a count actually
        /// went down.
        /// </summary>
        public void RemovePenalty(bool severe) {
            if (severe) {
                if (0 < mGates) {
                    mGates--;
                    mEvent.UpdateRun(mDriver, this);
                }
            }
            else if (0 < mCones) {
                mCones--;
                mEvent.UpdateRun(mDriver, this);
            }
        }

        /// <summary>
        /// Returns whether the count changed; unlike AddPenalty it does not notify the event.
        /// </summary>
        public bool SetCones(int cones) {
            if (mCones != cones) {
                mCones = cones;
                return true;
            }
            return false;
        }

        public bool SetGates(int gates) {
            if (mGates != gates) {
                mGates = gates;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scored time in seconds. When useDNF is set and the run is a DNF, best-run-only scoring
        /// gives 0, which callers treat as no time. Otherwise a DNF is worth the class's worst run
        /// at the same run number plus 15, or 0 if there is no such run. A normal run adds the
        /// configured penalties: 45.679 s with 2 cones and 1 gate at the defaults 2 and 10 gives
        /// 45.679 + 4 + 10 = 59.679.
        /// </summary>
        public double GetTime(bool useDNF = true, bool indexed = false) {
            double time;
            if (useDNF && mDNF) {
                if (Options.kUseBestRunOnly == mEvent.mOptions.mUseRuns)
                    return 0;
                // The run's position in the driver's list selects which class run is used; a DNF
                // on a third run is measured against the class's worst third run.
                int runNum = mDriver.GetRunNumber(mCourseID, this);
                Run run = mDriver.GetClass().GetWorstRun(mCourseID, runNum);
                if (null != run)
                    time = run.GetRawTime() + 15;
                else
                    return 0;
            }
            else {
                time = GetRawTime() + (mEvent.mOptions.mConePenalty*mCones) + (mEvent.mOptions.mGatePenalty*mGates);
            }
            // Indexing multiplies by the driver's index and rounds to three decimals: 59.679 ×
            // 0.85 = 50.72715 becomes 50.727.
            if (indexed)
                time = Math.Round(time * mDriver.GetIndex(), 3);
            return time;
        }

        /// <summary>
        /// Finish in seconds without penalties, or 0 when no finish is recorded. With indexing, the
        /// millisecond count is multiplied and rounded to a whole millisecond before it is divided
        /// by 1000.
        /// </summary>
        public double GetRawTime(bool indexed = false) {
            if (0 < mFinish) {
                double time = mFinish;
                if (indexed)
                    time = Math.Round(time * mDriver.GetIndex()); 
                return time / 1000.0;
            }
            return 0;
        }

        public double GetSplit1() {
            if (0 < mSplit1) {
                return mSplit1 / 1000.0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Three-decimal text, or an empty string when no split is recorded.
        /// </summary>
        public string GetSplit1Str() {
            if (0 < mSplit1) {
                return (mSplit1 / 1000.0).ToString("F3");
            }
            else
                return "";
        }

        public double GetSplit2() {
            if (0 < mSplit2) {
                return mSplit2 / 1000.0;
            }
            else
                return 0;
        }

        public string GetSplit2Str() {
            if (0 < mSplit2) {
                return (mSplit2 / 1000.0).ToString("F3");
            }
            else
                return "";
        }

        public int GetCones() {
            return mCones;
        }

        public int GetGates() {
            return mGates;
        }

        public bool GetDNF() {
            return mDNF;
        }

        /// <summary>
        /// Returns whether the flag changed, without notifying the event.
        /// </summary>
        public bool SetDNF(bool dnf) {
            if (mDNF != dnf) {
                mDNF = dnf;
                return true;
            }
            return false;
        }

        public DateTime GetCreated() {
            return mWhen;
        }

        public void SetCreated(DateTime when) {
            mWhen = when;
        }

        /// <summary>
        /// A run with no finish shows status text instead of a time. On the driver's latest run for
        /// this course, that text reflects whether the driver is staged or on course; every other
        /// untimed run shows "no time". Timed runs show seconds to three decimals.
        /// </summary>
        public string GetRawTimeStr(bool indexed = false) {
            string str;
            if (0 >= GetRawTime()) {
                if (mDriver.GetLastRun(mCourseID) == this) {
                    if (mDriver.IsStaged())
                        str = "staged";
                    else if (mDriver.IsOnCourse())
                        str = "on course";
                    else
                        str = "no time"; // waiting on driver to start
                }
                else
                    str = "no time";
            }
            else {
                str = GetRawTime(indexed).ToString("F3");
            }
            return str;
        }

        /// <summary>
        /// Passes useDNF as false, so a DNF run that has a finish still shows its penalised time; a
        /// result of zero or less shows "no time".
        /// </summary>
        public string GetTimeStr(bool indexed = false) {
            string str;
            if (0 >= GetTime(false, false)) {
                str = "no time";
            }
            else {
                str = GetTime(false, indexed).ToString("F3");
            }
            return str;
        }

        /// <summary>
        /// DNF overrides everything. Otherwise cones come first with gates in brackets: 3 cones and
        /// 1 gate give "3 (1)", gates alone give "(1)", and no penalties give an empty string.
        /// </summary>
        public string GetPenalty() {
            string str;
            if (mDNF)
                str = "DNF";
            else if (0 < mCones) {
                str = mCones.ToString();
                if (0 < mGates) {
                    str += " (" + mGates.ToString() + ")";
                }
            }
            else if (0 < mGates) {
                str = "(" + mGates.ToString() + ")";
            }
            else
                str = "";
            return str;
        }

        /// <summary>
        /// Exchanges only the finish times of the two runs; cones, gates, splits and DNF stay where
        /// they are, and the event is not notified.
        /// </summary>
        public void Swap(Run run) {
            int finish = run.mFinish;
            run.mFinish = mFinish;
            mFinish = finish;
        }
    }
    #endregion

    #region RunGroup
    /// <summary>
    /// A named group of drivers. mDriversByNumber holds the current members, mAudit lists drivers
    /// in the order they first ran here, and GetRuns rebuilds mRuns from that audit list.
    /// </summary>
    public class RunGroup {
        protected int mID;
        protected int mPriority;
        protected string mName;
        /// <summary>
        /// Rebuilt by every GetRuns call; FindRun searches whatever the latest call left here.
        /// </summary>
        protected SortedSet<Run> mRuns = new SortedSet<Run>(new RunWhenComparator());
        protected SortedSet<Driver> mDriversByNumber = new SortedSet<Driver>(new NumberComparator());
        protected LinkedList<Driver> mAudit = new LinkedList<Driver>();
        /// <summary>
        /// Drivers who already had a run on the current course when they joined, ordered by run
        /// order.
        /// </summary>
        protected SortedSet<Driver> mLoad = new SortedSet<Driver>(new RunOrderComparator());
        protected bool mCurrent;
        protected EventBase mEvent;

        public RunGroup(EventBase ev, int id, int priority, string name) {
            mEvent = ev;
            mID = id;
            mPriority = priority;
            mName = name;
        }

        /// <summary>
        /// Starts with ID -1 and registers itself with the event. This constructor and the next
        /// differ in priority and in the flag passed to CreateRunGroup.
        /// </summary>
        public RunGroup(EventBase ev, string name) {
            mEvent = ev;
            mID = -1;
            mPriority = -1;
            mName = name;
            mEvent.CreateRunGroup(this, false);
        }

        public RunGroup(EventBase ev, string name, int priority) {
            mEvent = ev;
            mID = -1;
            mPriority = priority;
            mName = name;
            mEvent.CreateRunGroup(this, true);
        }

        public void SetID(int id) {
            mID = id;
        }

        public int GetPriority() {
            return mPriority;
        }

        public int GetID() {
            return mID;
        }

        /// <summary>
        /// Index into car-number order. The set is copied on each call, and an out-of-range index
        /// gives null.
        /// </summary>
        public Driver Get(int index) {
            Driver[] drivers = mDriversByNumber.ToArray();
            if (0 <= index && index < drivers.Count()) {
                return drivers[index];
            }
            return null;
        }

        public Driver[] GetDrivers() {
            return mDriversByNumber.ToArray();
        }

        public int Size() {
            return mDriversByNumber.Count();
        }

        public bool IsCurrent() {
            return mCurrent;
        }

        /// <summary>
        /// Renaming notifies the event.
        /// </summary>
        public void SetName(string name) {
            mName = name;
            mEvent.RunGroupChanged(this);
        }

        public string GetName() {
            return mName;
        }

        /// <summary>
        /// Adds the driver by number and points the driver back at this group. A driver who already
        /// has a run on the event's current course also enters mLoad, once.
        /// </summary>
        public void AddDriver(Driver driver) {
            mDriversByNumber.Add(driver);
            driver.SetRunGroup(this);

            int course = mEvent.GetCurrentCourse();
            if (null != driver.GetLastRun(course)) {
                if (!mLoad.Contains(driver))
                    mLoad.Add(driver);
            }
        }

        public void RemoveDriver(Driver driver) {
            mDriversByNumber.Remove(driver);
            // A driver who has runs stays in the audit, since runs keep the group they were made in.
            if (mAudit.Contains(driver) && !driver.MadeAnyRuns())
                mAudit.Remove(driver);
        }

        public bool HasDriver(Driver driver) {
            return mDriversByNumber.Contains(driver);
        }

        /// <summary>
        /// Clears only the membership set; mAudit and mLoad keep their drivers, and drivers keep
        /// their reference to this group.
        /// </summary>
        public void RemoveAllDrivers() {
            mDriversByNumber.Clear();
        }

        public override string ToString() {
            return mName;
        }

        /// <summary>
        /// Records a driver's first run in this group. The run order is the audit size before
        /// adding, so the first driver gets 0 and the second gets 1; repeat calls for the same
        /// driver do nothing.
        /// </summary>
        public void AddRun(Driver driver) {
            if ((null != driver)
                && (null != mAudit)
                && !mAudit.Contains(driver)) {
                driver.SetRunOrder(mAudit.Count());
                mAudit.AddLast(driver);
            }
        }

        public LinkedList<Driver> GetAudit() {
            return mAudit;
        }

        /// <summary>
        /// Collects runs on the event's current course from every audited driver, keeps those whose
        /// group ID matches this group, and orders them by creation time. A listed driver's runs
        /// from other groups are skipped.
        /// </summary>
        public SortedSet<Run> GetRuns() {
            mRuns.Clear();
            int course = mEvent.GetCurrentCourse();
            foreach (Driver driver in mAudit) {
                LinkedList<Run> runs = driver.GetRuns(course);
                foreach (Run run in runs) {
                    if (run.GetRunGroupID() == mID) {
                        mRuns.Add(run);
                    }
                }
            }
            return mRuns;
        }

        /// <summary>
        /// Gives null when no run, or more than one run, in the latest GetRuns result has this id.
        /// </summary>
        public Run FindRun(int id) {
            IEnumerable<Run> run = mRuns.Where(r => r.GetID() == id);
            if (1 == run.Count()) {
                return run.Single();
            }
            return null;
        }
    }
    #endregion

    #region DriverInfo
    /// <summary>
    /// Contact and car details of a driver; every string starts empty rather than null.
    /// </summary>
    public class DriverInfo {
        public string mCar = "";
        public string mFirstName = "";
        public string mLastName = "";
        public string mStreet = "";
        public string mStreet2 = "";
        public string mCity = "";
        public string mState = "";
        public string mZip = "";
        public string mPhone = "";
        public string mEMail = "";
        public string mMember = "";

        public int mGridNum = -1;
        public bool mNovice = false;

        public void Copy(DriverInfo src) {
            mCar = src.mCar;
            mFirstName = src.mFirstName;
            mLastName = src.mLastName;
            mStreet = src.mStreet;
            mStreet2 = src.mStreet2;
            mCity = src.mCity;
            mState = src.mState;
            mZip = src.mZip;
            mPhone = src.mPhone;
            mEMail = src.mEMail;
            mMember = src.mMember;
            mGridNum = src.mGridNum;
            mNovice = src.mNovice;
        }

        /// <summary>
        /// Puts a space between the names only when both are non-empty, and treats a null part as
        /// empty; a first name with a null last name gives just the first name.
        /// </summary>
        public string GetFullName() {
            string name = mFirstName;
            if (null == name)
                name = "";
            if (name.Length > 0 && null != mLastName && mLastName.Length > 0) {
                name += " ";
            }
            if (null != mLastName)
                name += mLastName;
            return name;
        }

        /// <summary>
        /// Compares every field except mGridNum, so records that differ only in grid number count
        /// as equal. This overloads object.Equals rather than overriding it.
        /// </summary>
        public bool Equals(DriverInfo src) {
            if (mCar != src.mCar)
                return false;
            if (mFirstName != src.mFirstName)
                return false;
            if (mLastName != src.mLastName)
                return false;
            if (mStreet != src.mStreet)
                return false;
            if (mStreet2 != src.mStreet2)
                return false;
            if (mCity != src.mCity)
                return false;
            if (mState != src.mState)
                return false;
            if (mZip != src.mZip)
                return false;
            if (mPhone != src.mPhone)
                return false;
            if (mEMail != src.mEMail)
                return false;
            if (mMember != src.mMember)
                return false;
            if (mNovice != src.mNovice)
                return false;
            return true;
        }
    }
    #endregion

    #region comparators
    /// <summary>
    /// Orders options by season event number, then creation time, then event ID.
    /// </summary>
    public class SeasonComparator : IComparer<Options>
    {
        public int Compare(Options o1, Options o2)
        {
            if (o1.mSeasonEvent > o2.mSeasonEvent)
                return 1;
            else if (o1.mSeasonEvent < o2.mSeasonEvent)
                return -1;
            else if (o1.mCreated > o2.mCreated)
                return 1;
            else if (o1.mCreated < o2.mCreated)
                return -1;
            return (o1.mEventID - o2.mEventID);
        }
    }

    public class Comparator
    {
        /// <summary>
        /// Null drivers sort first, and drivers in different classes go by class name. Within a
        /// class, car numbers compare as integers, and a missing or non-numeric number counts as
        /// 999; "7" therefore sorts before both "" and "12a". Equal numbers fall back to the
        /// display string.
        /// </summary>
        public static int Compare(Driver d1, Driver d2)
        {
            if (d1 == null) {
                if (d2 == null)
                    return 0;
                return -1;
            }
            if (d2 == null)
                return 1;

            int classNameCompare = d1.GetClass().GetName().CompareTo(d2.GetClass().GetName());
            if (classNameCompare == 0)
            {
                // driver might claim to have no car number
                // so push difference to bottom of list using +999
                string d1Num = d1.GetNumber();
                string d2Num = d2.GetNumber();
                int num1 = 999;
                int num2 = 999;

                if (d1Num.Length > 0) {
                    try {
                        num1 = Convert.ToInt32(d1Num);
                    }
                    catch {
                    }
                }

                if (d2Num.Length > 0) {
                    try {
                        num2 = Convert.ToInt32(d2Num);
                    }
                    catch {
                    }
                }

                // The difference gives the order directly: 7 - 999 = -992 puts the numbered driver
                // first.
                classNameCompare = num1-num2;
                if (0 == classNameCompare) {
                    classNameCompare = d1.GetStr(false, true).CompareTo(d2.GetStr(false, true));
                }
            }
            return classNameCompare;
        }
    }

    public class TimeComparatorStatic
    {
        /// <summary>
        /// Earlier creation time comes first, and null runs go last.
        /// </summary>
        public static int Compare(Run r1, Run r2) {
            //sort by run time last to break ties
            if (r1 == null) {
                if (r2 == null)
                    return 0;
                return 1;
            }
            if (r2 == null)
                return -1;
            TimeSpan diff = r1.GetCreated() - r2.GetCreated();
            if (diff.Ticks < 0)
                return -1;
            if (diff.Ticks > 0)
                return 1;
            return 0;
        }
    }

    /// <summary>
    /// Ranks drivers by their best run. Drivers whose best run is missing or scores 0 go below
    /// everyone with a time; among themselves they go by creation time, then Comparator. Timed
    /// drivers compare by indexed time, then by raw time within the same class, then by creation
    /// time, then Comparator.
    /// </summary>
    public class TimeComparator : IComparer<Driver>
    {
        public int Compare(Driver d1, Driver d2)
        {
            Run r1 = null;
            if (d1 != null)
                r1 = d1.GetBest();
            Run r2 = null;
            if (d2 != null)
                r2 = d2.GetBest();
            int timeDif=0;

            // push worse time to bottom
            if (r1 == null || 0.0 == r1.GetTime(true, false)) {
                if (r2 != null && 0.0 != r2.GetTime(true, false))
                    return 1;
                timeDif = TimeComparatorStatic.Compare(r1, r2);
                if (0 != timeDif)
                    return timeDif;
                return Comparator.Compare(d1, d2);
            }
            else {
                if (r2 == null || 0.0 == r2.GetTime(true, false))
                    return -1;
            }

            // sort by index time using index class first
            double timer1 = r1.GetTime(true, true);
            double timer2 = r2.GetTime(true, true);
            if (timer1 < timer2)
                return -1;
            if (timer1 > timer2)
                return 1;
            // sort by raw time if in same class
            if (d1.GetClass() == d2.GetClass()) {
                timer1 = r1.GetTime(true, false);
                timer2 = r2.GetTime(true, false);
                if (timer1 < timer2)
                    return -1;
                if (timer1 > timer2)
                    return 1;
            }

            timeDif = TimeComparatorStatic.Compare(r1, r2);
            if (0 != timeDif)
                return timeDif;

            return Comparator.Compare(d1, d2);
        }
    }

    /// <summary>
    /// Same scheme as TimeComparator but on unindexed time only, so class plays no part before the
    /// tie-breaks. Both drivers must be non-null, since GetBest is called on each.
    /// </summary>
    public class RawComparator : IComparer<Driver>
    {
        public int Compare(Driver d1, Driver d2) {
            Run r1 = d1.GetBest();
            Run r2 = d2.GetBest();
            int timeDif = 0;

            // push worse time to bottom
            if (r1 == null || 0.0 == r1.GetTime(true, false)) {
                if (r2 != null && 0.0 != r2.GetTime(true, false))
                    return 1;
                timeDif = TimeComparatorStatic.Compare(r1, r2);
                if (0 != timeDif)
                    return timeDif;
                return Comparator.Compare(d1, d2);
            }
            else {
                if (r2 == null || 0.0 == r2.GetTime(true, false))
                    return -1;
            }

            double time1 = r1.GetTime(true, false);
            double time2 = r2.GetTime(true, false);
            if (time1 < time2)
                return -1;
            if (time1 > time2)
                return 1;

            timeDif = TimeComparatorStatic.Compare(r1, r2);
            if (0 != timeDif)
                return timeDif;

            return Comparator.Compare(d1, d2);
        }
    }

    public class TotalBestTimeComparator : IComparer<Driver>
    {
        /// <summary>
        /// A best total of 0 counts as no total and sorts last; ties and double zeros fall back to
        /// Comparator.
        /// </summary>
        public int Compare(Driver d1, Driver d2) {
            double time1 = d1.GetBestTotal(true);
            double time2 = d2.GetBestTotal(true);
            if (0.0 == time1) {
                if (0.0 != time2)
                    return 1;
                return Comparator.Compare(d1, d2);
            }
            else {
                if (0.0 == time2)
                    return -1;
            }
            if (time1 < time2)
                return -1;
            if (time1 > time2)
                return 1;
            return Comparator.Compare(d1, d2);
        }
    }

    public class TotalRawTimeComparator : IComparer<Driver>
    {
        /// <summary>
        /// Same as TotalBestTimeComparator but passes false to GetBestTotal.
        /// </summary>
        public int Compare(Driver d1, Driver d2)
        {
            double time1 = d1.GetBestTotal(false);
            double time2 = d2.GetBestTotal(false);
            if (0.0 == time1) {
                if (0.0 != time2)
                    return 1;
                return Comparator.Compare(d1, d2);
            } else {
                if (0.0 == time2)
                    return -1;
            }
            if (time1 < time2)
                return -1;
            if (time1 > time2)
                return 1;
            return Comparator.Compare(d1, d2);
        }
    }

    public class AllTimeComparator : IComparer<Driver>
    {
        /// <summary>
        /// Smaller GetAll value first, with ties settled by Comparator.
        /// </summary>
        public int Compare(Driver d1, Driver d2) {
            // run time and no index
            double time1 = d1.GetAll(false);
            double time2 = d2.GetAll(false);
            if (time1 < time2)
                return -1;
            if (time1 > time2)
                return 1;
            return Comparator.Compare(d1, d2);
        }
    }

    public class AllTimeIndexedComparator : IComparer<Driver>
    {
        public int Compare(Driver d1, Driver d2) {
            // index time and apply index
            double time1 = d1.GetAll(true);
            double time2 = d2.GetAll(true);
            if (time1 < time2)
                return -1;
            if (time1 > time2)
                return 1;
            return Comparator.Compare(d1, d2);
        }
    }

    public class TotalAllTimeComparator : IComparer<Driver>
    {
        /// <summary>
        /// Smaller GetAllTotal value first, with ties settled by Comparator; the indexed variant
        /// below passes true instead.
        /// </summary>
        public int Compare(Driver d1, Driver d2) {
            double time1 = d1.GetAllTotal(false);
            double time2 = d2.GetAllTotal(false);
            if (time1 < time2)
                return -1;
            if (time1 > time2)
                return 1;
            return Comparator.Compare(d1, d2);
        }
    }

    public class TotalAllTimeIndexedComparator : IComparer<Driver>
    {
        public int Compare(Driver d1, Driver d2) {
            double time1 = d1.GetAllTotal(true);
            double time2 = d2.GetAllTotal(true);
            if (time1 < time2)
                return -1;
            if (time1 > time2)
                return 1;
            return Comparator.Compare(d1, d2);
        }
    }

    /// <summary>
    /// Orders drivers by total cones over all their runs on one course, most cones first. Totals of
    /// 5 and 2 give 2 - 5 = -3, so the driver with 5 comes first; equal totals fall back to
    /// Comparator.
    /// </summary>
    public class ConeComparator : IComparer<Driver>
    {
        int mCourse = -1;

        public ConeComparator(int course){
            mCourse = course;
        }

        public int Compare(Driver d1, Driver d2)
        {
            LinkedList<Run> runs = d1.GetRuns(mCourse);
            int runTotal1 = 0;
            foreach (Run r in runs){
                runTotal1 += r.GetCones();
            }
            runs = d2.GetRuns(mCourse);
            int runTotal2 = 0;
            foreach (Run r in runs){
                runTotal2 += r.GetCones();
            }
            if (runTotal1 == runTotal2)
                return Comparator.Compare(d1, d2);
            return runTotal2 - runTotal1;
        }
    }

    /// <summary>
    /// Works like ConeComparator, counting gates instead of cones.
    /// </summary>
    public class GateComparator : IComparer<Driver>
    {
        int mCourse = -1;

        public GateComparator(int course) {
            mCourse = course;
        }

        public int Compare(Driver d1, Driver d2)
        {
            LinkedList<Run> runs = d1.GetRuns(mCourse);
            int runTotal1 = 0;
            foreach (Run r in runs){
                runTotal1 += r.GetGates();
            }
            runs = d2.GetRuns(mCourse);
            int runTotal2 = 0;
            foreach (Run r in runs) {
                runTotal2 += r.GetGates();
            }
            if (runTotal1 == runTotal2)
                return Comparator.Compare(d1, d2);
            return runTotal2 - runTotal1;
        }
    }

    /// <summary>
    /// Wraps Comparator for SortedSet; a SortedSet keeps only one of any two drivers that compare
    /// equal.
    /// </summary>
    public class NumberComparator : IComparer<Driver>
    {
        public int Compare(Driver d1, Driver d2) {
            return Comparator.Compare(d1, d2);
        }
    }

    public class RunWhenComparator : IComparer<Run>
    {
        public int Compare(Run r1, Run r2) {
            return TimeComparatorStatic.Compare(r1, r2);
        }
    }

    /// <summary>
    /// Ascending run order, as assigned by RunGroup.AddRun.
    /// </summary>
    public class RunOrderComparator : IComparer<Driver>
    {
        public int Compare(Driver d1, Driver d2) {
            int order2 = d2.GetRunOrder();
            int order1 = d1.GetRunOrder();
            return order1 - order2;
        }
    }

    /// <summary>
    /// Orders by the driver's display string with both flags set.
    /// </summary>
    public class ClassComparator : IComparer<Driver>
    {
        public int Compare(Driver d1, Driver d2) {
            string name1 = d1.GetStr(true, true);
            string name2 = d2.GetStr(true, true);
            return name1.CompareTo(name2);
        }
    }

    public class CarClassComparator : IComparer<CarClass>
    {
        /// <summary>
        /// Null class names sort last; all others compare as strings.
        /// </summary>
        public int Compare(CarClass c1, CarClass c2) {
            string name1 = c1.GetName();
            string name2 = c2.GetName();
            if (null == name1) {
                if (null == name2)
                    return 0;
                return 1;
            }
            if (null == name2) {
                return -1;
            }
            return name1.CompareTo(name2);
        }
    }

    #endregion
}
