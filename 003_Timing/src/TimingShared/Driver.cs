/*
 * Holds one competitor's entry in a timing event: number, class, optional index class, run group,
 * personal details, a staged, on course and finished state, and per-course runs. Each course key
 * maps to a run list in mCourses and a DriverTotals entry in mTotals. That entry holds the last
 * run and the best run, plus a summed total and a DNF flag that only GetTotalTime fills. Most
 * timing edits follow one order: the driver leaves its class, the run changes, GetTotals picks the
 * best run again, and the driver rejoins the class so it can be placed by the new result. Runs
 * with a zero raw time are kept as untimed placeholders, which the best and total calculations
 * skip. When an event is given, constructors register the driver with the event and the class,
 * then pair it with a codriver by number offset; state changes and run edits are reported back to
 * the event.
 */
using System;
using System.Collections.Generic;
using TimingShared;

namespace TimingShared
{
    public class Driver
    {
        /// <summary>
        /// Values of mState. SetState accepts only these four and returns false for any other
        /// value.
        /// </summary>
        public const int STATE_NONE = 0;
        public const int STATE_STAGED = 1;
        public const int STATE_ONCOURSE = 2;
        public const int STATE_FINISHED = 3;

        /// <summary>
        /// When mIndexClass is set, it supplies the multiplier in GetAll and GetAllTotal. GetIndex
        /// uses it only when mClass reports itself indexed.
        /// </summary>
        protected CarClass mClass;
        protected CarClass mIndexClass;
        protected int mID;
        protected string mNumber = "";
        protected RunGroup mRunGroup;
        protected EventBase mEvent;

        protected DriverInfo mInfo = new DriverInfo();
        protected int mRunCount;
        protected int mState;
        /// <summary>
        /// The state before the latest DoStateChange, read by WasStaged and WasOnCourse.
        /// </summary>
        protected int mOldState;
        /// <summary>
        /// mCommand and mCommandIndex hold the last pair accepted by IsNewCommand.
        /// </summary>
        protected int mCommand;
        protected int mCommandIndex;
        /// <summary>
        /// The course used by the parameterless GetBest, GetAll and AddRun, and by GetTotalTime and
        /// GetStateDescription. Clear sets it to -1.
        /// </summary>
        protected int mCurrentCourse;
        protected int mRunOrder = -1;

        protected bool mAutoCreated;

        protected Driver mCodriver;
        /// <summary>
        /// When nonzero, FindCodriver looks the partner up by this ID instead of by
        /// mCodriverNumber.
        /// </summary>
        protected int mCodriverID;
        protected string mCodriverNumber = "";

        /// <summary>
        /// Per course, the runs in the order they were added, including zero-time placeholders.
        /// Positions in these lists give run numbers and the limits for splits and totals.
        /// </summary>
        private Dictionary<int, LinkedList<Run>> mCourses = new Dictionary<int, LinkedList<Run>>();
        /// <summary>
        /// Per-course cache of last run, best run, total and DNF flag. AddRun, GetTotals and
        /// GetTotalTime create entries on demand, but many methods index it directly and need the
        /// entry to exist.
        /// </summary>
        private Dictionary<int, DriverTotals> mTotals = new Dictionary<int, DriverTotals>();


        /// <summary>
        /// Accepts a null event. In that case the driver only joins carClass (if given), gets no
        /// run group and no codriver search, and mCurrentCourse stays 0. With an event, carClass
        /// must be non-null because its run group is read first.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, string number)
        {
            mEvent = ev;
            mClass = carClass;
            mNumber = number;
            ValidateNumber();
            if (mEvent != null)
            {
                SetRunGroup(carClass.GetRunGroup());
                mEvent.CreateDriver(this);
            }
            mClass?.AddDriver(this);
            if (mEvent != null)
            {
                mEvent.AddDriver(this);
                // FindCoDriver reads the event's double-driver offset, so it only runs when an
                // event exists.
                FindCoDriver();
            }
            if (ev != null)
            {
                mCurrentCourse = ev.GetCurrentCourse();
            }
        }

        /// <summary>
        /// Same registration as the first constructor, but with an explicit run group instead of
        /// the class's group. ev and carClass must both be non-null.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, string number, RunGroup group)
        {
            mEvent = ev;
            mClass = carClass;
            mNumber = number;
            ValidateNumber();
            SetRunGroup(group);
            mEvent.CreateDriver(this);
            mClass.AddDriver(this);
            mEvent.AddDriver(this);
            FindCoDriver();
            mCurrentCourse = ev.GetCurrentCourse();
        }

        /// <summary>
        /// Adds an index class. The run group comes from carClass.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, CarClass indexClass, string number)
        {
            mEvent = ev;
            mClass = carClass;
            mIndexClass = indexClass;
            mNumber = number;
            ValidateNumber();
            SetRunGroup(carClass.GetRunGroup());
            mEvent.CreateDriver(this);
            mClass.AddDriver(this);
            mEvent.AddDriver(this);
            FindCoDriver();
            mCurrentCourse = ev.GetCurrentCourse();
        }

        public Driver(EventBase ev, CarClass carClass, CarClass indexClass, string number, RunGroup group)
        {
            mEvent = ev;
            mClass = carClass;
            mIndexClass = indexClass;
            mNumber = number;
            ValidateNumber();
            SetRunGroup(group);
            mEvent.CreateDriver(this);
            mClass.AddDriver(this);
            mEvent.AddDriver(this);
            FindCoDriver();
            mCurrentCourse = ev.GetCurrentCourse();
        }

        /// <summary>
        /// Restores a stored driver. ID, state, command pair and codriver ID are assigned before
        /// registration, so CreateDriver and AddDriver see a driver that already carries them.
        /// Pairing still goes through the number offset in FindCoDriver; mCodriverID stays stored
        /// for a later FindCodriver call.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, CarClass indexClass, int id, string number, RunGroup group,
                      int state, int command, int commandIndex, int codriver)
        {
            mEvent = ev;
            mID = id;
            mClass = carClass;
            mIndexClass = indexClass;
            mNumber = number;
            mState = state; // Override creation state
            mCommand = command;
            mCommandIndex = commandIndex;
            mCodriverID = codriver;
            ValidateNumber();           
            SetRunGroup(group);                       
            mEvent.CreateDriver(this);
            mClass.AddDriver(this);
            mEvent.AddDriver(this);
            FindCoDriver();
            mCurrentCourse = ev.GetCurrentCourse();
            // The message appears only when the class is indexed, no index class was given and the
            // event's ShowIndexErrors returns true. The driver is created either way.
            if (mClass.IsIndexed() && mIndexClass == null && mEvent.ShowIndexErrors())
            {
                System.Windows.Forms.MessageBox.Show("Car " + GetStr() + " is in an indexed class without an index.", "Error");
            }
        }

        private void ValidateNumber() { }

        /// <summary>
        /// After Clear the collections are null, so methods that enumerate or index mCourses or
        /// mTotals throw. GetBest returns null and GetBestSplit1/2 return -1 because they check for
        /// null.
        /// </summary>
        public void Clear()
        {
            // clear all runs so that no references remain
            if (mCourses != null)
            {
                // Each run list is emptied before the dictionary is dropped. A caller still
                // holding a list from GetRuns(course) therefore sees it empty.
                foreach (KeyValuePair<int, LinkedList<Run>> pair in mCourses)
                {
                    pair.Value.Clear();
                }
            }
            mTotals?.Clear();
            mClass = null;
            mIndexClass = null;
            mID = -1;
            mNumber = "";
            mInfo = null;
            mCourses = null;
            mTotals = null;
            mRunGroup = null;
            mRunOrder = -1;
            mEvent = null;
            mRunCount = 0;
            mState = STATE_NONE;
            mOldState = STATE_NONE;
            mCommand = 0;
            mCommandIndex = 0;
            mCurrentCourse = -1;
            mAutoCreated = false;
            mCodriver = null;
            mCodriverID = 0;
            mCodriverNumber = "";
        }

        public void SetCoDriverNumber(string number)
        {
            // Only stores the number; it is used when FindCodriver runs without a codriver ID.
            mCodriverNumber = number;
        }

        /// <summary>
        /// A known codriver ID takes precedence over the stored codriver number. With neither, the
        /// codriver found by the number offset stays.
        /// </summary>
        public void FindCodriver()
        {
            // Unlike FindCoDriver, this sets only this side of the pair. It neither calls
            // SetCoDriver on the partner nor notifies the event, and both lookups go through
            // mClass.
            if(mCodriverID != 0)
            {
                mCodriver = mClass.FindDriverByID(mCodriverID);
            }
            else if (!string.IsNullOrEmpty(mCodriverNumber))
            {
                mCodriver = mClass.FindDriver(mCodriverNumber);
                
            }
        }

        public Driver GetCodriver()
        {
            return mCodriver;
        }

        /// <summary>
        /// Links this driver to codriver and reports that to the event. It does not set the link on
        /// codriver; FindCoDriver gets the reverse link by calling SetCoDriver on the partner.
        /// </summary>
        public void SetCoDriver(Driver codriver)
        {
            if (mCodriver != null && mCodriver != codriver)
            {
                // mCodriver is cleared before the call so the recursion stops.
                // oldCo.SetCoDriver(null) sees this driver as its partner and calls
                // this.SetCoDriver(null), which now finds mCodriver null, skips this block and
                // only reports (this, null). oldCo then reports (oldCo, null), and this driver
                // finally takes the new codriver.
                Driver oldCo = mCodriver; // Break the other link
                mCodriver = null;
                oldCo.SetCoDriver(null);
            }
            mCodriver = codriver;
            mEvent.SetCodriver(this, codriver);
        }

        // null is legal if no codriver
        private void FindCoDriver()
        {

            if (mEvent != null)
            {
                // An empty number falls back to 999 and is paired as if it were that number; a
                // number that is not numeric is not paired.
                int number = 999;
                if (mNumber.Length > 0)
                {
                    // Convert.ToInt32 throws on text that is not numeric or is out of range. The
                    // catch then returns and leaves mCodriver as it was.
                    try
                    {
                        number = Convert.ToInt32(mNumber);
                    }
                    catch { return; }
                }
                // Example with offset 100: car 5 looks for 105. Car 105 looks for 5 first and then
                // 205. Car 100 looks for 0, then 200.
                if (number < mEvent.mOptions.mDoubleDriverOffset)
                {
                    mCodriver = mClass.FindDriver(number + mEvent.mOptions.mDoubleDriverOffset);
                }
                else
                {
                    mCodriver = mClass.FindDriver(number - mEvent.mOptions.mDoubleDriverOffset);
                    if (mCodriver == null)
                    {
                        mCodriver = mClass.FindDriver(number + mEvent.mOptions.mDoubleDriverOffset);
                    }
                }
                // The partner takes this driver through SetCoDriver, which breaks any link the
                // partner had to another driver and notifies the event. This side was assigned
                // directly above, without an event call.
                mCodriver?.SetCoDriver(this);
            }
        }

        public void SetAutoCreated(bool autoCreated)
        {
            mAutoCreated = autoCreated;
        }

        public bool GetAutoCreated()
        {
            return mAutoCreated;
        }

        public void SetID(int id)
        {
            mID = id;
        }

        public int GetID()
        {
            return mID;
        }

        public void SetEvent(EventBase ev)
        {
            mEvent = ev;
        }

        public int GetRunGroupID()
        {
            return mRunGroup.GetID();
        }

        public int GetRunOrder()
        {
            return mRunOrder;
        }

        public void SetRunOrder(int order)
        {
            mRunOrder = order;
        }

        public bool IsStaged()
        {
            return mState == STATE_STAGED;
        }

        public bool WasStaged()
        {
            return mOldState == STATE_STAGED;
        }

        public bool IsOnCourse()
        {
            return mState == STATE_ONCOURSE;
        }

        public bool WasOnCourse()
        {
            return mOldState == STATE_ONCOURSE;
        }

        public bool IsInState(int state)
        {
            return state == mState;
        }

        /// <summary>
        /// Returns true and stores the pair when either part differs from the stored one. Example:
        /// with (3, 7) stored, a call with (3, 8) returns true and stores (3, 8); a second (3, 8)
        /// returns false.
        /// </summary>
        public bool IsNewCommand(int command, int commandIndex)
        {
            if (command != mCommand || commandIndex != mCommandIndex)
            {
                mCommand = command;
                mCommandIndex = commandIndex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The index class's value is used only when the class is indexed. GetAll and GetAllTotal
        /// instead use mIndexClass whenever it is set.
        /// </summary>
        public double GetIndex()
        {
            if (mClass.IsIndexed() && mIndexClass != null)
            {
                return mIndexClass.GetIndex();
            }
            return mClass.GetIndex();
        }


        public int GetCommand()
        {
            return mCommand;
        }

        /// <summary>
        /// For any state other than staged or on course, the text is the raw time of the current
        /// course's last run, which must exist.
        /// </summary>
        public string GetStateDescription()
        {
            switch (mState)
            {
                case STATE_STAGED:
                    return "staged";
                case STATE_ONCOURSE:
                    return "on course";
                default:
                    return GetLastRun(mCurrentCourse).GetRawTimeStr(false);
            }
        }

        public int GetState()
        {
            return mState;
        }

        /// <summary>
        /// mOldState is taken before the event is told, so WasStaged and WasOnCourse describe the
        /// state just left.
        /// </summary>
        private void DoStateChange(int state)
        {
            mOldState = mState;
            mState = state;
            mEvent.SetDriverState(this, state);
        }

        /// <summary>
        /// Returns true both when the state changed and when it already equaled state. Only a value
        /// outside the four constants returns false, and it changes nothing.
        /// </summary>
        public bool SetState(int state, bool update)
        {
            bool ret = true;
            if (mState != state)
            {
                switch (state)
                {
                    case STATE_STAGED:
                        DoStateChange(state); //At this point in time we are in the state we are going into, not the state we were in
                        // With update, staging appends a new run on the current course through
                        // AddRun(), and that run becomes the course's last run.
                        if (update)
                        {
                            AddRun();
                        }
                        mEvent.WriteLog("state STAGED " + GetStr());
                        break;
                    case STATE_ONCOURSE:
                        DoStateChange(state);
                        mEvent.WriteLog("state ONCOURSE " + GetStr());
                        // Calls ResetFinish on the most recent run across all courses. Without
                        // update it only recomputes that course's best and reorders the class.
                        ResetFinish(update);
                        break;
                    case STATE_FINISHED:
                        DoStateChange(state);
                        mEvent.WriteLog("state FINISHED " + GetStr());
                        if (update)
                        {
                            // The driver is added to the run group of its most recent run, which
                            // can differ from mRunGroup. mRunGroup only has to be non-null.
                            if (mRunGroup != null)
                            {
                                GetLastRun().GetRunGroup().AddRun(this);
                            }
                        }
                        break;
                    case STATE_NONE:
                        DoStateChange(state);
                        mEvent.WriteLog("state NONE " + GetStr());
                        break;
                    default:
                        ret = false;
                        break;
                }
            }

            return ret;
        }

        public void SetDriverInfo(DriverInfo info)
        {
            // mInfo stays the same object, which Copy fills from info, so a reference from
            // GetDriverInfo sees what Copy writes. The event is told only when Equals reports a
            // difference.
            if (!mInfo.Equals(info))
            {
                mInfo.Copy(info);
                mEvent?.ChangeInfo(this, mInfo);                
            }
        }

        public DriverInfo GetDriverInfo()
        {
            return mInfo;
        }

        // Returns true if this causes a change of the driver's best run
        public bool AddRun(Run run, bool reorder = true, bool always = false)
        {
            // A run changes mRunCount and can become best only when reorder is true and the run
            // has a nonzero raw time or always is set. Every run, counted or not, becomes the
            // course's last run and is appended to its list.
            run.SetDriver(this);
            bool bestChanged = false;
            DriverTotals driverTotals;
            int course = run.GetCourse();
            if (mTotals.ContainsKey(course))
            {
                driverTotals = mTotals[course];
            }
            else
            {
                driverTotals = new DriverTotals();
                mTotals[course] = driverTotals;
            }
            if (reorder && ((0.0 != run.GetRawTime(false)) || always)) // Zero is a placeholder, a new run to staged/on couse
            {
                // Counts only runs that pass the check above. RemoveRun does not lower it.
                mRunCount++;
                if (!run.GetDNF())
                {
                    // Runs beyond the event's run count for this course are stored but never
                    // become best, counting the timed runs already on this course; with no event
                    // every run may become best.
                    if (mEvent == null || FindRun(course, mEvent.GetRunCount(course) - 1) == null)
                    {
                        // Reached only while fewer timed runs than the event's run count are
                        // stored. Example: with a count of 3 and two timed runs, FindRun(course,
                        // 2) is null and the new run is compared; with three, this block is
                        // skipped. A new best must be strictly smaller, so a tie keeps the earlier
                        // run.
                        if (driverTotals.mBest == null || run.GetTime(true, false).CompareTo(driverTotals.mBest.GetTime(true, false)) < 0)
                        {
                            driverTotals.mBest = run;
                            bestChanged = true;
                        }
                        // The unbraced if makes the class block depend on this condition. With a
                        // new best, no event or the all-runs option, a driver with a class is
                        // removed and re-added and bestChanged becomes true, so under all-runs it
                        // is true even when the best stayed the same.
                        if(bestChanged || mEvent == null || mEvent.mOptions.mUseRuns == Options.kUseAllRuns)
                        if (mClass != null)
                        {
                            bestChanged = true;
                            mClass.RemoveDriver(this);
                            mClass.AddDriver(this);
                        }                        
                    }
                }
            }
            // Set for every run, placeholders included. This is how IsRunStaged, IsRunOnCourse and
            // GetRawTimeStr recognise the run in progress.
            driverTotals.mLast = run;
            LinkedList<Run> runArray;

            if (mCourses.ContainsKey(course))
            {
                runArray = mCourses[course];
            }
            else
            {
                runArray = new LinkedList<Run>();
                mCourses[course] = runArray;
            }

            runArray.AddLast(run);

            mEvent?.UpdateRun(this, run);
            return bestChanged;
        }

        public Run AddRun()
        {
            // Creates the run in the event's current run group and on this driver's current
            // course, then adds it with the default flags. mEvent must be set.
            Run ret = new Run(mEvent, this, mEvent.GetRunGroup(), mCurrentCourse);            
            AddRun(ret);
            
            return ret;
        }

        public bool RemoveRun(Run run, bool force = false, bool dontRemove = false)
        {
            // Without force, only runs with a raw time of zero or below are removed; a timed run
            // stays and false is returned. The course must already have a run list and totals,
            // since the dictionary indexers throw on a missing key.
            bool bestChanged = false;
            LinkedList<Run> runArray = mCourses[run.GetCourse()];
            DriverTotals driverTotals = mTotals[run.GetCourse()];
            if (runArray != null)
            {
                if (force || run.GetRawTime(false) <= 0.0) // Don't remove timed and staged
                {
                    if (runArray.Remove(run))
                    {
                        // dontRemove suppresses both the event notification and the possible
                        // deletion of the driver. The list and the last run are updated either
                        // way.
                        if (!dontRemove)
                        {
                            mEvent.RemoveRun(this, run);
                        }
                        if (runArray.Count > 0) // Do this either way
                        {
                            driverTotals.mLast = runArray.Last.Value;
                        }
                        else
                        {
                            driverTotals.mLast = null;
                        }
                        if (!dontRemove)
                        {
                            Driver d = run.GetDriver();
                            // A driver left with no counted runs and no first name, last name or
                            // car is deleted from the event.
                            if (!d.MadeAnyRuns() && !d.HasInfo())
                            {
                                mEvent.DeleteDriver(d);
                            }
                        }
                        // Removing the best run makes GetTotals pick a new best from the remaining
                        // runs. This is the only case that returns true.
                        if (driverTotals.mBest == run)
                        {
                            GetTotals(run.GetCourse());
                            bestChanged = true;
                        }
                    }
                }
            }
            return bestChanged;
        }

        public void SetTime(double when, int course)
        {         
            // Sets the time on the course's last run, and nothing happens when there is none. The
            // class is left before the change and rejoined after GetTotals, so the driver is
            // placed by the new best.
            DriverTotals driverTotals = mTotals[course];
            if (driverTotals.mLast != null)
            {
                mEvent.WriteLog("TIME FULL RUN " + GetStr() + " " + when.ToString());
                mClass.RemoveDriver(this);
                driverTotals.mLast.SetTime(when);
                GetTotals(course);
                mClass.AddDriver(this);
            }
        }

        public void SetFinishTime(int when, int course)
        {
            // Totals are looked up by mCurrentCourse, and an empty entry is created if none
            // exists; its null last run then ends the call. GetTotals recomputes the course passed
            // in.
            if (!mTotals.ContainsKey(mCurrentCourse))
            {
                mTotals[mCurrentCourse] = new DriverTotals();
            }
            DriverTotals driverTotals = mTotals[mCurrentCourse];
            if (driverTotals.mLast != null)
            {
                mEvent.WriteLog("TIME FINISH " + GetStr() + " " + when.ToString());
                mClass.RemoveDriver(this);
                driverTotals.mLast.SetFinishTime(when);
                GetTotals(course);
                mClass.AddDriver(this);
            }
        }

        public Run GetLastRun()
        {
            // Picks, across all courses, the last run with the largest GetCreated value. Courses
            // whose last run is null are skipped, and ties keep the course enumerated first.
            // Example: course 0 created at 10 and course 1 at 12 gives course 1's run. Returns
            // null with no runs.
            Run ret = null;
            foreach (KeyValuePair<int, DriverTotals> pair in mTotals)
            {
                if (ret == null)
                {
                    ret = pair.Value.mLast;
                }
                else if (pair.Value.mLast != null &&
                    pair.Value.mLast.GetCreated() > ret.GetCreated())
                {
                    ret = pair.Value.mLast;
                }
            }
            return ret;
        }

        public void ResetFinish(bool update)
        {
            // Works on the most recent run across all courses, not only the current one. With
            // update false the run is left as is, but that course's best is still recomputed and
            // the class reordered.
            Run run = GetLastRun();
            if (run != null)
            {
                mEvent.WriteLog("RESET FINISH " + GetStr());
                mClass.RemoveDriver(this);
                if (update)
                {
                    run.ResetFinish();
                }
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
            }
        }

        public void SetTime(Run run, double time, int course)
        {
            // The course's last run must exist for anything to happen. The time goes to the run
            // passed in, and totals are recomputed for that run's course.
            DriverTotals driverTotals = mTotals[course];
            if (driverTotals.mLast != null)
            {
                mEvent.WriteLog("SET TIME " + GetStr() + " " + time.ToString("F3"));
                mClass.RemoveDriver(this);
                run.SetTime(time);
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
            }
        }

        public Run GetLastRun(int course)
        {
            // Null when the course has no totals entry yet.
            if (mTotals.ContainsKey(course))
            {
                return mTotals[course].mLast;
            }
            return null;
        }

        public void AddPenalty(Run run, bool severe)
        {
            // The log line is written even when run is null.
            if (severe)
            {
                mEvent.WriteLog("AddGate " + GetStr());
            }
            else
            {
                mEvent.WriteLog("AddCone " + GetStr());
            }

            if (run != null)
            {
                DriverTotals driverTotals = mTotals[run.GetCourse()];
                run.AddPenalty(severe);
                // For the current best, totals are recomputed so another run can take over, then
                // the class reorders. For any other run the best is not recomputed, and the class
                // reorders only under the all-runs option.
                if (driverTotals.mBest == run) // Is the driver's best run
                {
                    GetTotals(run.GetCourse());
                    mClass.RemoveDriver(this);
                    mClass.AddDriver(this);
                }
                else
                {
                    if(mEvent.mOptions.mUseRuns == Options.kUseAllRuns)
                    {
                        mClass.RemoveDriver(this);
                        mClass.AddDriver(this);
                    }
                }
            }
        }

        public Run FindRunByID(int id)
        {
            // The break leaves only the inner loop, so later courses are still searched. If an ID
            // occurs on more than one course, the match from the course enumerated last is
            // returned. Null when no run has the ID.
            Run ret = null;
            foreach (KeyValuePair<int, LinkedList<Run>> pair in mCourses)
            {
                foreach (Run run in pair.Value)
                {
                    if (id == run.GetID())
                    {
                        ret = run;
                        break;
                    }
                }
            }
            return ret;
        }
        // Finds the nth timed run on that course, staged runs are skipped
        public Run FindRun(int course, int number)
        {
            // number is zero-based over runs with a raw time above zero. Example: raw times 0,
            // 45.2, 0 and 44.8 give the 45.2 run for 0, the 44.8 run for 1 and null for 2.
            int i = 0;
            Run ret = null;
            if (mCourses.ContainsKey(course))
            {
                LinkedList<Run> runArray = mCourses[course];
                if (runArray != null)
                {
                    foreach (Run run in runArray)
                    {
                        if (run.GetRawTime(false) > 0) // Skip staged
                        {
                            if (i == number)
                            {
                                ret = run;
                                break;
                            }
                            i++;
                        }
                    }
                }
            }
            return ret;
        }

        public void RemovePenalty(Run run, bool severe)
        {
            if (severe)
            {
                mEvent.WriteLog("RemoveGate " + GetStr());
            }
            else
            {
                mEvent.WriteLog("RemoveCone " + GetStr());
            }

            if (run != null)
            {
                // Unlike AddPenalty, this always recomputes and reorders, whether or not the run
                // is the best.
                mClass.RemoveDriver(this);
                run.RemovePenalty(severe);
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
            }
        }

        // Only changes if it's different
        public void SetDNF(Run run, bool dnf)
        {
            if (run.GetDNF() != dnf)
            {
                ToggleDNF(run);
            }
        }

        public void ToggleDNF(Run run)
        {
            // Flips the flag, recomputes the course's best while the driver is out of the class,
            // then reports the run to the event. SetDNF calls it only when the flag actually
            // changes.
            mEvent.WriteLog("ToggleDNF " + GetStr());
            mClass.RemoveDriver(this);
            run.SetDNF(!run.GetDNF());
            GetTotals(run.GetCourse());
            mClass.AddDriver(this);

            mEvent.UpdateRun(this, run);
        }

        public void SetCurrentCourse(int course)
        {
            mCurrentCourse = course;
        }

        public Run GetBest()
        {
            return GetBest(mCurrentCourse);
        }

        public Run GetBest(int course)
        {
            if (mTotals != null && mTotals.ContainsKey(course))
            {
                return mTotals[course].mBest;
            }
            return null;
        }

        public double GetBestSplit1(int course)
        {
            // Returns the smallest first split among the first N entries of the course list, where
            // N is the event's run count (no limit without an event). Untimed entries count toward
            // N. Example: with a count of 3 and the list r1, placeholder, r2, r3, only r1, the
            // placeholder and r2 are looked at. Returns -1 when the course has no runs.
            double best = -1;
            if (mCourses != null && mCourses.ContainsKey(course))
            {
                LinkedList<Run> runs = mCourses[course];
                int i = 0;
                int maxRuns = 0;
                if (mEvent != null)
                {
                    maxRuns = mEvent.GetRunCount(course);
                }
                else
                {
                    maxRuns = Int32.MaxValue;
                }
                foreach (Run run in runs)
                {
                    i++;
                    if (i > maxRuns)
                    {
                        break;
                    }
                    if (best < 0 || run.GetSplit1() < best)
                    {
                        best = run.GetSplit1();
                    }
                }
            }
            return best;
        }

        public double GetBestSplit2(int course)
        {
            // Same rules as GetBestSplit1, applied to the second split.
            double best = -1;
            if (mCourses != null && mCourses.ContainsKey(course))
            {
                LinkedList<Run> runs = mCourses[course];
                int i = 0;
                int maxRuns = 0;
                if (mEvent != null)
                {
                    maxRuns = mEvent.GetRunCount(course);
                }
                else
                {
                    maxRuns = Int32.MaxValue;
                }
                foreach (Run run in runs)
                {
                    i++;
                    if (i > maxRuns)
                    {
                        break;
                    }
                    if (best < 0 || run.GetSplit2() < best)
                    {
                        best = run.GetSplit2();
                    }
                }
            }
            return best;
        }
        public double GetBestTotal(bool indexed)
        {
            // Sums each scoring course's best time and adds 10000 for each course counted as
            // missing. The expected count is mCourseCount, less one for each practice option that
            // is set.
            double sum = 0;
            int courses = mEvent.mOptions.mCourseCount;

            if (mEvent.mOptions.mPractice1)
            {
                courses--;
            }
            if (mEvent.mOptions.mPractice2)
            {
                courses--;
            }

            // sumcnt starts at the number of totals entries and drops for an entry without a best
            // or with a zero best time. A practice course whose best is set is neither summed nor
            // subtracted.
            int sumcnt = mTotals.Count;

            foreach (KeyValuePair<int, DriverTotals> pair in mTotals)
            {
                if (pair.Value.mBest != null)
                {
                    if (!mEvent.IsPractice(pair.Key))
                    {
                        double r = pair.Value.mBest.GetTime(true, indexed);
                        if (0.0 != r)
                        {
                            sum += r;
                        }
                        else
                        {
                            sumcnt--;
                        }
                    }
                }
                else
                {
                    sumcnt--;
                }
            }
            // Example: two scoring courses with bests 50.1 and 0. sumcnt falls to 1, and the
            // result is 50.1 + 10000 = 10050.1.
            if (sumcnt < courses)
            {
                sum += 10000 * (courses - sumcnt);
            }
            return sum;

        }

        public string GetNumber()
        {
            return mNumber;
        }

        public CarClass GetClass()
        {
            return mClass;
        }

        public CarClass GetIndexClass()
        {
            return mIndexClass;
        }

        public override string ToString()
        {
            return GetStr();
        }

        // classFirst = True for category orientation, else number ascending
        public string GetStr(bool classFirst = false, bool useIndex = true)
        {
            // Example with number 12, class ES and index class N1: the default gives "12 ES/N1",
            // classFirst gives "ES/N1 12", and useIndex false gives "12 ES". Without a class only
            // the number is shown; with neither the text is "Unknown driver".
            string className;
            if (mClass != null)
            {
                className = mClass.GetName();
                if(useIndex && mIndexClass != null)
                {
                    className += "/" + mIndexClass.GetName();
                }
            }
            else
            {
                className = "Unknown driver";
            }

            if (mNumber.Length > 0)
            {
                if (mClass != null)
                {
                    if (classFirst)
                    {
                        return className + " " + mNumber.ToString();
                    }
                    else
                    {
                        return mNumber.ToString() + " " + className;
                    }
                }
                else
                {
                    return mNumber.ToString();
                }
            }
            else
            {
                return className;
            }
        }

        public void UpdateRun(Run run, double time)
        {
            // Sets the run's raw time and recomputes its course's best while the driver is out of
            // the class. A null run does nothing.
            if (run != null)
            {
                mClass.RemoveDriver(this);
                run.SetTime(time);
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
            }
        }

        public Run UpdateRunByID(Run run, double time, int cones, int gates, bool dnf, double split1, double split2)
        {
            if (run != null)
            {
                mClass.RemoveDriver(this);
                // Records whether the run was best before the edit, so a run losing best status is
                // reported as well as one gaining it. The run's course must have a totals entry.
                bool before = mTotals[run.GetCourse()].mBest == run;
                // The single | evaluates every setter, so all six fields are written even after
                // one of them reports a change. changed is true if any setter returned true.
                bool changed = run.SetCones(cones) | run.SetGates(gates) | run.SetDNF(dnf) | run.SetTime(time) | run.SetSplit1(split1) | run.SetSplit2(split2);
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
                if (changed)
                {
                    mEvent.UpdateRun(run.GetDriver(), run);
                    GetTotals(run.GetCourse());
                    bool after = mTotals[run.GetCourse()].mBest == run;
                    // BestChanged fires when the run was best before or after the edit, for
                    // example a best run that gets slower but stays best. Edits that change
                    // nothing fire nothing.
                    if (before || after)
                    {
                        mEvent.BestChanged(this);
                    }
                }

            }
            return run;
        }

        public Run UpdateRunByID(int id, double time, int cones, int gates, bool dnf, double split1, double split2)
        {
            // An unknown ID gives a null run, which the overload returns without doing anything.
            Run run = FindRunByID(id);
            return UpdateRunByID(run, time, cones, gates, dnf, split1, split2);
        }

        public bool CompareName(string firstName, string lastName)
        {
            // Exact, case-sensitive match of both names.
            return mInfo.mFirstName == firstName && mInfo.mLastName == lastName;
        }

        public bool Compare(string className, string number)
        {
            // An empty class with a number longer than three characters is treated as a member
            // number and compared, upper-cased, to the stored member. Otherwise the number must
            // match exactly and the class name must equal className upper-cased. Example: ("",
            // "ab1234") checks the member against "AB1234"; ("es", "12") needs number 12 in class
            // ES.
            if (className.Length == 0 && number.Length > 3) // It's a member number
            {
                return number.ToUpper().CompareTo(mInfo.mMember) == 0;
            }
            else
            {
                return number.CompareTo(mNumber) == 0 && mClass.GetName().CompareTo(className.ToUpper()) == 0;
            }
        }

        public double GetAll(bool indexed = false)
        {
            return GetAll(mCurrentCourse, indexed);
        }

        public double GetAllTotal(bool indexed = false)
        {
            // Sums mTotal over non-practice courses, adding 10000 for each DNF course, then
            // multiplies by mIndexClass's index if set, else the class index. mTotal reflects the
            // last GetTotalTime call for each course. Example: 50.0 plus a DNF course gives
            // 10050.0, and with index 0.8 the indexed result is 8040.0.
            double ret = 0;
            foreach (KeyValuePair<int, DriverTotals> pair in mTotals)
            {
                if (!mEvent.IsPractice(pair.Key))
                {
                    if (pair.Value.mDNF)
                    {
                        ret += 10000;
                    }
                    else
                    {
                        ret += pair.Value.mTotal;
                    }
                }
            }

            if (indexed)
            {
                if (mIndexClass != null)
                {
                    ret *= mIndexClass.GetIndex();
                }
                else
                {
                    ret *= mClass.GetIndex();
                }
            }
            return ret;
        }

        public double GetAll(int course, bool indexed = false)
        {
            // Returns 9999.0 for a DNF course or one without totals, and that value is never
            // scaled by the index. Otherwise mTotal is returned, multiplied when indexed by
            // mIndexClass's index if set, else the class index; for example 100.5 with index 0.9
            // gives 90.45.
            if (mTotals.ContainsKey(course))
            {
                DriverTotals driverTotals = mTotals[course];
                if (driverTotals.mDNF)
                {
                    return 9999.0;
                }
                double ret = driverTotals.mTotal;

                if (indexed)
                {
                    if (mIndexClass != null)
                    {
                        ret *= mIndexClass.GetIndex();
                    }
                    else
                    {
                        ret *= mClass.GetIndex();
                    }

                }
                return ret;
            }
            return 9999.0;
        }

        public void GetTotalTime(Run[] worst)
        {
            // Recomputes mTotal and mDNF for the current course from its first N timed runs, where
            // N is the event's run count, or 2 without an event. When worst is given, a DNF run
            // adds the raw time of worst[i - 1] plus 15, so worst needs an entry for each counted
            // run position. Without worst the course is marked DNF, and later clean runs still add
            // their time.
            int counts;
            int i = 0;
            if (mEvent != null)
            {
                counts = mEvent.GetRunCount(mCurrentCourse);
            }
            else
            {
                counts = 2;
            }
            DriverTotals driverTotals;
            if (mTotals.ContainsKey(mCurrentCourse))
            {
                driverTotals = mTotals[mCurrentCourse];
            }
            else
            {
                driverTotals = new DriverTotals();
                mTotals[mCurrentCourse] = driverTotals;
            }
            driverTotals.mTotal = 0;
            driverTotals.mDNF = false;

            if (mCourses.ContainsKey(mCurrentCourse))
            {
                for (LinkedListNode<Run> runEnt = mCourses[mCurrentCourse].First; runEnt != null; runEnt = runEnt.Next)
                {
                    // Runs with a raw time of exactly zero are skipped; i numbers the others from
                    // 1.
                    if (runEnt.Value.GetRawTime(false) != 0)
                    {
                        i++;
                        if (i <= counts)
                        {
                            if (!runEnt.Value.GetDNF())
                            {
                                driverTotals.mTotal += runEnt.Value.GetTime(true, false);
                            }
                            else
                            {
                                if (worst != null)
                                {
                                    // Example: with N = 2, a 45.0 run and a DNF run whose worst[1]
                                    // has raw time 52.0 give 45.0 + 52.0 + 15 = 112.0.
                                    driverTotals.mTotal += worst[i - 1].GetRawTime(false) + 15;
                                }
                                else
                                {
                                    driverTotals.mDNF = true;
                                }
                            }
                        }
                        if (i >= counts)
                        {
                            break;
                        }
                    }
                }
            }
            // Fewer timed runs than counts marks the course DNF. mDNF is reset above, so a
            // course is DNF only for the runs it has now.
            while (i < counts)
            {
                i++;
                driverTotals.mDNF = true;

            }
        }

        public int GetRunNumber(int course, Run run)
        {
            // One-based position among timed runs, plus the last run while the driver is staged or
            // on course; -1 when run is not among them. The course must have a run list. Example:
            // runs of 45.0 and 46.1 and a placeholder last run while on course give the
            // placeholder position 3.
            int i = 0;
            foreach (Run r in mCourses[course])
            {
                if ((r.GetRawTime(false) != 0) || IsRunOnCourse(r) || IsRunStaged(r))
                {
                    i++;
                    if (r == run)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public void GetTotals(int course)
        {
            // Rebuilds only mBest for the course, from its first N timed runs (N from the event,
            // or 4 without one). mTotal and mDNF are left to GetTotalTime. Missing totals and
            // run-list entries are created empty.
            Run prospectBest = null;
            int counts;
            int i = 0;
            if (mEvent != null)
            {
                counts = mEvent.GetRunCount(course);
            }
            else
            {
                counts = 4;
            }
            DriverTotals driverTotals;
            if (mTotals.ContainsKey(course))
            {
                driverTotals = mTotals[course];
            }
            else
            {
                driverTotals = new DriverTotals();
                mTotals[course] = driverTotals;
            }

            if (!mCourses.ContainsKey(course))
            {
                mCourses[course] = new LinkedList<Run>();

            }
            foreach (Run run in mCourses[course])
            {
                if (run.GetRawTime(false) != 0)
                {
                    i++;
                    if (!run.GetDNF())
                    {
                        // A clean run beats any DNF prospect, and a faster clean run replaces a
                        // slower one. Equal times keep the earlier run.
                        if (prospectBest == null || prospectBest.GetDNF() || run.GetTime(true, false) - prospectBest.GetTime(true, false) < 0)
                        {
                            prospectBest = run;
                        }
                    }
                    else
                    {                                          
                        // A DNF run is considered only while no clean run has been found, so the
                        // best is a DNF only when every counted run is DNF. Example: DNF 40.0,
                        // then 47.0, then 45.5 ends with 45.5.
                        if (prospectBest == null || prospectBest.GetDNF() )
                        {
                            if (prospectBest == null || run.GetTime(false, false) - prospectBest.GetTime(false, false) < 0)
                            {
                                prospectBest = run;
                            }
                        }
                    }
                    // The limit counts timed runs whether DNF or not, so runs beyond the run count
                    // never become best.
                    if (i >= counts)
                    {
                        break;
                    }
                }
            }

            if (prospectBest != driverTotals.mBest)
            {
                driverTotals.mBest = prospectBest;
            }
        }

        public LinkedList<Run> GetRuns(int course)
        {
            LinkedList<Run> ret;
            // For -1, a new list is built from every non-practice course's runs. Course key 0 is
            // checked against mPractice1 and every other key against mPractice2. Any other course
            // returns the stored list itself, creating an empty one if needed, so changes to it
            // change the driver's runs.
            if (-1 == course)
            {
                ret = new LinkedList<Run>();
                foreach (KeyValuePair<int, LinkedList<Run>> pair in mCourses)
                {
                    bool practice;
                    if (pair.Key == 0)
                    {
                        practice = mEvent.mOptions.mPractice1;
                    }
                    else
                    {
                        practice = mEvent.mOptions.mPractice2;
                    }
                    if (!practice)
                    {
                        foreach (Run run in pair.Value)
                        {
                            ret.AddLast(run);
                        }
                    }
                }
            }
            else
            {
                if (mCourses.ContainsKey(course))
                {
                    ret = mCourses[course];
                }
                else
                {
                    ret = new LinkedList<Run>();
                    mCourses[course] = ret;
                }
            }
            return ret;
        }

        // Check if driver has any runs at all for any course, for deciding to delete      
        public bool MadeAnyRuns()
        {
            // Any run with CountRun true counts here, placeholders included. The per-course
            // overload also requires a raw time above zero.
            foreach (KeyValuePair<int, LinkedList<Run>> pair in mCourses)
            {
                foreach (Run run in pair.Value)
                {
                    if (run.CountRun())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool MadeAnyRuns(int course)
        {
            if (mCourses.ContainsKey(course))
            {
                foreach (Run run in mCourses[course])
                {
                    if (run.CountRun() && run.GetRawTime(false) > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool HasInfo()
        {
            // Only first name, last name and car count; address, phone and member fields do not.
            if ((mInfo.mFirstName != null && mInfo.mFirstName.Length > 0) ||
                 (mInfo.mLastName != null && mInfo.mLastName.Length > 0) ||
                  (mInfo.mCar != null && mInfo.mCar.Length > 0))
            {
                return true;
            }
            return false;
        }

        public int GetRunCount(int course)
        {
            LinkedList<Run> runs;
            // Counts every stored entry, placeholders included, unlike FindRun and GetTotals,
            // which skip untimed runs.
            if (!mCourses.TryGetValue(course, out runs) || runs == null)
            {
                return 0;
            }
            return runs.Count;
        }

        public void SetRunGroup(RunGroup group)
        {
            // The driver leaves the old group and joins the new one before the event is told.
            // Passing the current group does nothing.
            if (group != mRunGroup)
            {
                mRunGroup?.RemoveDriver(this);
                
                mRunGroup = group;
                mRunGroup.AddDriver(this);
                mEvent?.SetRunGroup(this, mRunGroup);
            }
        }

        public RunGroup GetRunGroup()
        {
            return mRunGroup;
        }

        public void SetClass(CarClass carClass)
        {
            // Moves the driver between classes without notifying the event, unlike SetIndexClass
            // and SetRunGroup.
            if (mClass != carClass)
            {
                if (mClass != null)
                {
                    mClass.RemoveDriver(this);
                }
                mClass = carClass;
                mClass.AddDriver(this);
            }
        }

        public void SetIndexClass(CarClass carClass)
        {
            // The driver is re-added to its class after the change, because GetIndex and the
            // indexed totals depend on mIndexClass, and then the event is told. mClass must be
            // set.
            if (mIndexClass != carClass)
            {
                mIndexClass = carClass;
                mClass.RemoveDriver(this);
                mClass.AddDriver(this);
                mEvent.SetIndexClass(this, mIndexClass);
            }
        }

        public bool IsRunStaged(Run run)
        {
            // The run must be its course's last run (compared by ID here, by reference in
            // IsRunOnCourse), and the driver must be staged.
            DriverTotals driverTotals = mTotals[run.GetCourse()];
            return run.GetID() == driverTotals.mLast.GetID()
                && STATE_STAGED == mState;
        }

        public bool IsRunOnCourse(Run run)
        {
            DriverTotals driverTotals = mTotals[run.GetCourse()];
            return run == driverTotals.mLast && STATE_ONCOURSE == mState;
        }

        public string GetRawTimeStr(Run run)
        {
            //If the driver is in the staged or ONC state this will be true
            DriverTotals driverTotals = mTotals[run.GetCourse()];
            // Same wording as GetStateDescription, but for a given run: only the course's last run
            // can show staged or on course.
            if (run == driverTotals.mLast)
            {
                switch (mState)
                {
                    case STATE_STAGED:
                        return "staged";
                    case STATE_ONCOURSE:
                        return "on course";
                    default:
                        return run.GetRawTimeStr(false);
                }
            }
            return run.GetRawTimeStr(false);
        }
        public void SetNumber(string number)
        {
            mNumber = number;
        }

        public bool IsNovice()
        {
            // True if either the driver's info or the class marks novice.
            return mInfo.mNovice || mClass.IsNovice();
        }

        public bool Change(string number, string carClass)
        {
            // The event decides whether the change is allowed. On success this method itself
            // stores only the number.
            bool ret = mEvent.ChangeNumberAndClass(this, number, carClass);
            if (ret)
            {
                mNumber = number;
            }
            return ret;
        }

        public bool Change(int column, string value, out string orig) // Returns success
        {
            // column selects the field: 1 number, 2 class, 3 to 13 info fields, 14 run group. Info
            // columns always succeed and notify the event. Number, class and run group go through
            // the event, and on refusal orig receives the current value. Unknown columns return
            // false with orig empty.
            bool ret = false;
            orig = "";
            switch (column)
            {
                case 1:
                    if (mEvent.ChangeNumber(this, value))
                    {
                        ret = true;
                        mNumber = value;
                    }
                    else
                    {
                        orig = mNumber;
                    }
                    break;
                case 2:
                    if (mEvent.ChangeClass(this, value))
                    {
                        ret = true;
                    }
                    else
                    {
                        orig = mClass.GetName();
                    }
                    break;
                case 3:
                    mInfo.mFirstName = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 4:
                    mInfo.mLastName = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 5:
                    // Stored upper-cased, matching the upper-cased member comparison in Compare.
                    mInfo.mMember = value.ToUpper();
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 6:
                    mInfo.mCar = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 7:
                    mInfo.mStreet = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 8:
                    mInfo.mStreet2 = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 9:
                    mInfo.mCity = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 10:
                    mInfo.mState = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 11:
                    mInfo.mZip = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 12:
                    mInfo.mPhone = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 13:
                    mInfo.mEMail = value;
                    mEvent.ChangeInfo(this, mInfo);
                    ret = true;
                    break;
                case 14:
                    if (mEvent.ChangeRunGroup(this, value))
                    {
                        ret = true;
                    }
                    else
                    {
                        // With no run group, orig stays empty on failure.
                        if (mRunGroup != null)
                        {
                            orig = mRunGroup.GetName();
                        }
                    }
                    break;
                default:
                    break;
            }
            return ret;
        }
    }
}
