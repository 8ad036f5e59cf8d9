/*
 * View model of the control overview page. Most commands only raise an event or action for the
 * caller to handle. The residents, journal and to-do commands also check a matching flag before
 * they can run. Initialize asks the data service whether the journal and to-do tasks may be used
 * and applies both flags on the main thread. RefreshModel re-raises the user name and last-login
 * texts, which are read from configuration on every get.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// Start screen of an organisation user: who is signed in and since when, and the ways to
    /// residents, attendance, upcoming events, the journal and to-do tasks (the last two only
    /// when the user may use them).
    /// </summary>
    public class ControlOverviewVM : INotifyPropertyChanged
    {
        public event EventHandler LogoutSelected;
        public event EventHandler SwitchUserSelected;
        public event EventHandler ToolbarMoreSelected;
        public event Action OnShowAttendance;
        public event Action OnShowResidents;
        public event Action OnShowUpcoming;
        public event Action OnShowJournal;
        public event Action OnShowToDoTasks;

        private readonly IDBUserService dbService;

        public ControlOverviewVM(IDBUserService dbService)
        {
            this.dbService = dbService;

            LogoutCommand = new Command(p => LogoutSelected?.Invoke(this, EventArgs.Empty));
            SwitchUserCommand = new Command(p => SwitchUserSelected?.Invoke(this, EventArgs.Empty));
            MoreToolbarCommand = new Command(p => ToolbarMoreSelected?.Invoke(this, EventArgs.Empty));
            ShowAttendanceCommand = new Command(p => OnShowAttendance?.Invoke());
            // These three commands can run only while their flag is true; each flag change calls
            // CanActionInvalid, so bound buttons read the flag again.
            ShowResidentsCommand = new Command(p => OnShowResidents?.Invoke(), p => ResidentsVisible);
            ShowUpcomingCommand = new Command(p => OnShowUpcoming?.Invoke());
            ShowJournalCommand = new Command(p => OnShowJournal?.Invoke(), p => JournalEnabled);
            ShowToDoTasksCommand = new Command(p => OnShowToDoTasks?.Invoke(), p => ToDoTasksEnabled);
        }

        public ICommand CancelCommand { get; set; }
        public ICommand SystemMessageBannerCommand { get; set; }
        public ICommand LogoutCommand { get; }
        public ICommand SwitchUserCommand { get; }
        public ICommand MoreToolbarCommand { get; }
        public ICommand ShowAttendanceCommand { get; }
        public ICommand ShowResidentsCommand { get; }
        public ICommand ShowUpcomingCommand { get; }
        public ICommand ShowJournalCommand { get; }
        public ICommand ShowToDoTasksCommand { get; }

        bool _ResidentsVisible;
        /// <summary>
        /// Set from outside; the setter raises the change and re-evaluates ShowResidentsCommand.
        /// </summary>
        public bool ResidentsVisible
        {
            get { return _ResidentsVisible; }
            set
            {
                _ResidentsVisible = value;
                NotifyPropertyChanged(nameof(ResidentsVisible));
                (ShowResidentsCommand as Command)?.CanActionInvalid();
            }
        }

        public bool JournalEnabled { get; private set; }
        public bool ToDoTasksEnabled { get; private set; }

        /// <summary>
        /// Uses the login's display name unless it is blank or whitespace, and otherwise its
        /// identity name; it is null when no login is stored for the user.
        /// </summary>
        public string LoggedInUserName
        {
            get
            {
                var login = Configuration.Current.GetUserLogin(dbService.UserId);
                return !string.IsNullOrWhiteSpace(login?.DisplayName) ? login.DisplayName : login?.UserIdentityName;
            }
        }

        /// <summary>
        /// Formatted with the "g" pattern (short date and short time) of the app culture; null
        /// while no last login time is stored.
        /// </summary>
        public string UserLastLoginDateTime => Configuration.Current.UserLastLoginDateTime?.ToString("g", CultureSettings.CurrentCulture);

        /// <summary>
        /// The journal needs a unit where the user may view it; to-do tasks need the
        /// organisation to have them.
        /// </summary>
        public async Task Initialize()
        {
            // Both flags start false, so a failure leaves the feature disabled. If the journal
            // check succeeds and the to-do check throws, the journal value is kept.
            var journal = false;
            var toDoTasks = false;
            try
            {
                // Any location where the user has View_Journal enables the journal; a null or
                // empty result leaves it off.
                journal = (await dbService.GetLocationsForPermission("View_Journal"))?.Any() ?? false;
                toDoTasks = (await dbService.GetOrganizationConfig())?.HasToDoTasks ?? false;
            }
            catch (Exception e)
            {
                Log("ControlOverviewVM: " + e.Message, true);
            }
            // The flags are assigned and announced on the main thread, and only then are the
            // commands invalidated, so they read the new values.
            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                JournalEnabled = journal;
                ToDoTasksEnabled = toDoTasks;
                NotifyPropertyChanged(nameof(JournalEnabled));
                NotifyPropertyChanged(nameof(ToDoTasksEnabled));
                (ShowJournalCommand as Command)?.CanActionInvalid();
                (ShowToDoTasksCommand as Command)?.CanActionInvalid();
            });
        }

        /// <summary>
        /// Both texts are computed on each read, so raising their change makes the page fetch
        /// current values.
        /// </summary>
        public void RefreshModel()
        {
            NotifyPropertyChanged(nameof(LoggedInUserName));
            NotifyPropertyChanged(nameof(UserLastLoginDateTime));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
