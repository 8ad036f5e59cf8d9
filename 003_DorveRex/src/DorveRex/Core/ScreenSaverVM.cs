using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// What the night-time screen saver shows, as set for the display.
    /// </summary>
    public class ScreenSaverVM
    {
        public bool ShowNightTimeClock => Configuration.Current.ShowNightTimeClock;
        public bool ShowNightTimeText => Configuration.Current.ShowNightTimeText;
        public bool ShowNightTimeIcon => Configuration.Current.ShowNightTimeIcon;
        public JaltaLin.Contracts.ProfileViewContract.Clock ClockType => Configuration.Current.ClockType;

        /// <summary>
        /// Starts the count to the screen saver again from zero and hides a showing screen saver.
        /// </summary>
        public void StopScreensaverTimer()
        {
            ScreenControl.GlobalInstance.NoteUserInteraction();
        }
    }
}
