/*
 * Holds start and finish clock values in milliseconds; GetTime gives elapsed seconds.
 */
namespace TimingShared {
  public class RunTime {
    public int start;
    public int finish;
    public int offset;
    public RunTime(int when) {
      start = when;
    }
    public double GetTime() {
    // Example: start 1000 and finish 62345 give 61.345.
    return ((double) finish - (double) start)/ 1000;
    }
  }
}
