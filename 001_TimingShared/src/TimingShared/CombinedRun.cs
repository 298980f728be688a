/*
 * A run whose counted-or-not status is fixed when it is built: the flag passed in is stored and
 * CountRun returns it unchanged.
 */
namespace TimingShared {
  class CombinedRun : Run {
    private bool mCountRun;

    public CombinedRun(EventBase ev, Driver driver, int id, System.DateTime when, double time, int cones, int gates, bool dnf, int groupID, int courseID, bool countRun, double split1, double split2) : base(ev, driver, id, when, time, cones, gates, dnf, groupID, courseID, split1, split2) {
      mCountRun = countRun;
    }

    public override bool CountRun() {
      return mCountRun;
    }
  }
}
