/*
 * Holds small data carriers used across the timing code, plus Options, the per-event settings. The
 * Options constructors that take an event ID or nothing load defaults from the current user's
 * registry, writing any missing value back so later reads find it; the copy constructor takes
 * values from another instance instead. SetOptions and GetOptions pack the scoring mode and gate
 * flag into one integer. Per-course run counts are found by matching a course ID against the two
 * stored course IDs.
 */
using System;
using Microsoft.Win32;
using Npgsql;
using NpgsqlTypes;

namespace TimingShared
{
    /// <summary>
    /// Pairs a driver with a run and optionally a RunTime; the two-argument constructor leaves
    /// mRunTime null.
    /// </summary>
    public class DriverItem {
        public Driver mDriver;
        public Run mRun;
        public RunTime mRunTime;

        public DriverItem(Driver driver, Run run, RunTime time) {
            mDriver = driver;
            mRun = run;
            mRunTime = time;
        }
        
        public DriverItem(Driver driver, Run run) {
            mDriver = driver;
            mRun = run;
        }
    }

    /// <summary>
    /// A parameter's name, value and Npgsql type; the two-argument constructor leaves the type at
    /// the enum's zero value.
    /// </summary>
    public class SQLParam {
        public string mName;
        public object mValue;
        public NpgsqlDbType mType;

        public SQLParam(string name, object value) {
            mName = name;
            mValue = value;
            mType = 0;
        }
        public SQLParam(string name, object value, NpgsqlDbType type) {
            mName = name;
            mValue = value;
            mType = type;
        }
    }

    /// <summary>
    /// A fixed finish stamp with a flag for whether it came from the timer.
    /// </summary>
    public class FinishTime {
        int mWhen;
        bool mFromTimer;
        public FinishTime(int when, bool fromTimer) {
            mWhen = when;
            mFromTimer = fromTimer;
        }
        public int GetWhen() {
            return mWhen;
        }
        public bool IsFromTimer() {
            return mFromTimer;
        }
    }

    public class DriverPosition
    {
        public double mBest=0.0;
        public double mBestIndex=0.0;
        public double mUp=0.0;
        public double mUpIndex = 0.0;
        public double mMoveUp=0.0;
        public double mMoveUpIndex = 0.0;
        public double mFirst=0.0;
        public double mFirstIndex = 0.0;
        public double mMoveFirst=0.0;
        public double mMoveFirstIndex = 0.0;
        public Driver mDriver;
        public int mPosition=1;

        public DriverPosition(Driver driver) {
            mDriver = driver;
        }

    }

    public class DriverCommands 
    {
        public const int kMoveUp = 1;
        public const int kMoveDown = 2;
    }
    
    public class Options {
        /// <summary>
        /// Values stored in mUseRuns. kUseRuns masks the low three bits that hold them, and
        /// kUseGate is the bit just above, as packed by SetOptions.
        /// </summary>
        public const int kUseBestRunOnly = 1;
        public const int kUseAllRuns = 2;
        public const int kUseRuns = 7;
        public const int kUseGate = 8;
        public const int kBarCodeCar = 0x1;

        public const int kTimerStandard = 1;
        public const int kTimerSelbeBex = 2;
        public const int kTimerFarmTek = 3;

        public int mEventID;
        public int mCurrentCourse;
        public int mCurrentRunGroup;
        public bool mUseGate;
        public bool mSwapHeads;
        public int mSeasonEvent;
        public bool mPractice1 = false;
        public bool mPractice2 = false;
        public bool mSplit1 = false;
        public bool mSplit2 = false;
        public DateTime mCreated = DateTime.Now;
        public string mName = "";
        public int mRuns1 = 4;
        public int mRuns2 = 4;
        public int mConePenalty = 2;
        public int mGatePenalty=10;
        public int mUseRuns=kUseBestRunOnly;
        public int mCourseCount = 1;
        public string mCourse1Name = "";
        public string mCourse2Name = "";
        public int mCourse1ID = -1;
        public int mCourse2ID = -1;
        public bool mPlaySound = true;
        public int mTimerFormat = kTimerStandard;
        public int mRuns = 4;
        public int mPoints = 1000;
        public string mSite = "";
        public int mDoubleDriverOffset=100; //ms

        public string mBarCodeText = "";
        public string mSeasonName = "";
        public int mSeasonID = -1;
        public string mSplit1Name="";
        public string mSplit2Name="";
        public bool mUseIndex=true;

        /// <summary>
        /// Starts from the field defaults shown above, then overrides them from the registry.
        /// </summary>
        public Options(int eventID) {
            mEventID = eventID;
            LoadOptions();
        }

        public Options()
        {
            mEventID = 0;
            LoadOptions();
        }

        /// <summary>
        /// Each read passes the current field value as its default, so a fresh setup stores the
        /// defaults declared above.
        /// </summary>
        private void LoadOptions()
        {
            mConePenalty = GetSettingInt("conePenalty", mConePenalty);
            mGatePenalty = GetSettingInt("gatePenalty", mGatePenalty);
            mUseRuns = GetSettingInt("useRuns", mUseRuns);
            mUseGate = GetSettingBool("useGate", mUseGate);
            mPlaySound = GetSettingBool("playSound", mPlaySound);
            mSwapHeads = GetSettingBool("swapHeads", mSwapHeads);
            mTimerFormat = GetSettingInt("timer", mTimerFormat);
            // The default run count is what a new event's courses start with.
            mRuns1 = mRuns2 = mRuns = GetSettingInt("runs", mRuns);
            mPoints = GetSettingInt("points", mPoints);
            mSite = GetSettingString("site", mSite);
            mBarCodeText = GetSettingString("barcode", mSite);
            mDoubleDriverOffset = GetSettingInt("doubleDriverOffset", mDoubleDriverOffset);
        }

        /// <summary>
        /// Reads a named value under the current user's settings key. When the value is absent, the
        /// default is written there and returned. A stored value that is not a string makes the
        /// cast throw.
        /// </summary>
        protected string GetSettingString(string name, string def) {
            object value = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", name, null);
            if (null == value) {
                Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", name, def);
                value = def;
            }
            return (string)value;
        }

        /// <summary>
        /// Booleans are stored as the integers 1 and 0, and any non-zero stored value reads as
        /// true.
        /// </summary>
        protected bool GetSettingBool(string name, bool def) {
            object value = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", name, null);
            if (null == value) {
                int iVal = def ? 1 : 0;
                Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", name, iVal);
                value = def;
            }
            else {
                value = (((int)value) != 0);
            }
            return (bool)value;
        }

        /// <summary>
        /// An absent value is written back with the default; the stored value must be an integer
        /// for the cast to succeed.
        /// </summary>
        protected int GetSettingInt(string name, int def) {
            object value = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", name, null);
            if (null == value) {
                Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", name, def);
                value = def;
            }
            return (int)value;
        }

        /// <summary>
        /// Copies another instance field by field without reading the registry.
        /// </summary>
        public Options(Options src) {
            mEventID = src.mEventID;
            mCreated = src.mCreated;
            mCurrentCourse = src.mCurrentCourse;
            mCurrentRunGroup = src.mCurrentRunGroup;
            mName = src.mName;
            mRuns1 = src.mRuns1;
            mRuns2 = src.mRuns2;
            mConePenalty = src.mConePenalty;
            mGatePenalty = src.mGatePenalty;
            mUseGate = src.mUseGate;
            mUseRuns = src.mUseRuns;
            mCourseCount = src.mCourseCount;

            mCourse1Name = src.mCourse1Name;
            mCourse2Name = src.mCourse2Name;
            mCourse1ID = src.mCourse1ID;
            mCourse2ID = src.mCourse2ID;
            mPlaySound = src.mPlaySound;
            mSwapHeads = src.mSwapHeads;
            mTimerFormat = src.mTimerFormat;
            mRuns = src.mRuns;
            mPoints = src.mPoints;
            mSite = src.mSite;
            mDoubleDriverOffset = src.mDoubleDriverOffset;
            mPractice1 = src.mPractice1;
            mPractice2 = src.mPractice2;
            mSplit1 = src.mSplit1;
            mSplit2 = src.mSplit2;
            mSplit1Name = src.mSplit1Name;
            mSplit2Name = src.mSplit2Name;
        }

        /// <summary>
        /// Splits a packed value. For 10, mUseRuns becomes 10 &amp; 7 = 2 (kUseAllRuns), and
        /// mUseGate becomes true because the 8 bit is set.
        /// </summary>
        public void SetOptions(int options) {
            mUseRuns = options & kUseRuns;
            mUseGate = (options & kUseGate) == kUseGate;
        }

        /// <summary>
        /// The inverse of SetOptions: mode 2 with the gate flag gives 2 | 8 = 10.
        /// </summary>
        public int GetOptions() {
            int options = mUseRuns & kUseRuns;
            if (mUseGate)
                options |= kUseGate;
            return options;
        }

        /// <summary>
        /// A course ID that matches neither stored ID is ignored.
        /// </summary>
        public void SetRuns(int course, int runs) {
            if (course == mCourse1ID) {
                mRuns1 = runs;
            }
            else if (course == mCourse2ID) {
                mRuns2 = runs;
            }
        }

        /// <summary>
        /// Course 0, unless it matches a stored ID, gives 2, and any other unknown course gives 0.
        /// Because both IDs start at -1, a course of -1 matches course 1 until real IDs are set.
        /// </summary>
        public int GetRuns(int course) {
            if (course == mCourse1ID) {
                return mRuns1;
            }
            else if (course == mCourse2ID) {
                return mRuns2;
            }
            else if (course == 0) {
                return 2;
            }
            else {
                return 0;
            }
        }
        
        /// <summary>
        /// Takes a course position, 1 or 2, not a course ID; any other value gives an empty string.
        /// </summary>
        public string CourseName(int i)
        {
            if (i == 1)
                return mCourse1Name;
            else if (i == 2)
                return mCourse2Name;
            return "";
        }
    }

    #region DriverTimeRec
    public class DriverTotals {

        public Run mBest;
        public Run mLast;
        public double mTotal;
        public bool mDNF;
    }

    /// <summary>
    /// One display row for live timing, with every value already formatted as text.
    /// </summary>
    public class LiveTimingIndex
    {
        public string carClass;
        public string car;
        public string name;
        public string raw;
        public string index;
        public string indexTime;
        public string points;
    }

    #endregion
}
