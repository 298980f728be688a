/*
 * Declares static state shared by every SQLInterface instance: a running flag that starts true and
 * an instance reference that starts null.
 */
namespace TimingShared
{
    public partial class SQLInterface
    {
        protected static bool mRunning = true;
        protected static SQLInterface mInstance = null;
    }
}
