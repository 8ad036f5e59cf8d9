using System;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// The display profile's day view moved one day ahead: tomorrow's events and messages, in the
    /// layout of the today view, with the modules of the screen it was opened from.
    /// </summary>
    public class ProfileTomorrowViewVM : ProfileVM
    {
        /// <summary>
        /// Raised by CloseCmd. Listeners are expected to close this view.
        /// </summary>
        public event EventHandler<EventArgs> CloseView;

        public ProfileTomorrowViewVM(IDBMultiProfileService dbService, Action<Action> uiThreadRunner, ProfileScreenModulesBarVM modulesBar = null)
            : base(dbService, uiThreadRunner, new Timer())
        {
            if (modulesBar != null)
            {
                ModulesBarSettings.AVStreamCmd = modulesBar.AVStreamCmd;
                ModulesBarSettings.ModuleVideoCallCmd = modulesBar.ModuleVideoCallCmd;
                ModulesBarSettings.GuestBookCmd = modulesBar.GuestBookCmd;
                ModulesBarSettings.GamesCmd = modulesBar.GamesCmd;
                ModulesBarSettings.CommLogCmd = modulesBar.CommLogCmd;
                ModulesBarSettings.MenuCmd = modulesBar.MenuCmd;
                ModulesBarSettings.PhotoGalleryCmd = modulesBar.PhotoGalleryCmd;
                ModulesBarSettings.InfoCardsCmd = modulesBar.InfoCardsCmd;
                ModulesBarSettings.WeatherCmd = modulesBar.WeatherCmd;
            }

            CloseCmd = new Command(p => CloseView?.Invoke(this, EventArgs.Empty));
            SetTomorrow();
        }

        public ICommand CloseCmd { get; }

        public override string DateText => DateTime.Today.AddDays(1).ToString("D", CultureSettings.CurrentCulture);

        /// <summary>
        /// A new day moves the view to the new tomorrow.
        /// </summary>
        protected override void BackToCurrentDay()
        {
            SetTomorrow();
            RefreshModel();
        }

        void SetTomorrow()
        {
            var tomorrow = DateTime.Today.AddDays(1);
            SelectedDay = tomorrow;
            EventsStartDate = tomorrow;
            EventsEndDate = tomorrow.AddDays(1);
            MessagesStartDate = tomorrow;
            MessagesEndDate = tomorrow.AddDays(1);
        }
    }
}
