using TimingShared;

namespace Announcer
{
    /// <summary>
    /// A most-recent row: the driver's class position before and after the finish.
    /// </summary>
    public class FinalRun
    {
        public DriverPosition mWas;
        public DriverPosition mNow;
        public int mID;

        public FinalRun(DriverPosition was, DriverPosition now, int id)
        {
            mWas = was;
            mNow = now;
            mID = id;
        }
    }

    /// <summary>
    /// A staged or on-course run for the next-to-finish list.
    /// </summary>
    public class StagedRun
    {
        public Driver mDriver;
        public Run mRun;

        public StagedRun(Driver driver, Run run)
        {
            mDriver = driver;
            mRun = run;
        }
    }

    /// <summary>
    /// A next-to-finish row rebuilt at the index it had.
    /// </summary>
    public class UpdateRun
    {
        public Driver mDriver;
        public int mIndex;

        public UpdateRun(Driver driver, int index)
        {
            mDriver = driver;
            mIndex = index;
        }
    }
}
