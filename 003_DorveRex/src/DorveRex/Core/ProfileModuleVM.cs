using System;
using System.ComponentModel;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// Base of the profile screen's modules (gallery, games, streams, guestbook ...): holds the
    /// profile, the data service and the modules bar, and leads back to the calendar.
    /// </summary>
    public abstract class ProfileModuleVM<P, DB> : INotifyPropertyChanged, IModelRefresher where P : Profile where DB : IDBUserService
    {
        protected DB dbService;

        /// <summary>
        /// Raised when the module is left for the calendar.
        /// </summary>
        public EventHandler ReturnToCalendarScreen;

        public ICommand BackToCalendarCommand { get; set; }

        public ProfileModuleVM(DB dbService)
        {
            this.dbService = dbService;
            BackToCalendarCommand = new Cyvimex.Command(p => OnBackToCalendar());
        }

        public P Profile { get; set; }

        ProfileScreenModulesBarVM _ModulesBarSettings;
        public ProfileScreenModulesBarVM ModulesBarSettings
        {
            get { return _ModulesBarSettings; }
            set
            {
                if (_ModulesBarSettings != value)
                {
                    _ModulesBarSettings = value;
                    NotifyPropertyChanged(nameof(ModulesBarSettings));
                    NotifyPropertyChanged(nameof(CalendarButtonVisible));
                    NotifyPropertyChanged(nameof(ScreenBounds));
                }
            }
        }

        /// <summary>
        /// The page's own calendar button shows when there is no modules bar to go back with.
        /// </summary>
        public bool CalendarButtonVisible => !(ModulesBarSettings?.ModulesBarVisible ?? false);

        /// <summary>
        /// The page area (proportional) beside the modules bar, or the whole page without it.
        /// </summary>
        public object ScreenBounds => (ModulesBarSettings?.ModulesBarVisible ?? false)
            ? Drawing.GlobalInstance.NewRectangle(1, 0, 0.95, 1)
            : Drawing.GlobalInstance.NewRectangle(0, 0, 1, 1);

        public abstract void RefreshModel();

        public virtual void OnBackToCalendar()
        {
            ReturnToCalendarScreen?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// onUIThread: the change is announced through the main thread.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName, bool onUIThread = false)
        {
            if (onUIThread)
                Platform.GlobalInstance.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
            else
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
