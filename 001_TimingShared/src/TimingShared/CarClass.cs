/*
 * Holds one competition class: its name, index multiplier, description, novice flag, run group and
 * an ordered set of its drivers. Setup goes through Init, which normalises the name, reads the
 * stored index and novice flag from the Windows registry and registers the class with its event;
 * several setters write changes back to the same registry key. Driver order is set by a comparator
 * chosen from the event's run-counting option, and the set is rebuilt by DoReorder whenever the
 * current course or totals change. GetPosition walks that order to report a driver's place and the
 * time gaps to the leader and to the car ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace TimingShared
{
    public class CarClass
    {

        // Instance variables.

        protected Int32 mID;
        protected string mName;
        protected bool mNovice;
        protected RunGroup mGroup;
        /// <summary>
        /// Kept in comparator order; the comparator is chosen in CreateDrivers and the set is
        /// replaced wholesale by DoReorder.
        /// </summary>
        protected SortedSet<Driver> mDrivers;
        protected EventBase mEvent;
        /// <summary>
        /// 0.0 marks an indexed class (see IsIndexed and SetIndex(bool, double)); otherwise it is
        /// the multiplier for this class.
        /// </summary>
        protected double mIndex = 1.0;
        protected string mDescription = "";
        protected bool mDynamic = true;
        /// <summary>
        /// Keyed by course ID; each array is indexed by run number and holds the slowest run any
        /// driver in the class set for that run, filled only in all-runs mode.
        /// </summary>
        protected Dictionary<Int32, Run[]> mWorst = new Dictionary<int, Run[]>();

        // Constructors

        public CarClass(EventBase ev, string name)
        {
            mEvent = ev;
            mName = name;
            // Unlike the other constructors, this one leaves the name as given and does not call
            // Init, so nothing is read from the registry and the class is not registered with the
            // event.
            mDrivers = CreateDrivers(false);
        }

        public CarClass(EventBase ev, string name, RunGroup group)
        {
            mGroup = group;
            // Passing true makes Init take the index and novice flag from the registry instead of
            // from arguments.
            Init(ev, name, true);
        }

        public CarClass(EventBase ev, string name, double index, string description, RunGroup group, bool novice)
        {
            mIndex = index;
            mDescription = description;
            mGroup = group;
            mNovice = novice;
            Init(ev, name, false);
        }

        public CarClass(EventBase ev, Int32 id, string name, double index, string description, Int32 rungroup, bool novice)
        {
            mID = id;
            mIndex = index;
            mDescription = description;
            // The run group arrives as an ID and is resolved through the event.
            mGroup = ev.FindRunGroup(rungroup);
            mNovice = novice;
            Init(ev, name, false);
        }

        // Instance methods.

        private SortedSet<Driver> CreateDrivers(bool useAll = false)
        {
            // The all-runs option sorts on total time, so AllTimeComparator is used; useAll forces
            // it even when the option is different, as SetupTotals does.
            if (useAll || mEvent.mOptions.mUseRuns == Options.kUseAllRuns)
            {
                return new SortedSet<Driver>(new AllTimeComparator());
            }
            return new SortedSet<Driver>(new TimeComparator());
        }

        void Init(EventBase ev, string name, bool load)
        {
            double originalIndex;
            mEvent = ev;
            // The name is trimmed and upper-cased before it is used in registry value names, so "
            // gs " and "GS" share the same stored entries.
            mName = name.Trim().ToUpper();
            mDrivers = CreateDrivers();

            try
            {
                // A missing value falls back to 1.0, and any conversion failure is caught below
                // and also gives 1.0.
                originalIndex = Convert.ToDouble(Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex\\Classes", "index" + mName, 1.0) ?? 1.0);
            }
            catch
            {
                originalIndex = 1.0;
            }
            if (load)
            {
                mIndex = originalIndex;
                int n = 0;
                try
                {
                    n = (Int32)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex\\Classes", "novice" + mName, 0);
                }
                catch
                {
                }
                // Any non-zero stored value counts as novice; a missing or unreadable value leaves
                // n at 0.
                mNovice = (n != 0);
            }
            else if (originalIndex != mIndex)
            {
                // When values come from the caller, the stored index is only compared, never
                // applied; a difference is logged and the passed index is kept.
                mEvent.WriteLog("Class " + name + " indexes don't match.");
            }

            // Registration happens last, after name, index and driver set are ready.
            mEvent.CreateClass(this);
        }

        public void Clear()
        {
            foreach (Driver driver in mDrivers)
            {
                driver.Clear();
            }
            mID = 0;
            mIndex = 1.0;
            mName = "";
            mDescription = "";
            mGroup = null;
            mDrivers.Clear();
            mDrivers = null;
            mEvent = null;
            mDynamic = true;
            mWorst.Clear();
            mWorst = null;
        }

        public void SetRunGroup(RunGroup group)
        {
            if (mGroup != group)
            {
                mGroup = group;
                // The event is told only when the group actually changes.
                mEvent.UpdateCarClass(this);
            }
        }

        public RunGroup GetRunGroup()
        {
            return mGroup;
        }

        public void SetID(Int32 id)
        {
            mID = id;
        }

        public Int32 GetID()
        {
            return mID;
        }

        public bool IsNovice()
        {
            return mNovice;
        }

        public void SetNovice(bool novice)
        {
            mNovice = novice;
            // Stored as 1 or 0, which Init reads back as non-zero or zero.
            Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex\\Classes", "novice" + mName, novice ? 1 : 0);
        }

        public void SetEvent(EventBase ev)
        {
            mEvent = ev;
        }

        public void Changed()
        {
        }

        public void RemoveDriver(Driver driver)
        {
            // SortedSet finds the entry through its comparator, so removal relies on the driver
            // still comparing as it did when it was added.
            mDrivers.Remove(driver);
        }

        public Driver FindDriverByID(Int32 id)
        {
            // IDs of zero or below return null without scanning.
            if (0 < id)
            {
                foreach (Driver driver in mDrivers)
                {
                    if (driver.GetID() == id)
                    {
                        return driver;
                    }
                }
            }
            return null;
        }

        public Driver FindDriver(Int32 number)
        {
            foreach (Driver driver in mDrivers)
            {
                // Drivers whose number is empty or not numeric are treated as 999, so a search for
                // 999 also matches them.
                Int32 x = 999;
                string s = driver.GetNumber();
                if (0 < s.Length)
                {
                    try
                    {
                        x = Convert.ToInt32(s);
                    }
                    catch
                    {
                    }
                }
                if (x == number)
                {
                    return driver;
                }
            }
            return null;
        }

        public Driver FindDriver(string number)
        {
            foreach (Driver driver in mDrivers)
            {
                if (driver.GetNumber() == number)
                {
                    return driver;
                }
            }
            return null;
        }

        public void AddDriver(Driver driver)
        {
            // Add returns false when the comparator finds an equal entry, so a driver that ties
            // with an existing one on the sort keys is rejected and logged.
            if (!mDrivers.Add(driver))
            {
                mEvent.WriteLog("Could not add driver " + driver.GetStr(false, true));
                return;
            }
            mEvent.WriteLog("Added driver " + driver.GetStr(false, true) + " to class " + GetName());
            Changed();
        }

        public void SetName(string name)
        {
            string n = name.Trim().ToUpper();
            if (mName != n)
            {
                Changed();
                mName = name.Trim().ToUpper();
                // The current index is written under the new name so that Init finds it when the
                // class is loaded under that name.
                Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex\\Classes", "index" + mName, mIndex);
            }
        }

        public string GetName()
        {
            return mName;
        }

        public void SetDescription(string desc)
        {
            if (mDescription != desc)
            {
                Changed();
                mDescription = desc;
            }
        }

        public string GetDescription()
        {
            Changed();
            return mDescription;
        }

        public void SetIndex(bool indexed, double index)
        {
            Changed();
            if (indexed)
            {
                // Indexed is stored as an index of 0.0, which IsIndexed tests for.
                mIndex = 0.0;
            }
            else
            {
                mIndex = index;
            }
            // This overload persists the value; SetIndex(double) below changes it only in memory.
            Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex\\Classes", "index" + mName, mIndex);
        }

        public void SetIndex(double index)
        {
            if (mIndex != index)
            {
                Changed();
                mIndex = index;
            }
        }

        public double GetIndex()
        {
            return mIndex;
        }

        public bool GetDynamic()
        {
            return mDynamic;
        }

        public void SetDynamic(bool dynamic)
        {
            mDynamic = dynamic;
        }

        public override string ToString()
        {
            return mName;
        }

        // Java compatibility functions.

        public SortedSet<Driver> GetDrivers()
        {
            return mDrivers;
        }

        public int Size()
        {
            return mDrivers.Count();
        }

        public Driver Get(Int32 index)
        {
            // The set is copied to an array on each call, so each lookup costs time proportional
            // to the class size; an out-of-range index gives null.
            Driver[] list = mDrivers.ToArray();
            if (0 <= index && index < list.Count())
            {
                return list[index];
            }
            return null;
        }

        public bool IsBlank()
        {
            if (mName != null && 0 < mName.Length)
            {
                return false;
            }
            if (mDescription != null && 0 < mDescription.Length)
            {
                return false;
            }
            // An index of 0.1 or below, including 0.0 for indexed classes, counts as blank when
            // name and description are empty too.
            if (0.1 < mIndex)
            {
                return false;
            }
            return true;
        }

        public bool IsIndexed()
        {
            return mIndex == 0.0;
        }

        private void DoReorder(Int32 course, bool useAll = false)
        {
            // A new set is built because SortedSet does not re-sort existing entries when their
            // times change.
            SortedSet<Driver> list = CreateDrivers(useAll);
            Run[] worst = null;
            if (mEvent.mOptions.mUseRuns == Options.kUseAllRuns)
            {
                // When we're summing up all the runs in a class, we also have to consider worst runs on a per-run
                // basis.  If someone in the class doesn't have a particular run (for whatever reason, most likely
                // being not in this class on an end-of-day run), then they are charged with the time of the slowest
                // person in the class for that particular run.  So we have to go through all the runs to figure out
                // the slowest time for each.  Worst runs are handled in the Driver class for other USERUNS options.
                Int32 runs = mEvent.mOptions.GetRuns(course);
                // Worked example: for run 0 with raw times 45.2 and 47.9, the run with 47.9 ends
                // up in worst[0], and drivers without that run are charged from it.
                worst = new Run[runs];
                foreach (Driver driver in mDrivers)
                {
                    for (Int32 run = 0; run < runs; run++)
                    {
                        Run r = driver.FindRun(course, run);
                        if (r != null)
                        {
                            if (worst[run] != null)
                            {
                                if (worst[run].GetRawTime(false) < r.GetRawTime(false))
                                {
                                    worst[run] = r;
                                }
                            }
                            else
                            {
                                worst[run] = r;
                            }
                        }
                    }
                }

                mWorst[course] = worst;
            }

            foreach (Driver driver in mDrivers)
            {
                // The course is set on every driver before any is added to the new set, so the
                // comparator sees the new course's times.
                driver.SetCurrentCourse(course);
                if (useAll || mEvent.mOptions.mUseRuns == Options.kUseAllRuns)
                {
                    // Totals are recomputed before sorting; worst is null unless the all-runs
                    // option is set, including when only useAll forced the total.
                    driver.GetTotalTime(worst);
                }
            }

            foreach (Driver driver in mDrivers)
            {
                list.Add(driver);
            }
            // Replacing the field publishes the new order in one step; readers see either the old
            // set or the complete new one.
            mDrivers = list;
        }

        public void Reorder(bool useAll = false)
        {
            Int32 course = mEvent.GetCurrentCourse();
            if (course < 0)
            {
                // A negative current course means none is selected, so the first course is used.
                course = mEvent.mOptions.mCourse1ID;
            }
            DoReorder(course, useAll);
        }

        public void SetupTotals()
        {
            if (0 < mEvent.mOptions.mCourse2ID)
            {
                // Course 2 goes first so that the final pass leaves every driver, and the set
                // order, on course 1.
                DoReorder(mEvent.mOptions.mCourse2ID, true);
            }
            DoReorder(mEvent.mOptions.mCourse1ID, true);
        }

        public Run GetWorstRun(Int32 course, Int32 run)
        {
            if (!mWorst.ContainsKey(course))
            {
                // Computed on first request for a course; the array is filled only in all-runs
                // mode.
                DoReorder(course, false);
            }
            return mWorst[course][run];
        }

        /// <summary>
        /// Walks drivers in class order; position counts those ahead of the target, firstbest is
        /// the leader's best, and lastbest is the best of the nearest driver ahead who has one.
        /// </summary>
        public DriverPosition GetPosition(Driver driver)
        {
            Driver first = null;
            Run lastbest = null, firstbest = null;

            DriverPosition pos = new DriverPosition(driver);
            Int32 course = mEvent.GetCurrentCourse();
            foreach (Driver d in mDrivers)
            {
                if (first == null)
                {
                    first = d;
                    // The leader is fixed from the first driver, even if that driver has no best
                    // run.
                    firstbest = first.GetBest(course);
                }
                if (driver.GetID() == d.GetID())
                {
                    // This is our man...
                    Run best = driver.GetBest(course);
                    // A driver may be scored with another class's index; otherwise the own class
                    // is used.
                    CarClass use = driver.GetIndexClass();
                    if (use == null)
                    {
                        use = driver.GetClass();
                    }
                    double index = use.GetIndex();

                    if (best != null)
                    {
                        pos.mBest = best.GetTime(true);
                        pos.mBestIndex = best.GetTime(true, true);
                        if (firstbest != null)
                        {
                            // The leader's indexed time is divided by this driver's index to put
                            // it on this driver's raw scale: leader 50.0 indexed, index 0.8 gives
                            // 62.5, so a raw best of 64.0 yields a move of 1.5.
                            pos.mMoveFirst = pos.mBest - firstbest.GetTime(true, true) / index;
                            pos.mMoveFirstIndex = pos.mBestIndex - firstbest.GetTime(true, true);
                            pos.mFirst = firstbest.GetTime(true, true) / index;
                            pos.mFirstIndex = firstbest.GetTime(true, true);
                        }
                        if (lastbest != null)
                        {
                            pos.mMoveUp = pos.mBest - lastbest.GetTime(true, true) / index;
                            pos.mMoveUpIndex = pos.mBestIndex - lastbest.GetTime(true, true);
                            pos.mUp = lastbest.GetTime(true, true) / index;
                            pos.mUpIndex = lastbest.GetTime(true, true);
                        }
                    }
                    else
                    {
                        // Without a best, only the targets are filled, and the raw targets here
                        // are the other drivers' raw times rather than index-converted ones.
                        if (firstbest != null)
                        {
                            pos.mFirst = firstbest.GetTime(true);
                            pos.mFirstIndex = firstbest.GetTime(true, true);
                        }
                        if (lastbest != null)
                        {
                            pos.mUp = lastbest.GetTime(true);
                            pos.mUpIndex = lastbest.GetTime(true, true);
                        }
                    }
                    return pos;
                }
                Run temp = d.GetBest(course);
                if (temp != null)
                {
                    lastbest = temp;
                }
                // Incremented once for each driver ahead of the target, from the value
                // DriverPosition starts with.
                pos.mPosition++;
            }
            // Null means the driver was not found in this class by ID.
            return null;
        }
    }
}
