/*
 * Base view model for a user info screen. It may start loading a profile when created, and it lets
 * the user go back through CancelCommand, which raises InfoScreenBackPressed.
 */
using Cyvimex;
using DorveRex.Core.LocalModel;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorveRex.Core
{


    public class UserInfoVM : INotifyPropertyChanged
    {
        public string PageTitle { get; set; }
        public EventHandler InfoScreenBackPressed;
        protected Guid? profileId = null;

        public UserInfoVM(IDBUserService dbService, Guid? profileId)
        {
            this.profileId = profileId;
            // With a null id no load starts. Otherwise ContinueWith passes the finished task to
            // srv_GetProfileAsyncCompleted whether the load succeeded or failed.
            if (profileId != null)
                dbService.GetProfileAsync((Guid)profileId).ContinueWith(srv_GetProfileAsyncCompleted);

            CancelCommand = new Command(p =>
            {
                InfoScreenBackPressed?.Invoke(this, EventArgs.Empty);
            });
        }

        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Empty here; an override is where the profile from the finished task gets used.
        /// </summary>
        protected virtual void srv_GetProfileAsyncCompleted(Task<ProfileModel> task)
        {

        }

        #region - INPC Methods -
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
