// Stands in for WMPLib, the Windows Media Player COM library (wmp.dll), which Mono does not have.
// Only the members Timing uses. Nothing is played, so a missing file or audio device never throws.
namespace WMPLib
{
    public class WindowsMediaPlayer
    {
        public string URL { get; set; }

        public PlayerControls controls { get; } = new PlayerControls();
    }

    public class PlayerControls
    {
        public void play()
        {
        }

        public void stop()
        {
        }
    }
}
