using System;
using System.ComponentModel;
using System.Windows.Input;

namespace DorveRex.Core
{
    internal class AboutCyvimexVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Receives (link, page title) from the three link commands; while no handler is assigned,
        /// those commands do nothing.
        /// </summary>
        public Action<string, string> WebpageLinkClicked;
        private readonly Guid userId;

        public AboutCyvimexVM(Guid userId)
        {
            WebPageLinkCommand = new Cyvimex.Command(p =>
            {
                WebpageLinkClicked?.Invoke(Constants.CyvimexHomePageLink, AppResources.About);
            });
            UpdateLinkCommand = new Cyvimex.Command(p =>
            {
                // DirectToAppStore is queued onto the main thread instead of running on the thread
                // that executed the command.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    Dependentor.AppStore.GlobalInstance.DirectToAppStore();
                });
            });
            TermsOfUseLinkCommand = new Cyvimex.Command(p => WebpageLinkClicked?.Invoke(Constants.TermsOfUseLink, AppResources.TermsOfUse));

            PrivacyPolicyLinkCommand = new Cyvimex.Command(p => WebpageLinkClicked?.Invoke(Constants.PrivacyPolicyLink, AppResources.PrivacyPolicy));
            this.userId = userId;
        }

        #region BINDING

        /// <summary>
        /// Queried anew on every read; the version is not cached.
        /// </summary>
        public string AppVersion => Dependentor.ApplicationInfo.Create().GetVersion();

        public string VersionNoLink
        {
            get
            {
                // The obsolete-since value comes from the display-only setting when DisplayOnly is
                // set, otherwise from the normal one. With no value the label ends in the
                // up-to-date note. With a value it ends in the update note only under DisplayMDM,
                // and otherwise VersionLink carries that note, so the two labels never both show
                // it.
                return AppResources.CyvimexAppVersion + (((Configuration.Current.DisplayOnly ? Configuration.Current.ObsoleteDisplayVersionSince : Configuration.Current.ObsoleteVersionSince)).HasValue
                    ? Configuration.Current.DisplayMDM ? " (" + AppResources.UpdateAvailable + ")" : string.Empty
                    : " (" + AppResources.UpToDate + ")");
            }
        }

        public string VersionLink
        {
            get
            {
                // Example: DisplayMDM false with an obsolete value present gives " (" +
                // UpdateAvailable + ")"; DisplayMDM true always gives an empty string.
                return Configuration.Current.DisplayMDM ? string.Empty :
                    ((Configuration.Current.DisplayOnly ? Configuration.Current.ObsoleteDisplayVersionSince : Configuration.Current.ObsoleteVersionSince)).HasValue
                    ? " (" + AppResources.UpdateAvailable + ")"
                    : string.Empty;
            }
        }

        public string CyvimexCopyrightLabel => string.Format(AppResources.CyvimexCopyright, "© ", DateTime.Now.Date.ToString("yyyy"));

        public ICommand WebPageLinkCommand { get; set; }
        public ICommand UpdateLinkCommand { get; set; }
        public ICommand TermsOfUseLinkCommand { get; set; }
        public ICommand PrivacyPolicyLinkCommand { get; set; }

        #endregion

        public Cyvimex.Command CancelCommand { get; set; }

        public string SystemMessageText { get; set; }


        public bool SystemMessageBannerVisible
        {
            get
            {
                // No system message means no banner; a user with no entry yet sees it by default,
                // otherwise their stored choice wins.
                return Configuration.Current.SystemMessage != null ?
                    Configuration.Current.SystemMessage.ShowBanner.ContainsKey(userId) ? Configuration.Current.SystemMessage.ShowBanner[userId] : true : false;
            }
            set
            {
                // Without a system message the value is dropped and no change is raised.
                if (Configuration.Current.SystemMessage != null)
                {
                    if (Configuration.Current.SystemMessage.ShowBanner.ContainsKey(userId))
                    {
                        Configuration.Current.SystemMessage.ShowBanner[userId] = value;
                    }
                    else
                    {
                        Configuration.Current.SystemMessage.ShowBanner.Add(userId, value);
                    }
                    // Assigns the message back through Configuration.Current after the in-place
                    // dictionary edit, which on its own does not go through that member.
                    Configuration.Current.SystemMessage = Configuration.Current.SystemMessage;
                    NotifyPropertyChanged("SystemMessageBannerVisible");
                }

            }
        }


        protected void NotifyPropertyChanged(string propertyName, bool modelModified = true)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

    }
}
