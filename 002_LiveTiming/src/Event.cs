/*
 * Keeps a live timing view of one event in step with database change notices for the event, its
 * runs, drivers and car classes. While a load is in progress (after Setup, Reset, or a reload
 * started by NotifyEvent) every notice is queued in mNotifyEvents, and SetRunGroup replays the
 * queue once the run group is set. Drivers are also kept in mDriversByIndex, a set ordered by
 * TotalBestTimeComparator, and each run change removes the driver before the change and adds it
 * back after so the order stays right. Changes that can move the index standings set
 * mIndexChanged, which NeedIndexUpdate reports and GetIndex clears after building the index rows.
 */
using System.Collections.Generic;
using NpgsqlTypes;
using TimingShared;

namespace LiveTiming
{
    public class Event : EventBase
    {
        /// <summary>
        /// True from Setup, Reset or a reload until SetRunGroup runs; while true the Notify methods
        /// queue their arguments instead of applying them.
        /// </summary>
        bool mLoading = false;
        /// <summary>
        /// Set by BestChanged and by run changes that touch a best run, and cleared at the end of
        /// GetIndex.
        /// </summary>
        bool mIndexChanged = false;
        Queue<Notify> mNotifyEvents = new Queue<Notify>();
        /// <summary>
        /// A SortedSet places an element by its comparator when it is added and does not re-sort it
        /// later, so any change that can alter a driver's best time must remove the driver first
        /// and add it back afterwards.
        /// </summary>
        SortedSet<Driver> mDriversByIndex = new SortedSet<Driver>(new TotalBestTimeComparator());

        public Event(EventWindow window) 
            : base(window, 51414)
        {
        }

        public override void Close()
        {
            // The base close runs first, then the index-ordered set is emptied and the base's
            // mNeedConnect flag is set.
            base.Close();
            mDriversByIndex.Clear();
            mNeedConnect = true;
        }

        protected override string GetLogName()
        {
            return "LiveTiming";
        }
       public override bool UseIndex()
        {
            return mOptions.mUseIndex;
        }

        public override void SetRunGroup(int groupID)
        {
            // The base call runs before the title is built, so mCurrentRunGroup and the current
            // course name below reflect the new group.
            base.SetRunGroup(groupID);

            string pageTitle = mOptions.mName;

            if (null != mCurrentRunGroup)
            {
                string currentCourse = GetCurrentCourseName();

                // An empty course name adds no suffix; with event name "Autocross", group "A" and
                // course "East" the title is "Autocross run group A course: East".
                if (currentCourse.Length > 0)
                {
                    currentCourse = " course: " + currentCourse;
                }

                pageTitle += " run group " + mCurrentRunGroup.GetName() + currentCourse;
            }
            mWindow.Setup(pageTitle, true);

            if (mLoading)
            {
                // Loading is cleared before the replay so the Notify methods apply each queued
                // notice instead of queuing it again, which would keep the loop from ever emptying
                // the queue.
                mLoading = false;

                // Notices are replayed in the order they arrived, so an insert followed by an
                // update for the same driver applies in that order.
                while(mNotifyEvents.Count > 0)
                {
                    Notify notify = mNotifyEvents.Dequeue();

                    // Kind 1 is an event notice, 2 a run, 3 a driver, 4 a car class.
                    switch (notify.mKind)
                    {
                        case 1:
                            NotifyEvent(notify.mAction, notify.mName, notify.mRunID, notify.mRunGroup, notify.mCourse, notify.mTime);
                            break;
                        case 2:
                            NotifyRun(notify.mAction, notify.mRunID, notify.mDriverID, notify.mRunGroup, notify.mCreated, notify.mTime,
                              notify.mCones, notify.mGates, notify.mDNF, notify.mCourse, notify.mSplit1, notify.mSplit2);
                            break;
                        case 3:
                            NotifyDriver(notify.mAction, notify.mDriverID, notify.mCarClassID, notify.mIndexClassID, notify.mNumber,
                                notify.mRunGroup, notify.mState, notify.mCommand, notify.mCommandIndex, notify.mCodriver, notify.mDriverInfo);
                            break;
                        case 4:
                            NotifyCarClass(notify.mAction, notify.mCarClassID, notify.mName, notify.mIndex, notify.mDescription,
                                notify.mCategory, notify.mRunGroup, notify.mNovice);
                            break;
                    }
                }
            }
        }

        public override void CourseChanged()
        {
            base.CourseChanged();

            // The index-ordered set is rebuilt from scratch from mDrivers after the base has
            // handled the course change.
            mDriversByIndex.Clear();
            foreach (Driver driver in mDrivers)
            {
                mDriversByIndex.Add(driver);
            }
        }

        /// <summary>
        /// The driver is taken out of its class and every driver list before the base removal runs.
        /// </summary>
        public override void DeleteDriver(Driver driver)
        {
            driver.GetClass().RemoveDriver(driver);
            mDrivers.Remove(driver);
            mDriversByClass.Remove(driver);
            mDriversByIndex.Remove(driver);
            base.DeleteDriver(driver);
        }

        protected override void Setup(string path)
        {
            base.Setup(path);
            mLoading = true;
            mSQL.SetNotification();
        }

        public override void NotifyEvent(string action, string name, int id, int currentRunGroup, int currentCourse, double lastTime)
        {
            // Only "UPDATE" notices are acted on once loading is over; any other action for the
            // event is ignored.
            if (mLoading)
            {
                mNotifyEvents.Enqueue(new Notify(action, name, id, currentRunGroup, currentCourse, lastTime));
            }
            else
            {
                if ("UPDATE" == action)
                {
                    mOptions.mName = name;

                    RunGroup runGroup = FindRunGroup(currentRunGroup);
                    // Nothing is done when neither the run group nor the course has changed.
                    bool courseChanged = currentCourse != mOptions.mCurrentCourse;
                    if (runGroup != mCurrentRunGroup || courseChanged)
                    {
                        // If the course cannot be set or the run group is not known, the whole
                        // event is closed and fetched again for the new course, and loading is
                        // turned back on so notices arriving meanwhile are queued.
                        if (SetCourse(currentCourse) && null != runGroup)
                        {
                            string currentCourseName = GetCurrentCourseName();

                            if (currentCourseName.Length > 0)
                            {
                                currentCourseName = " course: " + currentCourseName;
                            }

                            string pageTitle = mOptions.mName + " run group " + runGroup.GetName() + currentCourseName;
                            SetRunGroup(runGroup);
                            runGroup.GetRuns();
                            // The window is set up with courseChanged, so it learns whether only
                            // the group changed or the course did too.
                            mWindow.Setup(pageTitle, courseChanged);
                        }
                        else
                        {
                            Close();
                            mLoading = true;
                            mSQL.GetEvent(id, currentCourse);
                        }
                    }
                }
            }
        }

        public override void BestChanged(Driver driver)
        {
            base.BestChanged(driver);
            mIndexChanged = true;
        }

        public bool NeedIndexUpdate()
        {
            // Both conditions are needed: with the index option off this stays false even after
            // best times change.
            return mOptions.mUseIndex && mIndexChanged;
        }

        public List<LiveTimingIndex> GetIndex()
        {
            List<LiveTimingIndex> indexes = new List<LiveTimingIndex>();

            double fastest = 0.0;

            // An empty set, for example after Close, is filled again from mDrivers through
            // CourseChanged before the rows are built.
            if (0 == mDriversByIndex.Count)
            {
                CourseChanged();
            }

            // Two-course scoring is used only when more than one course is set and neither
            // practice option is on.
            bool twoCourse = mOptions.mCourseCount > 1 && !mOptions.mPractice1 && !mOptions.mPractice2;

            foreach (Driver driver in mDriversByIndex)
            {
                LiveTimingIndex index = new LiveTimingIndex();
                CarClass car = driver.GetClass();
                CarClass indexClass = driver.GetIndexClass();
                double carIndex;
                string carClassName = car.GetName();

                if (null != indexClass)
                {
                    // With an index class the index class's factor is used and its name is
                    // appended, so class "SS" with index class "P" is shown as "SS/P".
                    carIndex = indexClass.GetIndex();
                    carClassName += "/" + indexClass.GetName();
                }
                else
                {
                    carIndex = car.GetIndex();
                }

                index.carClass = carClassName;
                index.car = driver.GetNumber();
                index.name = driver.GetDriverInfo().GetFullName();
                // The index factor is formatted with three decimals, so 0.875 is shown as "0.875".
                index.index = carIndex.ToString("F3");

                Run run;
                if (twoCourse)
                {
                    Run course1 = driver.GetBest(mOptions.mCourse1ID);
                    Run course2 = driver.GetBest(mOptions.mCourse2ID);
                    // A driver with a best run on only one of the two courses gets no combined run
                    // and is listed as "DNS".
                    if (null != course1 && null != course2)
                    {
                        // A combined run is built just for scoring: times, splits, cones and gates
                        // are added, and it is DNF if either course was DNF.
                        run = new Run(this, driver, null, -1);

                        run.SetTime(course1.GetRawTime(false) + course2.GetRawTime(false));
                        run.SetSplit1(course1.GetSplit1() + course2.GetSplit1());
                        run.SetSplit2(course1.GetSplit2() + course2.GetSplit2());
                        run.SetCones(course1.GetCones() + course2.GetCones());
                        run.SetGates(course1.GetGates() + course2.GetGates());
                        run.SetDNF(course1.GetDNF() || course2.GetDNF());
                    }
                    else
                    {
                        run = null;
                    }
                }
                else
                {
                    run = driver.GetBest();
                }

                // The reference time is the adjusted time of the first driver in set order who has
                // a run; later drivers are scored against it.
                if (0.0 == fastest && null != run)
                {
                    fastest = run.GetTime(true, true);
                }

                if (null != run)
                {
                    index.raw = run.GetTimeStr(false);
                    double adjusted = run.GetTime(true, true);
                    int score;

                    // An adjusted time of 0 scores 0 points, which keeps the division below from
                    // dividing by zero.
                    if (0.0 == adjusted)
                    {
                        score = 0;
                    }
                    else
                    {
                        // The score scales the points by the reference time over this driver's
                        // time: with a reference of 50.0, a time of 55.0 and 100 points, 50/55*100
                        // = 90.9 rounds to 91.
                        score = (int)System.Math.Round(fastest / run.GetTime(true, true) * mOptions.mPoints);
                    }

                    index.points = score.ToString();
                    index.indexTime = run.GetTime(true, true).ToString();
                }
                else
                {
                    // A driver with no run gets "DNS", empty points and no index time.
                    index.raw = "DNS";
                    index.points = "";
                }

                indexes.Add(index);
            }

            // The flag is cleared only after the full list has been built.
            mIndexChanged = false;

            return indexes;
        }

        public override void NotifyRun(string action, int runID, int driverID, int runGroup, System.DateTime created, double rawTime,
              int cones, int gates, bool dnf, int course, double split1, double split2)
        {
            // During a load the run notice is queued unchanged and applied later by SetRunGroup.
            if (mLoading)
            {
                mNotifyEvents.Enqueue(new Notify(action, runID, driverID, runGroup, created, rawTime, cones, gates, dnf, course, split1, split2));
                return;
            }

            Driver driver = FindDriver(driverID);

            // Notices for a driver that is not known are skipped, with no log line.
            if (null != driver)
            {
                switch (action)
                {
                    case "INSERT":
                        {
                            Run run = new Run(this, driver, runID, created, rawTime, cones, gates, dnf, runGroup, course, split1, split2);

                            mDriversByIndex.Remove(driver);
                            // AddRun's result decides whether the index is marked changed; the
                            // driver is added back to the ordered set either way.
                            if (driver.AddRun(run, true, false))
                            {
                                mIndexChanged = true;
                            }

                            mDriversByIndex.Add(driver);

                            mWindow.AddRun(driver, run);
                        }
                        break;
                    case "UPDATE":
                        {
                            mDriversByIndex.Remove(driver);

                            // The course best is read before and after the update so the check
                            // below can see whether the edited run was or became the best.
                            Run current = driver.GetBest(course);
                            Run updated = driver.UpdateRunByID(runID, rawTime, cones, gates, dnf, split1, split2);
                            Run best = driver.GetBest(course);

                            // The index is marked changed only when the edited run is or was the
                            // course best.
                            if (updated == best || updated == current)
                            {
                                mIndexChanged = true;
                            }

                            mDriversByIndex.Add(driver);

                            mWindow.UpdateRun(driver, updated);
                        }
                        break;
                    case "DELETE":
                        {
                            // The run is looked up before the driver leaves the ordered set and is
                            // passed both to RemoveRun and to the window.
                            Run run = driver.FindRunByID(runID);

                            mDriversByIndex.Remove(driver);

                            if (driver.RemoveRun(run, true, true))
                            {
                                mIndexChanged = true;
                            }

                            mDriversByIndex.Add(driver);

                            mWindow.DeleteRun(driver, run);
                        }
                        break;
                }
                // This line is logged for every notice about a known driver, including actions
                // other than insert, update and delete.
                System.Console.WriteLine("------ Run run: " + runID.ToString() + " driver: " + driverID.ToString() + " rawTime: " + rawTime.ToString("F3") + " cones: " + cones.ToString() + " dnf: " + (dnf ? "yes" : "no"));
            }
        }

        public override void NotifyDriver(string action, int driverID, int carClassID, int indexClassID, string number,
          int runGroupID, int state, int command, int commandIndex, int codriver, DriverInfo info)
        {
            // Driver notices are queued the same way as run notices while loading.
            if (mLoading)
            {
                mNotifyEvents.Enqueue(new Notify(action, driverID, carClassID, indexClassID, number, runGroupID, state, command, commandIndex, codriver, info));
                return;
            }

            // Both classes and the run group are looked up for every action, before the switch,
            // even for a delete.
            CarClass carClass = FindCarClass(carClassID);
            CarClass indexClass = FindCarClass(indexClassID);
            RunGroup runGroup = FindRunGroup(runGroupID);
            Driver driver;

            switch (action)
            {
                case "INSERT":
                    driver = FindDriver(driverID);
                    // A second insert for a driver that already exists is ignored.
                    if (null == driver)
                    {
                        driver = new Driver(this, carClass, indexClass, driverID, number, runGroup, state, command, commandIndex, codriver);
                        driver.SetDriverInfo(info);
                    }
                    break;
                case "UPDATE":
                    driver = FindDriver(driverID);
                    if (null != driver)
                    {
                        driver.SetNumber(number);
                        driver.SetClass(carClass);
                        driver.SetRunGroup(runGroup);
                        driver.SetIndexClass(indexClass);
                        driver.SetDriverInfo(info);
                        // The state is set last, after class, group, number and info, so the
                        // on-course redraw below sees the updated driver.
                        driver.SetState(state, false);

                        // For a driver on course the window redraws the driver's last run on the
                        // current course.
                        if (Driver.STATE_ONCOURSE == state)
                        {
                            mWindow.UpdateRun(driver, driver.GetLastRun(mOptions.mCurrentCourse));
                        }
                    }
                    break;
                case "DELETE":
                    driver = FindDriver(driverID);
                    if (null != driver)
                    {
                        // This goes through the DeleteDriver override, which removes the driver
                        // from its class and from all three driver lists.
                        DeleteDriver(driver);
                    }
                    break;
            }

            // The log line is written for every driver notice handled after loading, whatever the
            // action and whether the driver was found.
            System.Console.WriteLine("------ Driver driver: " + driverID.ToString() + " class: " + carClassID.ToString()
              + " number: " + number + " runGroup: " + runGroupID.ToString() + " state: " + state.ToString() );
        }

        public override void NotifyCarClass(string action, int carClassID, string name, double index, string description, string category, int rungroup, bool novice)
        {
            if (mLoading)
            {
                mNotifyEvents.Enqueue(new Notify(action, carClassID, name, index, description, category, rungroup, novice));
                return;
            }

            switch (action)
            {
                case "INSERT":
                    CarClass carClass = FindCarClass(carClassID);
                    // A class insert for an ID that is already known is ignored.
                    if (null == carClass)
                    {
                        new CarClass(this, carClassID, name, index, description, rungroup, novice);
                    }
                    break;
                case "UPDATE":
                    carClass = FindCarClass(carClassID);
                    if (null != carClass)
                    {
                        // The class's run group is looked up from the notice's group ID and set on
                        // the class along with its other fields.
                        RunGroup runGroup = FindRunGroup(rungroup);

                        carClass.SetName(name);
                        carClass.SetIndex(index);
                        carClass.SetDescription(description);
                        carClass.SetRunGroup(runGroup);
                        carClass.SetNovice(novice);
                    }
                    break;
                case "DELETE":
                    CarClass delete = FindCarClass(carClassID);
                    if (null != delete)
                    {
                        DeleteCarClass(delete);
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears all run groups, drivers and classes and requests the event again from the
        /// database.
        /// </summary>
        public void Reset()
        {
            // Notices queue from here until the reload sets the run group.
            mLoading = true;
            mCurrentRunGroup = null;

            mRunGroups.Clear();
            mDrivers.Clear();
            mDriversByClass.Clear();
            mDriversByIndex.Clear();

            // The current course is saved before the option is zeroed, so the reload asks for the
            // same course.
            int overrideCurrentCourse = mOptions.mCurrentCourse;

            mOptions.mCurrentCourse = 0;

            foreach (CarClass carClass in mClasses)
            {
                // Each class is cleared before the class list itself is emptied.
                carClass.Clear();
            }

            mClasses.Clear();

            mSQL.GetEvent(mOptions.mEventID, overrideCurrentCourse);
        }
    }

    /// <summary>
    /// Holds a pair of strings, data and page, set once by the constructor.
    /// </summary>
    class SendUpdate
    {
        public string data;
        public string page;

        public SendUpdate(string data, string page)
        {
            this.data = data;
            this.page = page;
        }
    }
}
