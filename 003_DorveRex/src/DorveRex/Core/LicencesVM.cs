using System;
using Cyvimex;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex.Common.Video;
using System.Text.RegularExpressions;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using DorveRex.Core.LocalModel;



namespace DorveRex.Core
{

    public class LicencesVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of licences and licence products; also used by GetLicenceById when the list has
        /// not been loaded yet.
        /// </summary>
        IDBUserService dbService;
        /// <summary>
        /// Every licence from the database, inactive ones included, sorted by euro price; Licences
        /// holds only the active subset, and price matching runs over this full list.
        /// </summary>
        IList<LicenceModelLocalized> allLicences;
        IInAppPurchase inAppPurchase;
        /// <summary>
        /// Passed to the product lookup and written to the log; null is allowed and is logged as
        /// "null".
        /// </summary>
        Guid? profileId;
        ILogger logger;

        /// <summary>
        /// When true, selecting a licence without unlimited profiles is refused by
        /// SelectedLicenceIndex.
        /// </summary>
        public bool haveOtherSingleProfiles { get; set; } = false;

        public LicencesVM(IDBUserService dbService, IInAppPurchase inAppPurchase, Guid? profileId, ILogger extLogger = null)
        {
            this.inAppPurchase = inAppPurchase;
            ReadMoreLicenceCommand = new Command(_ => { MoreLicenceTextVisible = !MoreLicenceTextVisible; });
            _Licences = new List<LicenceModelLocalized>();
            this.dbService = dbService;
            this.profileId = profileId;
            // A caller-supplied logger wins; otherwise a sub-logger for licence events is created.
            this.logger = extLogger ?? Logger.Current.CreateSubLogger(EventLogName.Licences);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only after a non-null licence has been stored as the selection.
        /// </summary>
        public EventHandler<LicenceModelLocalized> LicenceSelected;
        /// <summary>
        /// Raised instead of changing the selection when a limited-profile licence is refused.
        /// </summary>
        public EventHandler<LicenceModelLocalized> LicenceNotSelectedLimitedProfiles;

        /// <summary>
        /// Set to false at the start of each RefreshAppStoreLicences call and to true once the
        /// store product request returns.
        /// </summary>
        public bool GetAppStoreProductsSucceeded { get; private set; }

        IList<LicenceModelLocalized> _Licences;
        public IList<LicenceModelLocalized> Licences
        {
            get { return _Licences; }
            set
            {
                // A reference comparison, so assigning a new list always notifies, even when its
                // content is the same.
                if (_Licences != value)
                {
                    _Licences = value;
                    NotifyPropertyChanged("Licences");
                    // LicenceTypes is computed from Licences and has no setter, so its change is
                    // raised here.
                    NotifyPropertyChanged(nameof(LicenceTypes));
                }
            }
        }

        public IEnumerable<string> LicenceTypes => Licences?.Select(l => l.Name).ToList();

        int _SelectedLicenceIndex = -1;
        public int SelectedLicenceIndex
        {
            get { return _SelectedLicenceIndex; }
            set
            {
                if (_SelectedLicenceIndex != value)
                {
                    // Out-of-range values such as -1 give null: the index is still stored, but no
                    // values are copied and LicenceSelected is not raised.
                    var licence = Licences.ElementAtOrDefault(value);

                    //Free and limited profiles. "trial" profiles are free
                    if (licence != null && !licence.UnlimitedNumberOfProfiles && haveOtherSingleProfiles)
                    {
                        LicenceNotSelectedLimitedProfiles?.Invoke(this, licence);
                        // The backing field is unchanged, yet the notification makes bound views
                        // re-read the old index and drop the rejected choice.
                        NotifyPropertyChanged("SelectedLicenceIndex");
                        return;
                    }

                    _SelectedLicenceIndex = value;
                    UpdateLicenceValues(licence);
                    NotifyPropertyChanged("SelectedLicenceIndex");

                    if (licence != null && LicenceSelected != null)
                        LicenceSelected(this, licence);
                }
            }
        }

        public LicenceModelLocalized DefaultFreeLicence { get; private set; }

        bool _MoreLicenceTextVisible;
        public bool MoreLicenceTextVisible
        {
            get { return _MoreLicenceTextVisible; }
            set
            {
                if (_MoreLicenceTextVisible != value)
                {
                    _MoreLicenceTextVisible = value;
                    NotifyPropertyChanged("MoreLicenceTextVisible");
                }
            }
        }

        public string LicencePhotosNumber { get; set; }
        public string LicenceVideoCallsNumber { get; set; }
        public string LicenceCarersNumber { get; set; }
        public bool LicenceReadMoreVisible { get; set; }
        public string LicencePriceValue { get; set; }
        public string LicenceSMSNotificationNumber { get; set; }
        public bool LicenceInfoCardsEnabled { get; set; }
        public bool LicenceGroupedEventsEnabled { get; set; }
        public bool HasEventDisplayOptions { get; set; }
        public bool HasEventsSharing { get; set; }
        public bool HasCarerChangesEventsStatus { get; set; }
        public bool HasGuestbook { get; set; }
        public bool HasGames { get; set; }
        public bool HasStreams { get; set; }
        public bool HasWeather { get; set; }

        public string TopText { get; set; }

        public bool UnlimitedNumberOfProfiles { get; set; }
        public string LicencePaymentInfo { get; set; }

        private bool _AskForHelpVisible;
        public bool AskForHelpVisible
        {
            get { return _AskForHelpVisible; }
            set
            {
                if (_AskForHelpVisible != value)
                {
                    _AskForHelpVisible = value;
                    NotifyPropertyChanged("AskForHelpVisible");
                    ((Command)SendSupportRequestCommand)?.CanActionInvalid();
                }
            }
        }

        public ICommand ReadMoreLicenceCommand { get; set; }
        public ICommand TermsOfUseLinkCommand { get; set; }
        public ICommand PrivacyPolicyLinkCommand { get; set; }
        public ICommand SendSupportRequestCommand { get; set; }


        private bool _ContactPayerVisible;
        public bool ContactPayerVisible
        {
            get { return _ContactPayerVisible; }
            set
            {
                if (_ContactPayerVisible != value)
                {
                    _ContactPayerVisible = value;
                    NotifyPropertyChanged("ContactPayerVisible");
                    ((Command)ShowPayerPageCommand)?.CanActionInvalid();
                }
            }
        }

        string _LicencePayerName;
        public string LicencePayerName
        {
            get { return _LicencePayerName; }
            set
            {
                if (_LicencePayerName != value)
                {
                    _LicencePayerName = value;
                    NotifyPropertyChanged("LicencePayerName");
                    ((Command)ShowPayerPageCommand)?.CanActionInvalid();
                }
            }
        }

        public ICommand ShowPayerPageCommand { get; set; }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async Task InitLicenceList(bool setFreeDefaultLicence)
        {
            try
            {
                var dbLicences = await dbService.GetLicences();

                // Sorting by price puts free licences (price 0) first, which the default-selection
                // index below depends on.
                allLicences = dbLicences.Select(l => new LicenceModelLocalized(l)).OrderBy(l => l.PriceInEuro).ToList<LicenceModelLocalized>();

                // The first active free licence is kept as the default and shown with the
                // localized "free" label.
                DefaultFreeLicence = allLicences.FirstOrDefault(l => l.ActiveLicence && l.PriceInEuro == 0);
                DefaultFreeLicence.LocalizedPrice = AppResources.FreeLicence;

                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    var freeLicenceIndex = -1;

                    // Only active licences are offered for selection.
                    Licences = allLicences.Where(l => l.ActiveLicence).ToList<LicenceModelLocalized>();

                    //Setting default licence to show before updating with app store values from async below
                    foreach (var l in Licences.Where(l => l.PriceInEuro == 0).ToList<LicenceModelLocalized>())
                    {
                        l.LocalizedPrice = AppResources.FreeLicence;
                        UpdateLicenceValues(l);
                        // Counts free licences from -1, ending at the index of the last free one;
                        // with two free licences first in the list it ends at 1.
                        freeLicenceIndex++;
                    }


                    // Setting default licence 
                    if (setFreeDefaultLicence && freeLicenceIndex >= 0 && Licences.ElementAtOrDefault(freeLicenceIndex) != null)
                    {
                        var freeLicence = Licences.FirstOrDefault(l => l.PriceInEuro == 0);

                        if (freeLicence != null)
                        {
                            // Goes through the setter, so the profile-limit check and the
                            // LicenceSelected event still apply.
                            SelectedLicenceIndex = freeLicenceIndex;
                        }
                    }
                });
            }
            catch (Exception e)
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.PleaseSwitchOnInternetConnection, 3000);
                throw e; // Either the UI or the Android/iOS version catches the exception
            }

        }

        public async Task RefreshAppStoreLicences()
        {
            // The loading indicator is hidden by the failure handlers and by the main-thread
            // price-matching step.
            Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading);


            if (logger == null)
            {
                logger = Logger.Current.CreateSubLogger(EventLogName.Licences);
            }

            logger.LogInfo("RefreshAppStoreLicences step 1, profileId: " + (profileId.HasValue ? profileId.ToString() : "null"));

            // Reloads the licence list so store prices are written onto freshly built objects.
            await InitLicenceList(false);

            GetAppStoreProductsSucceeded = false;
            string identity = null;

            try
            {
                logger.LogInfo("RefreshAppStoreLicences step 2: GetPaymentIdentityObject");
                identity = await inAppPurchase.GetPaymentIdentityObject();
            }
            catch (InAppPurchaseEception exc)
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                logger.LogInfo("GetPaymentIdentityObject failed, error: " + exc.Message);
                // The store's message is shown if present, otherwise a generic failure text; paid
                // prices then read as unknown before the exception is rethrown.
                await Dependentor.UserDialogs.GlobalInstance.AlertAsync(exc.Message ?? AppResources.Failed, null, AppResourcesDisplay._OK);
                SetPriceErrorText();
                throw exc;
            }

            if (identity != null || String.Empty == identity)
            {
                logger.LogInfo("RefreshAppStoreLicences step 3: Get cyvimex licence products");
                // Each licence product links a licence id to one or more store product ids.
                var licenceProducts = await dbService.GetProducts(identity, profileId);


                IEnumerable<InAppProduct> storeProducts;

                try
                {
                    logger.LogInfo("RefreshAppStoreLicences step 4: Get AppStore products");
                    // Every product id of every licence product is passed to the store in one
                    // request.
                    storeProducts = await inAppPurchase.RequestAvailableProducts(
                         licenceProducts.Select(lp => lp.ProductIds)
                    );
                    GetAppStoreProductsSucceeded = true;
                }
                catch (InAppPurchaseEception exc)
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    logger.LogInfo("Get AppStore products failed ex1, error: " + (exc.Message ?? "null"));
                    SetPriceErrorText();
                    await Dependentor.UserDialogs.GlobalInstance.AlertAsync(exc.Message ?? AppResources.Failed, null, AppResourcesDisplay._OK);
                    throw exc;
                }
                catch (Exception e)
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    logger.LogInfo("Get AppStore products failed ex2, error: " + (e.Message ?? "null"));
                    SetPriceErrorText();

                    if (Dependentor.Platform.GlobalInstance.IsIOS)
                        Dependentor.UserDialogs.GlobalInstance.ErrorToast("Could not connect to iTunes.", 4500);
                    else if (!Dependentor.Platform.GlobalInstance.IsWindows)
                        Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.CouldNotConnectToGooglePlay, 3000);
                    throw e;
                }

                logger.LogInfo($"RefreshAppStoreLicences step 5: Match licences with AppStore products, licenceProducts: {licenceProducts != null}, allLicences: {allLicences != null}");

                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();

                    if (licenceProducts != null && allLicences != null)
                    {
                        foreach (var licence in allLicences)
                        {
                            // Licences with no licence product, or none of whose product ids the
                            // store returned, fall back to a price derived from PriceInEuro.
                            var licenceProduct = licenceProducts.FirstOrDefault(lp => lp.LicenceId == licence.Id);

                            var licenceFilled = false;
                            if (licenceProduct != null)
                            {
                                // The first store product whose identifier appears in the
                                // licence's product ids wins; its identifier becomes the licence's
                                // ProductId.
                                var match = storeProducts.FirstOrDefault(pr => licenceProduct.ProductIds.Any(p => p == pr.ProductIdentifier));

                                if (match != null)
                                {
                                    licence.CurrencyName = match.PriceLocale;
                                    // Uses the store's Price when present and its PriceLocale
                                    // otherwise, formatted as a per-month text.
                                    licence.LocalizedPrice = string.Format(AppResources.CurrencyPerMonth, match.Price ?? match.PriceLocale);
                                    licence.ProductId = match.ProductIdentifier;
                                    licenceFilled = true;
                                }
                            }

                            if (!licenceFilled)
                            {
                                if (licence.PriceInEuro == 0)
                                    licence.LocalizedPrice = AppResources.FreeLicence;
                                else
                                    licence.LocalizedPrice = licence.PriceInEuro.ToString() + " EUR";
                            }
                        }

                        // Re-copies the selected licence's values so the shown price reflects the
                        // store price just written.
                        LicencesUpdated();
                    }

                    logger.LogInfo("RefreshAppStoreLicences step 6 match ends");
                });
            }
        }

        public void SetLicence(int licenceId)
        {
            // An unknown id falls back to index 0, the first and cheapest active licence; this
            // still goes through the selection checks.
            var licenceIndex = Licences.ToList().FindIndex(l => l.Id == licenceId);
            SelectedLicenceIndex = licenceIndex >= 0 ? licenceIndex : 0;
        }

        public string GetLicenceNameById(int id)
        {
            var licence = Licences.FirstOrDefault(l => l.Id == id);
            // Searches only the active licences; returns null if no active licence has that id.
            return licence?.Name;
        }

        public Task<LicenceModelLocalized> GetLicenceById(int licenceId)
        {
            // Uses the loaded list when present, so inactive licences can be found too.
            if (allLicences != null)
                return Task.FromResult(allLicences.FirstOrDefault(l => licenceId == l.Id));

            // Before InitLicenceList has run, the database call is waited on synchronously and its
            // result is wrapped in a new localized model.
            return Task.FromResult(new LicenceModelLocalized(dbService.GetLicences().Result.FirstOrDefault(l => licenceId == l.Id)));
        }

        /// <summary>
        /// Reapplies the current selection's values, for instance after store prices have changed;
        /// nothing happens while no valid index is selected.
        /// </summary>
        internal void LicencesUpdated()
        {
            UpdateLicenceValues(Licences.ElementAtOrDefault(SelectedLicenceIndex));
        }

        public void UpdateLicenceValues(LicenceModelLocalized licence)
        {
            if (licence != null)
            {
                LicencePriceValue = licence.LocalizedPrice;
                // A photo or SMS limit of 0 means unlimited, while video calls and carers use
                // separate unlimited flags.
                LicencePhotosNumber = licence.PhotosLimit == 0 ? AppResources._Unlimited : licence.PhotosLimit.ToString();
                LicenceVideoCallsNumber = licence.VideoCallsUnlimited ? AppResources._Unlimited : licence.VideoCallsLimit.ToString() + " " + AppResources.PerMonth;
                LicenceCarersNumber = licence.CarersUnlimited ? AppResources._Unlimited : licence.CarersLimit.ToString();
                LicenceSMSNotificationNumber = licence.SMSMonthlyLimit == 0 ? AppResources._Unlimited : licence.SMSMonthlyLimit.ToString() + " " + AppResources.PerMonth;
                LicenceInfoCardsEnabled = licence.InfoCards;
                HasGuestbook = licence.HasGuestbook;
                HasGames = licence.HasGames;
                HasStreams = licence.HasStreams;
                LicenceGroupedEventsEnabled = licence.GroupedEvents;
                HasEventsSharing = licence.HasEventsSharing;
                HasCarerChangesEventsStatus = licence.HasCarerChangesEventsStatus;
                HasEventDisplayOptions = licence.HasEventDisplayOptions;
                HasWeather = licence.HasWeather;
                UnlimitedNumberOfProfiles = licence.UnlimitedNumberOfProfiles;
                // Paid licences get subscription terms naming the app variant ("Display" or
                // "Connect" from configuration), the licence name and its price; free ones get the
                // shorter free-terms text.
                LicencePaymentInfo = licence.PriceInEuro > 0 ? string.Format(AppResources.SubscriptionTerms, Configuration.Current.DisplayOnly ? "Display" : "Connect", licence.Name, licence.LocalizedPrice) : string.Format(AppResources.SubscriptionTermsFree, licence.Name);


                // These plain properties do not notify when set, so all their changes are
                // announced here together on the main thread.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    NotifyPropertyChanged("LicencePriceValue");
                    NotifyPropertyChanged("LicencePhotosNumber");
                    NotifyPropertyChanged("LicenceVideoCallsNumber");
                    NotifyPropertyChanged("LicenceCarersNumber");
                    NotifyPropertyChanged("LicenceSMSNotificationNumber");
                    NotifyPropertyChanged("LicenceInfoCardsEnabled");
                    NotifyPropertyChanged("HasGuestbook");
                    NotifyPropertyChanged("HasGames");
                    NotifyPropertyChanged(nameof(HasStreams));
                    NotifyPropertyChanged("LicenceGroupedEventsEnabled");
                    NotifyPropertyChanged("HasEventsSharing");
                    NotifyPropertyChanged("HasCarerChangesEventsStatus");
                    NotifyPropertyChanged("HasEventDisplayOptions");
                    NotifyPropertyChanged("HasWeather");
                    NotifyPropertyChanged("UnlimitedNumberOfProfiles");
                    NotifyPropertyChanged(nameof(LicencePaymentInfo));
                });
            }
        }


        /// <summary>
        /// Marks every paid licence's price as unknown after a store failure, while free licences
        /// keep their label; no property change is raised, so views see it once a licence's values
        /// are copied again.
        /// </summary>
        void SetPriceErrorText()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                foreach (var l in allLicences)
                {
                    if (l.PriceInEuro > 0)
                    {
                        l.LocalizedPrice = AppResources.Unknown;
                    }
                }
            });
        }
    }
}
