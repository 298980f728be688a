/*
 * Keeps one entrant's record in a timed event: its car class and optional index class, run group,
 * staging state, co-driver link and the runs recorded on each course. Runs sit in a per-course
 * linked list in the order they were added, and a per-course DriverTotals holds the last run, the
 * best run and a summed total. Most changes that can move the driver in the standings follow one
 * order: remove the driver from its CarClass, change the run, recompute the course best with
 * GetTotals, then add the driver back so the class places it again. The event-backed constructors
 * register the new driver with the event, class and run group, then look for a co-driver whose
 * number differs by the event's offset. State, run, info, run-group and index-class changes are
 * passed on to the EventBase.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TimingShared
{
    public class Driver
    {
        /// <summary>
        /// The class whose driver list holds this driver; the RemoveDriver/AddDriver pairs around
        /// run changes act on it.
        /// </summary>
        protected CarClass mClass;
        /// <summary>
        /// Optional second class. GetIndex uses its index only when the main class is indexed;
        /// GetAll and GetAllTotal use it whenever it is set. GetStr appends its name after a slash.
        /// </summary>
        protected CarClass mIndexClass;
        protected int mID;
        protected string mNumber = "";
        protected RunGroup mRunGroup;
        protected DriverInfo mInfo = new DriverInfo();
        protected EventBase mEvent;
        /// <summary>
        /// Bumped by AddRun for each run taken with reorder and a nonzero raw time (or always). It
        /// is not read in this class and is zeroed by Clear.
        /// </summary>
        protected int mRunCount;
        /// <summary>
        /// Holds one of the STATE_ constants. mOldState keeps the value from before the last
        /// DoStateChange, which WasStaged and WasOnCourse read.
        /// </summary>
        protected int mState;
        protected int mOldState;
        /// <summary>
        /// Last command pair seen by IsNewCommand, so a repeated pair is reported only once.
        /// </summary>
        protected int mCommand;
        protected int mCommandIndex;
        /// <summary>
        /// Course used by the overloads that take no course argument. It is set from the event at
        /// construction and by SetCurrentCourse.
        /// </summary>
        protected int mCurrentCourse;
        /// <summary>
        /// Runs per course number, in the order AddRun appended them. FindRun, GetTotals,
        /// GetTotalTime and the split methods all count through this order.
        /// </summary>
        private Dictionary<int, LinkedList<Run>> mCourses = new();
        /// <summary>
        /// Per-course summary of last run, best run, total and DNF flag. Entries are created lazily
        /// by AddRun, SetFinishTime, GetTotalTime and GetTotals.
        /// </summary>
        private Dictionary<int, DriverTotals> mTotals = new();
        protected int mRunOrder = -1;
        protected bool mAutoCreated;
        protected Driver mCodriver;
        /// <summary>
        /// A nonzero ID takes priority over mCodriverNumber in FindCodriver.
        /// </summary>
        protected int mCodriverID;
        protected string mCodriverNumber = "";

        /// <summary>
        /// The only constructor that accepts a null event. With ev null it skips the run group,
        /// event registration and co-driver search, joins the class only if one is given, and
        /// leaves the current course at 0.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, String number)
        {
            mEvent = ev;
            mClass = carClass;
            mNumber = number;
            ValidateNumber();
            if (mEvent != null)
            {
                // carClass must be non-null on this path because its run group is read.
                SetRunGroup(carClass.GetRunGroup());
                mEvent.CreateDriver(this);
            }
            mClass?.AddDriver(this);
            if (mEvent != null)
            {
                mEvent.AddDriver(this);
                // The co-driver search runs after the driver has joined its class and the event. A
                // partner that is found is linked back through its SetCoDriver, which also reports
                // the pairing to the event.
                FindCoDriver();
            }
            if (ev != null)
            {
                mCurrentCourse = ev.GetCurrentCourse();
            }
        }

        /// <summary>
        /// Same registration sequence, but with an explicit run group instead of the class's. It
        /// needs a non-null event and class.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, String number, RunGroup group)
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
        /// Takes an index class and uses the run group of the main class.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, CarClass indexClass, String number)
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

        /// <summary>
        /// Takes both an index class and an explicit run group. Event and class must be non-null.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, CarClass indexClass, String number, RunGroup group)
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
        /// Rebuilds a stored driver with its ID, state, command pair and co-driver ID. State and
        /// command are assigned directly rather than through DoStateChange, so the event gets no
        /// state notification and mOldState stays STATE_NONE.
        /// </summary>
        public Driver(EventBase ev, CarClass carClass, CarClass indexClass,
            int id, String number, RunGroup group, int state, int command,
            int commandIndex, int codriver)
        {
            mEvent = ev;
            mID = id;
            mClass = carClass;
            mIndexClass = indexClass;
            mNumber = number;
            mState = state;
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
            // This check runs after registration, so GetStr in the message already has the class
            // name. It only warns; the driver is still created.
            if (mClass.IsIndexed() && mIndexClass == null && mEvent.ShowIndexErrors())
            {
                MessageBox.Show("Car " + GetStr() + " is in an indexed class without an index.", "Error");
            }
        }

        void ValidateNumber()
        {
        }

        /// <summary>
        /// Empties every course's run list and the totals, then drops the references to class,
        /// event, run group, info and both dictionaries, and resets the counters. It does not take
        /// the driver out of its class, run group or event. After Clear both dictionaries are null,
        /// so only members that test for null, such as GetBest and the split methods, can still be
        /// called.
        /// </summary>
        public void Clear()
        {
            if (mCourses != null)
            {
                foreach (KeyValuePair<int, LinkedList<Run>> r in mCourses)
                {
                    r.Value.Clear();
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
            mCodriverNumber = number;
        }

        /// <summary>
        /// Searches only this driver's own class: by the stored ID when it is nonzero, otherwise by
        /// the number given to SetCoDriverNumber. Unlike SetCoDriver, it neither links the partner
        /// back nor notifies the event.
        /// </summary>
        public void FindCodriver()
        {
            if (mCodriverID != 0)
            {
                mCodriver = mClass.FindDriverByID(mCodriverID);
            }
            else
            {
                mCodriver = mClass.FindDriver(mCodriverNumber);
            }
        }

        public Driver GetCodriver()
        {
            return mCodriver;
        }

        /// <summary>
        /// Staging sequence values. SetState accepts only these four, and Clear returns the driver
        /// to STATE_NONE.
        /// </summary>
        public const int STATE_NONE = 0;
        public const int STATE_STAGED = 1;
        public const int STATE_ONCOURSE = 2;
        public const int STATE_FINISHED = 3;

        /// <summary>
        /// Replacing an existing, different partner first unlinks the old one. Whatever the
        /// outcome, the event is told of the new pairing on every call, even when the partner is
        /// unchanged. The new partner is not linked back here.
        /// </summary>
        public void SetCoDriver(Driver codriver)
        {
            if (mCodriver != null)
            {
                if (mCodriver != codriver)
                {
                    // Clearing mCodriver before calling the old partner ends the recursion. If the
                    // old partner points back here, its SetCoDriver(null) calls this method again,
                    // which now finds mCodriver null and only records null with the event.
                    Driver oldCodriver = mCodriver;
                    mCodriver = null;
                    oldCodriver.SetCoDriver(null);
                }
            }
            mCodriver = codriver;
            mEvent.SetCodriver(this, codriver);
        }

        /// <summary>
        /// Pairs drivers whose numbers differ by the double-driver offset. A number below the
        /// offset looks up number+offset; otherwise number-offset is tried first and then
        /// number+offset. An empty number falls back to 999; a non-numeric one is not paired.
        /// Example: offset 100, car 105 looks for 5, then 205.
        /// </summary>
        void FindCoDriver()
        {
            if (mEvent != null)
            {
                int number = 999;
                if (mNumber.Length > 0)
                {
                    try
                    {
                        number = System.Convert.ToInt32(mNumber);
                    }
                    catch
                    {
                        // A number that is not numeric has no partner by offset.
                        return;
                    }
                }
                // Each lookup assigns mCodriver, so a failed search leaves it null even if it was
                // set before.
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
                // The partner's link goes through SetCoDriver, which reaches the event. This
                // driver's own mCodriver was set directly above, without a notification.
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

        /// <summary>
        /// Needs a run group. The null-event constructor leaves mRunGroup unset.
        /// </summary>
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
            return (mState == STATE_STAGED);
        }

        public bool WasStaged()
        {
            return (mOldState == STATE_STAGED);
        }

        public bool IsOnCourse()
        {
            return (mState == STATE_ONCOURSE);
        }

        public bool WasOnCourse()
        {
            return (mOldState == STATE_ONCOURSE);
        }

        public bool IsInState(int state)
        {
            return (state == mState);
        }

        /// <summary>
        /// Tests and stores in one step. With (3,7) stored, a call with (3,8) returns true and
        /// stores (3,8); a second call with (3,8) returns false.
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
        /// The index class counts only when the main class is indexed. A non-indexed class uses its
        /// own index even if an index class is set.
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
        /// For any state but staged or on course, this shows the raw time of the last run on the
        /// current course. That run must exist.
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
        /// The old state is saved before the new one is assigned, so the Was... queries see the
        /// previous step. The event is then notified with the new state.
        /// </summary>
        void DoStateChange(int state)
        {
            mOldState = mState;
            mState = state;
            mEvent.SetDriverState(this, state);
        }
        /// <summary>
        /// Asking for the state already held does nothing and returns true. Only a value outside
        /// the four constants returns false.
        /// </summary>
        public bool SetState(int state, bool update)
        {
            bool result = true;
            if (mState != state)
            {
                switch (state)
                {
                    case STATE_STAGED:
                        DoStateChange(state);
                        mEvent.WriteLog("state STAGED " + GetStr());

                        break;
                    case STATE_ONCOURSE:
                        DoStateChange(state);
                        mEvent.WriteLog("state ONCOURSE " + GetStr());
                        // ResetFinish always re-sorts the driver in its class; update only
                        // controls whether the last run's finish is reset.
                        ResetFinish(update);
                        break;
                    case STATE_FINISHED:
                        DoStateChange(state);
                        mEvent.WriteLog("state FINISHED " + GetStr());
                        if (update && mRunGroup != null)
                        {
                            // The driver is added to the run group of its most recent run, not
                            // necessarily its own mRunGroup. This needs a last run to exist.
                            GetLastRun().GetRunGroup().AddRun(this);
                        }
                        break;
                    case STATE_NONE:
                        DoStateChange(state);
                        mEvent.WriteLog("state NONE " + GetStr());
                        break;
                    default:
                        result = false;
                        break;

                }
            }
            return result;
        }

        /// <summary>
        /// The stored DriverInfo object is kept, and Copy is called on it with the new info instead
        /// of the reference being replaced. The event hears of it only when Equals reports a
        /// difference.
        /// </summary>
        public void SetDriverInfo(DriverInfo info)
        {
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

        /// <summary>
        /// Every run is attached to this driver, appended to its course list and made that course's
        /// last run. A run can become the best only if reorder is set, it has a raw time (or always
        /// is set), it is not DNF, and the course does not yet hold the event's full count of timed
        /// runs. Returns true when the class order was refreshed.
        /// </summary>
        public bool AddRun(Run run, bool reorder = true, bool always = false)
        {
            run.SetDriver(this);
            bool changedOrder = false;


            DriverTotals t;
            int course = run.GetCourse();
            if (mTotals.ContainsKey(course))
            {
                t = mTotals[course];
            }
            else
            {
                t = new DriverTotals();

                mTotals[course] = t;
            }
            if (reorder && (0.0 != run.GetRawTime() || always))
            {
                mRunCount++;
                if (!run.GetDNF())
                {
                    // Runs past the event's run count for the course still get stored but never
                    // become the best; the count is of the timed runs already on this course.
                    if ((mEvent == null) || FindRun(course, mEvent.GetRunCount(course) - 1) == null)
                    {
                        // Only a strictly lower time replaces the best; a tie keeps the earlier
                        // run.
                        if (t.mBest == null || run.GetTime().CompareTo(t.mBest.GetTime()) < 0)
                        {
                            t.mBest = run;
                            changedOrder = true;
                        }
                        // In all-runs scoring, and when there is no event, the driver is re-sorted
                        // even if the best is unchanged.
                        if (changedOrder || (mEvent == null) || mEvent.mOptions.mUseRuns == Options.kUseAllRuns)
                        {
                            if (mClass != null)
                            {
                                changedOrder = true;
                                mClass.RemoveDriver(this);
                                mClass.AddDriver(this);
                            }
                        }
                    }
                }
            }
            // mLast moves to this run whether or not it was timed or counted toward the best.
            t.mLast = run;
            LinkedList<Run> runs;
            if (mCourses.ContainsKey(course))
            {
                runs = mCourses[course];
            }
            else
            {
                runs = new LinkedList<Run>();
                mCourses[course] = runs;
            }
            runs.AddLast(run);
            mEvent?.UpdateRun(this, run);

            return changedOrder;
        }

        /// <summary>
        /// Removes the run only when force is set or its raw time is zero or less; otherwise
        /// nothing changes and false is returned. Both dictionaries must already hold the run's
        /// course, because they are read through the indexer. Returns true only when the removed
        /// run was the best.
        /// </summary>
        public bool RemoveRun(Run run, bool force = false, bool dontRemove = false)
        {
            bool changedOrder = false;

            LinkedList<Run> runs = mCourses[run.GetCourse()];
            DriverTotals totals = mTotals[run.GetCourse()];

            if (runs != null && (force || run.GetRawTime() <= 0))
            {
                if (runs.Remove(run))
                {
                    // dontRemove skips both the event notification and the empty-driver deletion
                    // below.
                    if (!dontRemove)
                    {
                        mEvent.RemoveRun(this, run);
                    }
                    if (runs.Count > 0)
                    {
                        // After removal the tail of the list becomes the new last run, or null if
                        // the course is now empty.
                        totals.mLast = runs.Last.Value;
                    }
                    else
                    {
                        totals.mLast = null;
                    }
                    if (!dontRemove)
                    {
                        Driver driver = run.GetDriver();
                        // A driver left with no counting runs and no name or car details is
                        // deleted through the event.
                        if (!driver.MadeAnyRuns() && !driver.HasInfo())
                        {
                            mEvent.DeleteDriver(driver);
                        }
                    }
                    // Only removing the best triggers a recompute. The class is not re-sorted
                    // here.
                    if (totals.mBest == run)
                    {
                        GetTotals(run.GetCourse());
                        changedOrder = true;
                    }
                }
            }
            return changedOrder;
        }

        /// <summary>
        /// Overwrites the time of the course's last run without recomputing the best or re-sorting.
        /// The course must already have a totals entry.
        /// </summary>
        public void SetTime(double when, int course)
        {
            DriverTotals t = mTotals[course];
            if (t.mLast != null)
            {
                mEvent.WriteLog("TIME FULL RUN " + GetStr() + " " + when);
                t.mLast.SetTime(when);
            }
        }

        /// <summary>
        /// The finish is written to the last run of the current course, creating an empty totals
        /// entry if needed; with no last run, only that entry is created. GetTotals then recomputes
        /// the best for the course argument.
        /// </summary>
        public void SetFinishTime(int when, int course)
        {
            DriverTotals t;
            if (mTotals.ContainsKey(mCurrentCourse))
            {
                t = mTotals[mCurrentCourse];
            }
            else
            {
                t = new DriverTotals();
                mTotals[mCurrentCourse] = t;
            }
            if (t.mLast != null)
            {
                mEvent.WriteLog("TIME FINISH " + GetStr() + " " + when);
                mClass.RemoveDriver(this);
                t.mLast.SetFinishTime(when);
                GetTotals(course);
                mClass.AddDriver(this);
            }
        }
        /// <summary>
        /// Returns the most recently created last run across all courses, compared by GetCreated.
        /// If the first entry enumerated has no last run, the next non-null one becomes the
        /// candidate. On equal creation values the earlier entry is kept. Returns null when there
        /// are no totals.
        /// </summary>
        public Run GetLastRun()
        {
            Run last = null;
            foreach (KeyValuePair<int, DriverTotals> r in mTotals)
            {
                if (last == null)
                {
                    last = r.Value.mLast;
                }
                else
                {
                    if (r.Value.mLast!=null && r.Value.mLast.GetCreated() > last.GetCreated())
                    {
                        last = r.Value.mLast;
                    }
                }
            }
            return last;
        }
        /// <summary>
        /// With update false, the last run is untouched, but the best is still recomputed and the
        /// driver re-sorted.
        /// </summary>
        public void ResetFinish(bool update)
        {
            Run last = GetLastRun();
            if (last != null)
            {
                mEvent.WriteLog("RESET FINISH " + GetStr());
                mClass.RemoveDriver(this);
                if (update)
                {
                    last.ResetFinish();
                }
                GetTotals(last.GetCourse());
                mClass.AddDriver(this);
            }
        }
        /// <summary>
        /// The guard checks the last run of the course argument, while the best is recomputed for
        /// the given run's own course.
        /// </summary>
        public void SetTime(Run run, double time, int course)
        {
            DriverTotals t = mTotals[course];
            if (t.mLast != null)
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
            if (mTotals.ContainsKey(course))
            {
                return mTotals[course].mLast;
            }
            return null;
        }
        /// <summary>
        /// Logs a gate for severe and a cone otherwise. With a null run it only logs.
        /// </summary>
        public void AddPenalty(Run run, bool severe)
        {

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
                DriverTotals t = mTotals[run.GetCourse()];
                run.AddPenalty(severe);
                // If the penalized run is the best, the best is recomputed and the driver
                // re-sorted. Otherwise the driver is re-sorted only in all-runs scoring.
                if (t.mBest == run)
                {
                    GetTotals(run.GetCourse());
                    mClass.RemoveDriver(this);
                    mClass.AddDriver(this);
                }
                else
                {
                    if (mEvent.mOptions.mUseRuns == Options.kUseAllRuns)
                    {
                        mClass.RemoveDriver(this);
                        mClass.AddDriver(this);
                    }
                }
            }
        }

        /// <summary>
        /// The break leaves only the inner loop, so the search goes on through later courses. If an
        /// ID appears on more than one course, the match in the last course enumerated wins.
        /// </summary>
        public Run FindRunByID(int id)
        {
            Run found = null;
            foreach (KeyValuePair<int, LinkedList<Run>> course in mCourses)
            {
                foreach (Run r in course.Value)
                {
                    if (id == r.GetID())
                    {
                        found = r;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// number is a zero-based position among runs with a positive raw time; untimed runs are
        /// skipped. With raw times 0, 45.2 and 46.1, position 0 gives the 45.2 run, 1 gives 46.1
        /// and 2 gives null.
        /// </summary>
        public Run FindRun(int course, int number)
        {
            int i = 0;
            Run found = null;
            if (mCourses.ContainsKey(course))
            {
                LinkedList<Run> runs = mCourses[course];
                if (runs != null)
                {
                    foreach (Run r in runs)
                    {
                        if (r.GetRawTime() > 0)
                        {
                            if (i == number)
                            {
                                found = r;
                                break;
                            }
                            i++;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Unlike AddPenalty, this always recomputes the best and re-sorts, whether or not the run
        /// was the best.
        /// </summary>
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
                mClass.RemoveDriver(this);
                run.RemovePenalty(severe);
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
            }
        }

        /// <summary>
        /// Toggles only when the flag differs, so repeated calls leave the run and the event
        /// untouched.
        /// </summary>
        public void SetDNF(Run run, bool dnf)
        {
            if (run.GetDNF() != dnf)
            {
                ToggleDNF(run);
            }
        }

        /// <summary>
        /// Flips DNF, recomputes the course best between removal and re-adding, and then tells the
        /// event of the changed run.
        /// </summary>
        public void ToggleDNF(Run run)
        {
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

        /// <summary>
        /// Returns null when the totals dictionary is null (after Clear) or the course has no
        /// entry.
        /// </summary>
        public Run GetBest(int course)
        {
            if (mTotals != null)
            {
                if (mTotals.ContainsKey(course))
                {
                    return mTotals[course].mBest;
                }
            }
            return null;
        }

        /// <summary>
        /// Lowest split 1 among the first run-count runs in list order; untimed runs are counted
        /// too, unlike in FindRun. With a count of 2 and splits 12.1, 11.8 and 11.5, the result is
        /// 11.8 because the third run is not looked at. Returns -1 when there are no runs.
        /// </summary>
        public double GetBestSplit1(int course)
        {
            double best = -1.0;
            if (mCourses != null && mCourses.ContainsKey(course))
            {
                int i = 0;
                int maxRuns = (mEvent != null) ? mEvent.GetRunCount(course) : int.MaxValue;
                foreach (Run r in mCourses[course])
                {
                    i++;
                    if (i > maxRuns)
                    {
                        break;
                    }
                    if (best < 0 || r.GetSplit1() < best)
                    {
                        best = r.GetSplit1();
                    }

                }
            }
            return best;
        }

        /// <summary>
        /// Same scan as GetBestSplit1, applied to split 2.
        /// </summary>
        public double GetBestSplit2(int course)
        {
            double best = -1.0;
            if (mCourses != null && mCourses.ContainsKey(course))
            {
                int i = 0;
                int maxRuns = (mEvent != null) ? mEvent.GetRunCount(course) : int.MaxValue;
                foreach (Run r in mCourses[course])
                {
                    i++;
                    if (i > maxRuns)
                    {
                        break;
                    }
                    if (best < 0 || r.GetSplit2() < best)
                    {
                        best = r.GetSplit2();
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Adds the best time of each non-practice course, fetched with GetTime(true, indexed). A
        /// course with no best, or a best of zero, is dropped from the count. For each course short
        /// of the scored count (course count minus enabled practice courses), 10000 is added. With
        /// two courses, no practice, one best of 50.0 and the other missing, the result is 10050.
        /// </summary>
        public double GetBestTotal(bool indexed)
        {
            double result = 0;
            int courses = mEvent.mOptions.mCourseCount;
            if (mEvent.mOptions.mPractice1)
                courses--;
            if (mEvent.mOptions.mPractice2)
                courses--;
            int total = mTotals.Count;
            foreach (KeyValuePair<int, DriverTotals>  t in mTotals)
            {
                if (t.Value.mBest != null)
                {
                    if (!mEvent.IsPractice(t.Key))
                    {
                        double best= t.Value.mBest.GetTime(true, indexed);                        
                        if (0.0 != best)
                        {
                            {
                                result += best;
                            }
                        }
                        else
                            total--;
                    }
                }
                else
                    total--;
            }
            if (total<courses)
                result += 10000 * (courses - total);
            return result;
        }

        public String GetNumber()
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
        /// <summary>
        /// With a class and a number the result is "number class", or "class number" when
        /// classFirst is set. The index class name follows a slash when useIndex is set, so number
        /// 42 in class A indexed by B gives "42 A/B". With no number only the class name is
        /// returned; with no class, the number or "Unknown driver".
        /// </summary>
        public string GetStr(bool classFirst = false, bool useIndex = true)
        {
            string className;
            if (mClass != null)
            {
                className = mClass.GetName();
                if (useIndex && mIndexClass != null)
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
                    return mNumber.ToString() + " " + className;
                }
                return mNumber.ToString();
            }
            return className;
        }

        /// <summary>
        /// A null run is ignored. Otherwise the time is set and the best recomputed while the
        /// driver is out of its class.
        /// </summary>
        public void UpdateRun(Run run, double time)
        {
            if (run != null)
            {
                mClass.RemoveDriver(this);
                run.SetTime(time);
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
            }
        }

        /// <summary>
        /// The non-short-circuit | makes every setter run even after an earlier one reports a
        /// change. Whether the run was the best is captured before the update. If anything changed,
        /// the event is told of the run, and BestChanged fires when the run was or now is the best.
        /// The run's course must have a totals entry.
        /// </summary>
        public Run UpdateRunByID(Run run, double time, int cones, int gates, bool dnf, double split1, double split2)
        {
            if (run != null)
            {
                mClass.RemoveDriver(this);
                bool wasBest = (mTotals[run.GetCourse()].mBest == run);
                bool changed = run.SetCones(cones) | run.SetGates(gates) | run.SetDNF(dnf) |
                    run.SetTime(time) | run.SetSplit1(split1) | run.SetSplit2(split2);
                GetTotals(run.GetCourse());
                mClass.AddDriver(this);
                if (changed)
                {
                    mEvent.UpdateRun(run.GetDriver(), run);
                    GetTotals(run.GetCourse());
                    bool isBest = (mTotals[run.GetCourse()].mBest == run);
                    if (wasBest || isBest)
                    {
                        mEvent.BestChanged(this);
                    }

                }
            }
            return run;
        }

        /// <summary>
        /// An unknown ID gives a null run, which the overload returns without making changes.
        /// </summary>
        public Run UpdateRunByID(int id, double time, int cones, int gates, bool dnf, double split1, double split2)
        {
            Run run = FindRunByID(id);
            return UpdateRunByID(run, time, cones, gates, dnf, split1, split2);
        }

        public bool CompareName(String firstName, String lastName)
        {
            return (mInfo.mFirstName == firstName && mInfo.mLastName == lastName);
        }

        /// <summary>
        /// An empty class name with a number longer than three characters compares the upper-cased
        /// number with the member field. Compare("", "12345") matches member "12345". Otherwise the
        /// number must match exactly and the class name must equal the upper-cased argument.
        /// </summary>
        public bool Compare(String className, String number)
        {
            if (className.Length == 0 && number.Length > 3)
                return (number.ToUpper().CompareTo(mInfo.mMember) == 0);

            return ((number.CompareTo(mNumber) == 0) && (mClass.GetName().CompareTo(className.ToUpper()) == 0));
        }

        public double GetAll(bool indexed = false)
        {
            return GetAll(mCurrentCourse, indexed);
        }
        /// <summary>
        /// Adds mTotal over non-practice courses, or 10000 for a course flagged DNF, then
        /// multiplies by the index class's index when set, else the class's. mTotal and mDNF are
        /// filled only by GetTotalTime.
        /// </summary>
        public double GetAllTotal(bool indexed = false)
        {
            double total = 0.0;
            foreach (KeyValuePair<int, DriverTotals> t in mTotals)
            {
                if (!mEvent.IsPractice(t.Key))
                {
                    if (t.Value.mDNF)
                    {
                        total += 10000.0;
                    }
                    else
                    {
                        total += t.Value.mTotal;
                    }
                }
            }
            if (indexed)
            {
                if (mIndexClass != null)
                {
                    total *= mIndexClass.GetIndex();
                }
                else
                {
                    total *= mClass.GetIndex();
                }
            }
            return total;
        }
        /// <summary>
        /// Returns 9999 for a course with no entry or flagged DNF; otherwise its total, optionally
        /// times the index. A total of 100 with index 0.9 gives 90.
        /// </summary>
        public double GetAll(int course, bool indexed = false)
        {
            if (mTotals.ContainsKey(course))
            {
                DriverTotals t = mTotals[course];
                if (t.mDNF)
                {
                    return 9999.0;
                }
                double time = t.mTotal;
                if (indexed)
                {
                    if (mIndexClass != null)
                    {
                        time *= mIndexClass.GetIndex();
                    }
                    else
                    {
                        time *= mClass.GetIndex();
                    }
                }
                return time;
            }
            return 9999.0;
        }
        /// <summary>
        /// Builds the current course's total from its first run-count timed runs, or 2 when there
        /// is no event. A DNF run adds the raw time of the worst run at the same position plus 15
        /// when worst is given; otherwise it marks the course DNF. With a count of 3, times 50.0,
        /// DNF and 52.0, and a worst[1] raw time of 60.0, the total is 177.
        /// </summary>
        public void GetTotalTime(Run[] worst)
        {

            int maxRuns;
            int runCount = 0;
            if (mEvent != null)
            {
                maxRuns = mEvent.GetRunCount(mCurrentCourse);
            }
            else
            {
                maxRuns = 2;
            }
            DriverTotals t;
            if (mTotals.ContainsKey(mCurrentCourse))
            {
                t = mTotals[mCurrentCourse];
            }
            else
            {
                t = new DriverTotals();
                mTotals[mCurrentCourse] = t;
            }
            // The total and the DNF flag are reset here, so runs added since an earlier call count.
            t.mTotal = 0.0;
            t.mDNF = false;
            if (mCourses.ContainsKey(mCurrentCourse))
            {
                for (LinkedListNode<Run> runnode = mCourses[mCurrentCourse].First;
                    runnode != null; runnode = runnode.Next)
                {
                    if (runnode.Value.GetRawTime() != 0)
                    {
                        runCount++;
                        if (runCount <= maxRuns)
                        {
                            if (!runnode.Value.GetDNF())
                            {
                                t.mTotal += runnode.Value.GetTime();
                            }
                            else if (worst != null)
                            {
                                t.mTotal += worst[runCount - 1].GetRawTime() + 15.0;
                            }
                            else
                            {
                                t.mDNF = true;
                            }
                        }
                        if (runCount >= maxRuns)
                        {
                            break;
                        }
                    }
                }
            }

            // Any shortfall below the run count marks the course DNF; the loop only counts up to
            // the limit.
            for (; runCount < maxRuns; runCount++)
            {
                t.mDNF = true;
            }
        }
        /// <summary>
        /// One-based position among timed runs, also counting the last run while it is staged or on
        /// course. With a timed run A followed by a staged, untimed last run B, B is number 2.
        /// Returns -1 if the run is not counted. The course must be present.
        /// </summary>
        public int GetRunNumber(int course, Run run)
        {
            int num = 0;
            foreach (Run r in mCourses[course])
            {
                if (r.GetRawTime() != 0 || IsRunOnCourse(r) || IsRunStaged(r))
                {
                    num++;
                    if (r == run)
                    {
                        return num;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Recomputes the course best among the first run-count timed runs, or 4 when there is no
        /// event. Empty entries are created as needed, and mLast and mTotal are left untouched.
        /// </summary>
        public void GetTotals(int course)
        {
            Run lowestRun = null;
            int maxRuns;
            int runCount = 0;
            if (mEvent != null)
            {
                maxRuns = mEvent.GetRunCount(course);
            }
            else
            {
                maxRuns = 4;
            }
            DriverTotals t;
            if (mTotals.ContainsKey(course))
            {
                t = mTotals[course];
            }
            else
            {
                t = new DriverTotals();
                mTotals[course] = t;
            }
            if (!mCourses.ContainsKey(course))
            {
                LinkedList<Run> runs = new LinkedList<Run>();
                mCourses[course] = runs;
            }
            foreach (Run value in mCourses[course])
            {
                if (value.GetRawTime() != 0)
                {
                    runCount++;
                    if (!value.GetDNF())
                    {
                        // A clean run displaces a DNF best regardless of time. A DNF at 40.0
                        // followed by a clean 55.0 gives the clean run; DNF runs are compared with
                        // GetTime(false) only while no clean run has been seen.
                        if (lowestRun == null || lowestRun.GetDNF() || (value.GetTime() - lowestRun.GetTime() < 0))
                        {
                            lowestRun = value;
                        }
                    }
                    else if (lowestRun == null || lowestRun.GetDNF())
                    {
                        if (lowestRun == null || (value.GetTime(false) - lowestRun.GetTime(false) < 0))
                        {
                            lowestRun = value;
                        }
                    }
                    if (runCount >= maxRuns)
                        break;
                }
            }

            if (lowestRun != t.mBest)
            {
                t.mBest = lowestRun;
            }
        }
        /// <summary>
        /// For -1, collects into a new list the runs of non-practice courses: course key 0 is
        /// checked against mPractice1 and every other key against mPractice2. For any other course,
        /// returns the stored list itself, creating it if absent, so changes to it change this
        /// driver's runs.
        /// </summary>
        public LinkedList<Run> GetRuns(int course)
        {
            LinkedList<Run> result;
            if (-1 == course)
            {
                result = new LinkedList<Run>();
                foreach( KeyValuePair<int,LinkedList<Run>> p in mCourses )
                {
                    bool practice;
                    if (p.Key == 0)
                        practice = mEvent.mOptions.mPractice1;
                    else
                        practice = mEvent.mOptions.mPractice2;
                    if (!practice)
                    {
                        foreach (Run run in p.Value)
                        {
                            result.AddLast(run);              
                        }
                    }
                }
            }
            else
            {
                if (mCourses.ContainsKey(course))
                {
                    result = mCourses[course];
                }
                else
                {
                    result = new LinkedList<Run>();
                    mCourses[course] = result;
                }
            }
            return result;
        }
        /// <summary>
        /// True if any run on any course reports CountRun. The course overload also requires a
        /// positive raw time.
        /// </summary>
        public bool MadeAnyRuns()
        {
            foreach (KeyValuePair<int, LinkedList<Run>> r in mCourses)
            {
                foreach (Run run in r.Value)
                {
                    if (run.CountRun())
                        return true;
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
                    if (run.CountRun() && (run.GetRawTime() > 0))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A non-empty first name, last name or car counts as info. RemoveRun uses this to decide
        /// whether an empty driver is deleted.
        /// </summary>
        public bool HasInfo()
        {
            if (mInfo.mFirstName != null && mInfo.mFirstName.Length > 0)
                return true;
            if (mInfo.mLastName != null && mInfo.mLastName.Length > 0)
                return true;
            if (mInfo.mCar != null && mInfo.mCar.Length > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Counts every stored run on the course, timed or not. An unknown course gives 0 and adds
        /// no entry.
        /// </summary>
        public int GetRunCount(int course)
        {
            LinkedList<Run> r;
            mCourses.TryGetValue(course, out r);
            if (r == null)
            {
                return 0;
            }
            return r.Count;
        }
        /// <summary>
        /// Leaves the old group before joining the new one, then tells the event. A non-null group
        /// is required, since AddDriver is called on it.
        /// </summary>
        public void SetRunGroup(RunGroup group)
        {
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

        /// <summary>
        /// Moves the driver between classes without notifying the event, unlike SetIndexClass.
        /// carClass must be non-null.
        /// </summary>
        public void SetClass(CarClass carClass)
        {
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

        /// <summary>
        /// The driver is re-sorted in its main class because the index feeds its indexed times, and
        /// the event is then notified. Both the class and the event must be set.
        /// </summary>
        public void SetIndexClass(CarClass carClass)
        {
            if (mIndexClass != carClass)
            {
                mIndexClass = carClass;
                mClass.RemoveDriver(this);
                mClass.AddDriver(this);
                mEvent.SetIndexClass(this, mIndexClass);
            }
        }

        /// <summary>
        /// Matches the course's last run by ID and requires the staged state; IsRunOnCourse matches
        /// by reference. The course must have a last run.
        /// </summary>
        public bool IsRunStaged(Run run)
        {
            DriverTotals t = mTotals[run.GetCourse()];
            return (run.GetID() == t.mLast.GetID() && STATE_STAGED == mState);
        }
        public bool IsRunOnCourse(Run run)
        {
            DriverTotals t = mTotals[run.GetCourse()];
            return (run == t.mLast && STATE_ONCOURSE == mState);
        }
        /// <summary>
        /// Only the course's last run shows the state word while staged or on course; every other
        /// run shows its raw time.
        /// </summary>
        public string GetRawTimeStr(Run run)
        {
            string result;
            DriverTotals t = mTotals[run.GetCourse()];
            if (run == t.mLast)
            {
                switch (mState)
                {
                    case STATE_STAGED:
                        result = "staged";
                        break;
                    case STATE_ONCOURSE:
                        result = "on course";
                        break;
                    default:
                        result = run.GetRawTimeStr(false);
                        break;
                }
            }
            else
                result = run.GetRawTimeStr(false);
            return result;
        }
        public void SetNumber(String number)
        {
            mNumber = number;
        }

        /// <summary>
        /// True when either the driver's info or its class is marked novice.
        /// </summary>
        public bool IsNovice()
        {
            return (mInfo.mNovice || mClass.IsNovice());
        }
    }
}
