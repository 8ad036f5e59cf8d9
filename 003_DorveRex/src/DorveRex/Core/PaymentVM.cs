/*
 * Backs a licence payment screen. RefreshModel loads the current profile and then the store
 * licences through LicencesVM, and srv_GetLicencesCompleted derives the pay and change-licence
 * flags from the profile's payment state and dates. ChangeLicence routes by the profile's payment
 * gateway and platform, either upgrading a Google Play subscription in place, asking the user to
 * cancel an existing store subscription, or cancelling on the server and then paying or switching
 * straight away. Pay stores the selected licence on the profile first, then buys the matching
 * store product. Outcomes reach the page through the public event fields: LicenceModified closes
 * the flow with true after a change and false otherwise.
 */
using DorveRex.Core.Utility;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Cyvimex;
using Cyvimex.Common.Video;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Interfaces;
using DorveRex.Core.LocalModel;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class PaymentVM : IModelRefresher, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by NotifyPropertyChanged, which srv_GetLicencesCompleted calls after setting
        /// the three flags.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds the licence list and the selected index that the pay and change paths read. It is
        /// created once in the constructor and reused on every refresh.
        /// </summary>
        public LicencesVM LicencesDataContext { get; private set; }

        /// <summary>
        /// Raised for each informational or confirming dialog. When the event args carry an
        /// OkAction, the page is expected to run it on OK, which is how CancelAndPay is reached
        /// from the dialogs.
        /// </summary>
        public EventHandler<ShowInfoDialogEventArgs> ShowInfoDialog;

        /// <summary>
        /// Receives a URL to open: terms of use, privacy policy, or a store subscription page.
        /// </summary>
        public EventHandler<string> OpenWebPageLink;

        /// <summary>
        /// Carries true when the licence or subscription changed and false on close or on a failed
        /// purchase.
        /// </summary>
        public EventHandler<bool> LicenceModified;

        /// <summary>
        /// Carries the exception message when loading the store licences fails.
        /// </summary>
        public EventHandler<string> LicencesRefreshFailed;

        /// <summary>
        /// Raised by ShowPayerPageCommand with the payer id and the current profile id.
        /// </summary>
        public EventHandler<EditCarerEventArgs> ShowPayerPage;

        /// <summary>
        /// Plain auto-properties that raise no change notification on set. The commands'
        /// can-execute predicates read PayBtnVisible and ChangeLicenceBtnEnabled.
        /// </summary>
        public bool PayBtnVisible { get; set; }

        public bool ChangeLicenceBtnEnabled { get; set; }

        public bool ChangeLicenceInfoVisible { get; set; }

        public ICommand ChangeLicenceCommand { get; set; }

        public ICommand PayTrialCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        private IDBSingleProfileService dbService;

        private ILogger logger;

        /// <summary>
        /// Null until the first successful RefreshModel. Most handlers below read it without a null
        /// check, so they rely on that load having happened.
        /// </summary>
        private ProfileModel profile;

        /// <summary>
        /// Set only after the store licences load successfully, so a failed load is retried on the
        /// next RefreshModel.
        /// </summary>
        private bool licencesLoaded = false;

        private IInAppPurchase inAppPurchase;

        public PaymentVM(IDBSingleProfileService dbService)
        {
            this.dbService = dbService;

            // A sub-logger for the licence page, used by the purchase steps to log each method
            // name as it runs.
            this.logger = Logger.Current.CreateSubLogger(EventLogName.LicencePage);

            // Each command's can-execute predicate reads the matching flag, which is why the flag
            // setters are followed by CanActionInvalid calls.
            ChangeLicenceCommand = new Command((p) => ChangeLicence(), p => ChangeLicenceBtnEnabled);

            PayTrialCommand = new Command((p) => Pay(), p => PayBtnVisible);

            CloseCommand = new Command((p) => LicenceModified?.Invoke(this, false));

            inAppPurchase = new InAppBilling();

            // The LicencesVM reports selection changes back through SelectedLicenceChanged, and
            // reports a licence that cannot be picked through LicenceNotSelectedLimitedProfiles.
            LicencesDataContext = new LicencesVM(dbService, inAppPurchase, dbService.ProfileId, logger)
            {
                haveOtherSingleProfiles = false,
                LicenceReadMoreVisible = false,
                TopText = AppResources.PayOrChangeYour,
                LicenceSelected = SelectedLicenceChanged,
                LicenceNotSelectedLimitedProfiles = LicenceNotSelectedLimitedProfiles,
                TermsOfUseLinkCommand = new Command((p) => OpenWebPageLink?.Invoke(this, Constants.TermsOfUseLink)),
                PrivacyPolicyLinkCommand = new Command((p) => OpenWebPageLink?.Invoke(this, Constants.PrivacyPolicyLink)),
                SendSupportRequestCommand = new Command((p) => UserDialogs.GlobalInstance.PromptDefaultAsync(AppResources.EnterDetailsOfLicenceSupportRequest, AppResources.PleaseAddAdditionalComment, AppResources.Send, AppResources.Cancel, "").ContinueWith(r =>
                {
                    // The prompt result is handled in a continuation. Whitespace-only text shows a
                    // failure toast without sending anything.
                    if (r.Result.Ok)
                    {
                        if (String.IsNullOrWhiteSpace(r.Result.Text))
                            UserDialogs.GlobalInstance.SystemToast(AppResources.FailedToSend);
                        else
                            dbService.SendLicenceSupportRequest(r.Result.Text).ContinueWith(result =>
                            {
                                UserDialogs.GlobalInstance.SystemToast(result.IsCompleted ? AppResources.SentSuccessfully : AppResources.FailedToSend);
                            });
                    }
                }), p => true),
                ShowPayerPageCommand = new Command((p) => ShowPayerPage?.Invoke(this, new EditCarerEventArgs() { CarerId = (profile?.LicencePayerId.Value).Value, ProfileId = dbService.ProfileId }), p => profile?.LicencePayerId != null),
            };
        }

        /// <summary>
        /// Shows the loading indicator, then fetches the profile. The continuation hops to the main
        /// thread before touching UI state.
        /// </summary>
        public void RefreshModel()
        {
            UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading);

            dbService.GetProfileAsync(dbService.ProfileId).ContinueWith(task =>
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.GlobalInstance.HideLoading();

                    // Replaces the profile on every successful call. The store licences and payer
                    // fields are set up only the first time, until licencesLoaded becomes true.
                    if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
                    {
                        this.profile = task.Result;
                        if (!licencesLoaded)
                        {
                            // The licence flags are derived later, in srv_GetLicencesCompleted,
                            // after the store products arrive.
                            LicencesDataContext.RefreshAppStoreLicences().ContinueWith(srv_GetLicencesCompleted);

                            LicencesDataContext.LicencePayerName = profile?.LicencePayerName;
                            // Contact payer is offered when someone else pays: payment set up, not
                            // the profile's own licence, and a payer id present. Ask for help is
                            // offered when payment is set up and the licence is the profile's own.
                            LicencesDataContext.ContactPayerVisible = profile?.IsPaymentSetup == true && profile?.OwnLicence == false && profile?.LicencePayerId != null;
                            LicencesDataContext.AskForHelpVisible = profile?.IsPaymentSetup == true && profile?.OwnLicence == true;

                        }
                    }
                    else
                    {
                        // A fetch that fails because the profile no longer exists dismisses the
                        // page. Any other failure, or a null result, only hides the loader.
                        var is404exception = task.Exception?.InnerExceptions?.Any(ex => ex is WebExceptionWithStatus wex && wex.ErrorData == ResponseErrorUserData.ProfileDoesNotExist) == true;
                        if (is404exception)
                        {
                            ApplicationController.viewLoader.DissmisCurrentPage();
                            UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Releases the in-app purchase object. It is also called internally after a purchase
        /// finishes and when the licence refresh fails.
        /// </summary>
        public void Uninit()
        {
            inAppPurchase.Uninit();
        }

        public async Task<LicenceModelLocalized> GetProfileLicence(int licenceId)
        {
            return await LicencesDataContext.GetLicenceById(licenceId);
        }

        /// <summary>
        /// Final step for both new purchases and Google Play upgrades. On success it records the
        /// payment on the server before raising LicenceModified(true); on failure it raises
        /// LicenceModified(false). In both cases the purchase object is released afterwards.
        /// </summary>
        private void SubscriptionPurchasedCompleted(Task<string> task)
        {
            logger.LogInfo(nameof(SubscriptionPurchasedCompleted));

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                UserDialogs.GlobalInstance.HideLoading();
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    UserDialogs.GlobalInstance.SuccessToast(AppResources.SubscriptionPlanUpdated + "\n" + AppResources.ItCanTakeFewMinutes, 3000);

                    // Awaited so that listeners of LicenceModified see the payment already
                    // recorded.
                    await dbService.SetPayment();

                    LicenceModified?.Invoke(this, true);
                }
                else
                {
                    Trace.WriteLine(task.Exception?.Message);
                    UserDialogs.GlobalInstance.ErrorToast(AppResources.FailedToUpdateSubscription, 3000);
                    LicenceModified?.Invoke(this, false);
                }

                inAppPurchase.Uninit();
            });
        }


        /// <summary>
        /// Tells LicencesVM whether the account has another profile, besides this one, that lacks
        /// unlimited profiles. The result is stored on the LicencesVM for its own selection rules.
        /// </summary>
        void srv_GetProfilesCompleted(Task<IEnumerable<ProfileModel>> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null && LicencesDataContext != null)
            {
                var haveOtherSingleProfiles =
                    task.Result.Any(p =>  //has other profile except the current
                        p.UnlimitedNumberOfProfiles == false && p.Id != profile.Id);

                LicencesDataContext.haveOtherSingleProfiles = haveOtherSingleProfiles;
            }
        }

        /// <summary>
        /// Runs on the main thread once the store licences refresh. Success selects the profile's
        /// current licence and derives the flags; failure applies fallbacks. In both cases the
        /// flags are announced and both commands are re-evaluated.
        /// </summary>
        void srv_GetLicencesCompleted(Task task)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    DateTime dtNow = DateTime.UtcNow;
                    if (profile.LicenceId != null)
                        LicencesDataContext.SetLicence(profile.LicenceId.Value);

                    licencesLoaded = true;

                    // Paying is offered when no payment is set up, or when the paid licence has
                    // already ended. For example, if IsPaymentSetup is true and LicenceEndDate was
                    // yesterday, the button shows; if LicenceEndDate is tomorrow, it is hidden.
                    PayBtnVisible = !(profile.IsPaymentSetup) || (profile.LicenceEndDate.HasValue && dtNow >= profile.LicenceEndDate);

                    // Changing is enabled only when a licence is selected, the selection differs
                    // from the current licence, and no trial has ended. A profile with no
                    // TrialEndDate passes the last test.
                    ChangeLicenceBtnEnabled = (LicencesDataContext.SelectedLicenceIndex >= 0) && LicencesDataContext.Licences.ElementAt(LicencesDataContext.SelectedLicenceIndex).Id != profile.LicenceId && (!profile.TrialEndDate.HasValue || dtNow < profile.TrialEndDate.Value);
                    ChangeLicenceInfoVisible = profile.IsPaymentSetup;

                    // The profile list is fetched only after a successful licence load; it feeds
                    // the other-profiles check in srv_GetProfilesCompleted.
                    dbService.GetProfilesAsync().ContinueWith(srv_GetProfilesCompleted);
                }
                else
                {
                    // Fallbacks: paying depends on whether the store products loaded, and changing
                    // is allowed only when no payment is set up.
                    PayBtnVisible = LicencesDataContext.GetAppStoreProductsSucceeded;
                    ChangeLicenceBtnEnabled = !(profile.IsPaymentSetup);

                    // Uninit and the failure event both run only when a handler is subscribed.
                    if (LicencesRefreshFailed != null)
                    {
                        Uninit(); //do not keep if refresh licences failed 
                        LicencesRefreshFailed(this, task.Exception?.Message);
                    }
                }

                NotifyPropertyChanged(nameof(PayBtnVisible), false);
                NotifyPropertyChanged(nameof(ChangeLicenceBtnEnabled), false);
                NotifyPropertyChanged(nameof(ChangeLicenceInfoVisible), false);

                (ChangeLicenceCommand as Command).CanActionInvalid();
                (PayTrialCommand as Command).CanActionInvalid();
            });
        }

        /// <summary>
        /// Requires a network connection, then obtains the payment identity before finalizing. When
        /// the identity step fails, the exception message is only traced.
        /// </summary>
        void BuySubscription()
        {
            logger.LogInfo(nameof(BuySubscription));

            if (Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                inAppPurchase.GetPaymentIdentityObject().ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        FinazlizeTransaction();
                    }
                    else
                    {
                        Trace.WriteLine(t.Exception?.Message);
                    }
                });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.GlobalInstance.HideLoading();
                    ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs() { Message = AppResourcesDisplay.NotConnectedToInternet, OkBtnText = AppResourcesDisplay._OK, Title = AppResourcesDisplay.LicenceSetup });
                });
            }
        }

        /// <summary>
        /// Looks up the licence by profile.LicenceId, which Pay has just set to the selected
        /// licence through SetProfileLicence. That makes the store purchase target the selected
        /// product.
        /// </summary>
        void FinazlizeTransaction()
        {
            logger.LogInfo(nameof(FinazlizeTransaction));

            LicencesDataContext.GetLicenceById(profile.LicenceId.Value).ContinueWith(t =>
            {
                var licence = t.Result;
                if (licence != null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The purchase is started from the main thread, and its result flows into
                        // SubscriptionPurchasedCompleted.
                        inAppPurchase.PurchaseProduct(dbService, profile.Id, licence.ProductId).ContinueWith(SubscriptionPurchasedCompleted);
                    });
                }
                else
                {
                    Trace.WriteLine(t.Exception?.Message);
                    UserDialogs.GlobalInstance.HideLoading();
                }
            });
        }

        /// <summary>
        /// Cancels the current payment on the server, then continues with the selected licence. A
        /// priced licence goes through Pay. A free licence, or no valid selection, goes through
        /// ChangeLicenceWithoutPayment, because ElementAtOrDefault yields null for an index of -1
        /// and null?.PriceInEuro &gt; 0 is false.
        /// </summary>
        void CancelAndPay()
        {
            logger.LogInfo(nameof(CancelAndPay));

            UserDialogs.GlobalInstance.ShowLoading(AppResources.Processing);

            dbService.CancelPayment().ContinueWith(task =>
            {
                UserDialogs.GlobalInstance.HideLoading();

                if (task.Status == TaskStatus.RanToCompletion)
                {
                    LicenceModelLocalized licence = LicencesDataContext.Licences.ElementAtOrDefault(LicencesDataContext.SelectedLicenceIndex);
                    if (licence?.PriceInEuro > 0)
                    {
                        Pay();
                    }
                    else
                    {
                        ChangeLicenceWithoutPayment();
                    }
                }
                else
                {
                    UserDialogs.GlobalInstance.ErrorToast(AppResources.ServerError, 3000);
                }
            });
        }

        /// <summary>
        /// Asks the user to cancel the subscription in the named store first. OK continues with
        /// CancelAndPay.
        /// </summary>
        void WaitForUserLicenceCancel(string StoreName)
        {
            ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
            {
                CancelText = AppResources.Cancel,
                Message = String.Format(AppResources.ToAvoidDoublePaymentPressOKOnly_, StoreName),
                Title = AppResources.PaymentSetup,
                OkBtnText = AppResourcesDisplay._OK,
                OkAction = () =>
                {
                    CancelAndPay();
                }
            });
        }

        /// <summary>
        /// Needs a connection. A profile with neither an end date nor a payment setup switches
        /// licence directly; otherwise the route depends on the gateway. Apple on iOS gets a
        /// confirmation dialog. Apple elsewhere, and Google Play off Android, get the
        /// wait-for-cancel dialog. Google Play on Android tries an in-place upgrade, and PayPal
        /// cancels and pays. Any other gateway type does nothing here.
        /// </summary>
        void ChangeLicence()
        {
            if (Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                if (profile.LicenceEndDate.HasValue || profile.IsPaymentSetup)
                {
                    if (profile.GatewayType == GatewayTypes.Apple && Dependentor.Platform.GlobalInstance.IsIOS)
                    {
                        ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
                        {
                            CancelText = AppResources.Cancel,
                            Message = AppResources.ToAvoidDoublePaymentMakeSure,
                            Title = AppResources.PaymentSetup,
                            OkBtnText = AppResourcesDisplay.Continue,
                            OkAction = CancelAndPay
                        });
                    }
                    else if (profile.GatewayType == GatewayTypes.Apple)
                    {
                        WaitForUserLicenceCancel("iTunes");
                    }
                    else if (profile.GatewayType == GatewayTypes.GooglePlay && Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                    {
                        // When payments are not allowed on the device, the user is sent to manage
                        // the subscription in Google Play instead.
                        if (inAppPurchase.AllowedToMakePayments())
                        {
                            inAppPurchase.GetProductPurchaseToken(dbService, profile.Id).ContinueWith(t =>
                            {
                                bool changeable = false;
                                string googlePlayToken = t.Result;
                                LicenceModelLocalized curLicence = null;

                                // An upgrade needs both a purchase token and a selected licence;
                                // if either is missing, changeable stays false and the flow falls
                                // back to DirectToGooglePlay.
                                if (googlePlayToken != null && LicencesDataContext.SelectedLicenceIndex >= 0)
                                {
                                    var subs = new MobileSubscriptions(profile.TrialEndDate, profile.LicenceEndDate, profile.LicenceStatus, DateTime.UtcNow, profile.LicenceId);
                                    // The current licence counts only if it is priced. When none
                                    // is found, the comparison passed to UpgradeProduct is a
                                    // lifted comparison with null and evaluates to false.
                                    curLicence = LicencesDataContext.Licences.FirstOrDefault(l => l.Id == profile.LicenceId && l.PriceInEuro > 0);
                                    var newLicence = LicencesDataContext.Licences.ElementAtOrDefault(LicencesDataContext.SelectedLicenceIndex);
                                    //for now don't check if available for upgrade. user might have google sub but still be marked as trial/terminated in database
                                    if (newLicence != null && newLicence.PriceInEuro > 0 && profile.LicenceId != newLicence.Id)
                                    {
                                        changeable = true;

                                        inAppPurchase.UpgradeProduct(dbService, profile.Id, googlePlayToken, newLicence.ProductId, newLicence.PriceInEuro > curLicence?.PriceInEuro).ContinueWith(upgradeTask =>
                                        {
                                            if (upgradeTask.Status == TaskStatus.RanToCompletion)
                                            {
                                                // Only a successful upgrade reaches
                                                // SubscriptionPurchasedCompleted. A failed upgrade
                                                // raises no event and shows no message from here.
                                                SubscriptionPurchasedCompleted(upgradeTask);
                                            }
                                            else
                                            {
                                            }
                                        });
                                    }
                                    else if (newLicence.PriceInEuro == 0 && subs.IsExpired)
                                    {
                                        changeable = true;
                                        CancelAndPay();
                                    }
                                }

                                if (!changeable)
                                {
                                    // The store link uses the current priced licence's product id,
                                    // or null when there is none.
                                    DirectToGooglePlay(curLicence?.ProductId);
                                }
                            });
                        }
                        else
                        {
                            DirectToGooglePlay();
                        }
                    }
                    else if (profile.GatewayType == GatewayTypes.GooglePlay)
                    {
                        WaitForUserLicenceCancel("Google Play");
                    }
                    else if (profile.GatewayType == GatewayTypes.Paypal)
                    {
                        CancelAndPay();
                    }
                }
                else
                {
                    ChangeLicenceWithoutPayment();
                }
            }
            else
            {
                ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs() { Title = AppResourcesDisplay.LicenceSetup, Message = AppResourcesDisplay.NotConnectedToInternet, OkBtnText = AppResourcesDisplay._OK });
            }
        }

        /// <summary>
        /// Saves the selected licence on the profile without any store purchase. On success it
        /// raises LicenceModified(true) and shows a confirmation; otherwise it shows a server error
        /// toast.
        /// </summary>
        private void ChangeLicenceWithoutPayment()
        {
            SetProfileLicence().ContinueWith(t =>
            {
                UserDialogs.GlobalInstance.HideLoading();
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        LicenceModified?.Invoke(this, true);
                        UserDialogs.GlobalInstance.SuccessToast(AppResources.LicenceChanged, 3000);
                    });
                }
                else
                {
                    UserDialogs.GlobalInstance.ErrorToast(AppResources.ServerError, 3000);
                }
            });
        }

        /// <summary>
        /// Asks the user to cancel the original Google Play subscription. On OK it opens the store
        /// subscription page for the product and then shows the wait-for-cancel dialog, whose OK
        /// leads to CancelAndPay.
        /// </summary>
        void DirectToGooglePlay(string productId = null)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
                {
                    CancelText = AppResources.Cancel,
                    Message = String.Format(AppResources.YouNeedToCancelYourOriginalSubscriptionOn_, "Google Play"),
                    Title = AppResources.PaymentSetup,
                    OkBtnText = AppResourcesDisplay._OK,
                    OkAction = () =>
                    {
                        OpenWebPageLink?.Invoke(this, InAppBilling.GenerateAppStoreSubscriptionLink(GatewayTypes.GooglePlay, productId));
                        WaitForUserLicenceCancel("Google Play");
                    }
                });
            });
        }

        /// <summary>
        /// Saves the selected licence on the profile before buying, because FinazlizeTransaction
        /// reads the licence back from profile.LicenceId. The purchase starts only when the device
        /// allows payments.
        /// </summary>
        void Pay()
        {
            if (Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                UserDialogs.GlobalInstance.ShowLoading(AppResources.Processing);

                SetProfileLicence().ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        if (inAppPurchase.AllowedToMakePayments())
                        {
                            BuySubscription();
                        }
                    }
                    else
                    {
                        UserDialogs.GlobalInstance.HideLoading();
                        UserDialogs.GlobalInstance.ErrorToast(AppResources.ServerError, 3000);
                    }
                });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs() { Title = AppResources.PaymentSetup, Message = AppResourcesDisplay.NotConnectedToInternet, OkBtnText = AppResourcesDisplay._OK });
                });
            }
        }

        /// <summary>
        /// Updates the profile on the server only when the selected licence differs from the
        /// current one. Both early results are already-completed tasks, so callers that test only
        /// Status == RanToCompletion continue in either case.
        /// </summary>
        private Task SetProfileLicence()
        {
            if (LicencesDataContext.SelectedLicenceIndex >= 0)
            {
                LicenceModelLocalized licence = LicencesDataContext.Licences.ElementAtOrDefault(LicencesDataContext.SelectedLicenceIndex);
                if (licence != null && profile.LicenceId != licence.Id)
                {
                    profile.LicenceId = licence.Id;
                    return dbService.UpdateProfile(profile);
                }
                return Task.FromResult(true);
            }
            else
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Only shows a dialog saying a single profile is allowed on the limited licence; the
        /// selection itself is not changed here.
        /// </summary>
        private void LicenceNotSelectedLimitedProfiles(object sender, LicenceModelLocalized licence)
        {
            ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
            {
                Title = AppResourcesDisplay.LicenceSetup,
                Message = AppResources.YouCanHaveOneProfleWithLite,
                OkBtnText = AppResourcesDisplay._OK
            });
        }

        /// <summary>
        /// Ignored until a profile has been loaded. For example, with no payment set up, store
        /// products loaded, no trial, and a newly selected licence priced at 5 that differs from
        /// the current one: changing is false because none of the trial, free, or active-paid
        /// conditions hold, while paying is true because the licence is priced and no payment is
        /// set up.
        /// </summary>
        private void SelectedLicenceChanged(object sender, LicenceModelLocalized licence)
        {
            if (profile != null)
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    DateTime dtNow = DateTime.UtcNow;

                    ChangeLicenceBtnEnabled =
                       (LicencesDataContext.GetAppStoreProductsSucceeded || !(profile.IsPaymentSetup)) &&
                       profile.LicenceId != licence.Id && ((profile.TrialEndDate.HasValue && dtNow < profile.TrialEndDate.Value) ||
                                licence.PriceInEuro == 0 || (profile.IsPaymentSetup && profile.LicenceEndDate.HasValue && dtNow < profile.LicenceEndDate));
                    PayBtnVisible = licence.PriceInEuro > 0 && LicencesDataContext.GetAppStoreProductsSucceeded && (
                                        (profile.IsPaymentSetup && profile.LicenceEndDate.HasValue && dtNow >= profile.LicenceEndDate) ||
                                        !profile.IsPaymentSetup);

                    (PayTrialCommand as Command).CanActionInvalid();
                    (ChangeLicenceCommand as Command).CanActionInvalid();
                });
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name. The modelModified argument does not affect
        /// what is raised.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName, bool modelModified = true)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
