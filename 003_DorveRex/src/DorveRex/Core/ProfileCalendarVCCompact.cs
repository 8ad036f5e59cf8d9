/*
 * Drives a profile's calendar page. It builds a ProfileCalendarVM, binds it to a compact calendar
 * page and pushes that page, then answers the model's requests by opening event, message,
 * info-card, task, bulk-cancel and alert screens. Once navigation finishes, it either opens the
 * event a notification points to (after the model reports its events loaded) or starts a quick-add
 * flow. Page appearing and disappearing add and remove the data-changed refresh and stop the
 * model's refresh timer. The goingBack flag is shared by the cancel command, the info screen and
 * PageAppearing, and keeps one back action from dismissing more than one page.
 */
using Cyvimex;
using Cyvimex.Core;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core
{
    public class ProfileCalendarVCCompact : ProfileToolbarCommandsVC<IDBMultiProfileService>, IPageStateListener
    {
        protected ProfileCalendarVM profileCalendarModel;
        /// <summary>
        /// Kept so OnEventsLoaded, which runs later on the main thread, can look up the event the
        /// notification refers to.
        /// </summary>
        protected NotificationContract notification;

        /// <summary>
        /// Is reponsible from holding a flag that indicates if the user is already on his way
        /// to the back page.
        /// </summary>
        private bool goingBack = false;

        public ProfileCalendarVCCompact(IViewLoader viewLoader, IDBMultiProfileService dbService)
            : base(viewLoader, dbService)
        {

        }

        public void InitializeScreen(Profile profile, NotificationContract notificationToShow = null, QuickAddActionType? quickAddAction = null)
        {
            notification = notificationToShow;
            profileCalendarModel = new ProfileCalendarVM(dbService, profile);

            // A notification moves the listing to its own day, so the list that loads can contain
            // its event; a notification at 14:30 sets ListingDate to midnight of that day.
            if (notificationToShow != null)
            {
                profileCalendarModel.ListingDate = notificationToShow.Time.Date;
            }

            RegisterForScreenEvents(profileCalendarModel);

            INotifyPageStateChanged page = viewLoader.CreateProfileCalendarPageCompact();
            // Handlers are attached before navigation, so the first Appearing already subscribes
            // to data changes and refreshes the model.
            page.Appearing += PageAppearing;
            page.Disappearing += PageDisappearing;
            viewLoader.BindModel(page, profileCalendarModel);

            // The continuation is not on the UI thread, hence the hop to the main thread before
            // touching the model or opening screens.
            viewLoader.NavigateTo(page).ContinueWith((t) =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // A notification takes priority, so quickAddAction is ignored when both are
                    // given; only EventsLoaded raised after this point opens the event.
                    if (notificationToShow != null)
                    {
                        profileCalendarModel.EventsLoaded += OnEventsLoaded;
                    }
                    else if (quickAddAction != null)
                    {
                        HandleQuickAddAction(quickAddAction.Value);
                    }
                });
            });
        }

        protected void OnEventsLoaded(object sender, EventArgs e)
        {
            // Unsubscribing first makes this run once; later reloads from PageAppearing or data
            // changes do not reopen the event.
            profileCalendarModel.EventsLoaded -= OnEventsLoaded;

            if (notification != null)
            {
                // The match is by schedule id; if no loaded event has that id, nothing opens.
                var evM = profileCalendarModel.Events.FirstOrDefault(x => x.ID == notification.EventScheduleId);
                if (evM != null)
                    profileCalendarModel.EventClickedCommand?.Execute(evM);
            }
        }

        protected void HandleQuickAddAction(QuickAddActionType quickAddAction)
        {
            // Only the two event kinds are handled; any other quick-add action does nothing on
            // this screen.
            if (quickAddAction == QuickAddActionType.AddEvent || quickAddAction == QuickAddActionType.AddCallEvent)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
                {
                    // The selector starts from the calendar's profile, and a null result opens
                    // nothing. AddCallEvent yields a new event of type Call; AddEvent yields one
                    // of type Event.
                    var profile = await Dependentor.InteractiveProfileSelector.GlobalInstance.SelectProfile(profileCalendarModel.Profile);
                    if (profile != null)
                    {
                        ShowEventDetailedScreen(new SingleProfileEventArgs<Cyvimex.Core.EventVM>
                        {
                            Profile = profile,
                            Parameter = new Cyvimex.Core.EventVM
                            {
                                ForProfile = profile,
                                EventType = quickAddAction == QuickAddActionType.AddCallEvent ? EventTypes.Call : EventTypes.Event
                            }
                        });
                    }
                });
            }
        }

        protected void RegisterForScreenEvents(ProfileCalendarVM model)
        {
            model.ShowEventDetails += ShowEventDetailedScreen;
            model.ShowMessagesDetails += ShowMessageDetailedScreen;
            model.InfoScreen += ShowInfoScreen;

            // Back first closes an open popup without leaving. Otherwise it dismisses the page
            // once: goingBack makes later taps do nothing and disables the command until
            // PageAppearing or ShowInfoScreen clears it.
            model.CancelCommand = new Command((p) =>
            {
                if (profileCalendarModel.PopupVisible)
                    profileCalendarModel.PopupVisible = false;
                else if (goingBack == false)
                {
                    goingBack = true;
                    viewLoader.DissmisCurrentPage();
                }
            }
            , (p) => goingBack == false);

            model.ShowInfoCard += ShowInfoCardScreen;
            model.ShowEventTasks += Model_ShowEventTasks;
            model.ShowConnectToInternetAlert += ShowConnectToInternetAlert;
            model.ShowThereAreIncompleteTasksAlert += ShowThereAreIncompleteTasksAlert;
            model.OnShowBulkCancelView += ShowBulkCancelView;
        }

        private void ShowBulkCancelView(SingleProfileEventArgs<IEnumerable<ViewModels.HelperModels.ProfileEventInfoBaseListVM>> e)
        {
            var ctrl = new ViewControllers.Common.EventBulkStatusChangeVC(viewLoader);
            // The database is chosen by the profile's DefaultSingleProfile, while the profile id
            // and name are passed on separately with the selected items.
            ctrl.InitializeScreen(dbService.SelectProfile(e.Profile.DefaultSingleProfile), e.Profile.Id, e.Profile.Name, e.Parameter);
        }

        protected void ShowConnectToInternetAlert(object sender, EventArgs e)
        {
            viewLoader.ShowAlertDialog(AppResources.Events, AppResources.YouAreOffline + ". " + AppResources.ConnectToInternet, AppResourcesDisplay._OK);
        }

        protected void ShowThereAreIncompleteTasksAlert(object sender, EventArgs e)
        {
            viewLoader.ShowAlertDialog(AppResources.Events, AppResources.YouCannotMarkThisEventAsDoneThereAreIncompleteTasks, AppResourcesDisplay._OK);
        }

        private void Model_ShowEventTasks(object sender, EventVMList e)
        {
            var screen = new EventTasksVC(viewLoader, dbService.SelectProfile(e.ForProfile));
            // The profile id comes from the event's own profile and falls back to the calendar's
            // profile when the event has none.
            screen.InitializeScreen(e, e.ForProfile?.ID.SingleId ?? profileCalendarModel.Profile?.ID?.SingleId);
        }

        private void ShowInfoCardScreen(object sender, WithProfileId<Guid> card)
        {
            // Requests that arrive while a navigation is in progress are dropped, so a double tap
            // cannot push two pages.
            if (viewLoader.Navigating)
                return;

            InfoCardViewVC screen = new InfoCardViewVC(viewLoader, dbService.SelectProfile(card.ForProfileId));
            screen.InitializeScreen(card.Item);
        }

        protected void ShowInfoScreen(object sender, EventArgs e)
        {
            // The info page is bound to the same model and so to the same CancelCommand; goingBack
            // is cleared to keep that command enabled there.
            goingBack = false;
            var view = viewLoader.CreateProfileCalendarInfoView();
            var wrappedInfoView = viewLoader.EnvelopeViewInPage(view, false);
            viewLoader.BindModel(wrappedInfoView, profileCalendarModel);
            viewLoader.NavigateTo(wrappedInfoView);
        }

        protected void ShowEventDetailedScreen(object sender, SingleProfileEventArgs<Cyvimex.Core.EventVM> e)
        {
            ShowEventDetailedScreen(e);
        }

        protected void ShowEventDetailedScreen(SingleProfileEventArgs<Cyvimex.Core.EventVM> e)
        {
            if (viewLoader.Navigating || profileCalendarModel.Profile == null)
                return;

            // A read-only event needs a separate ad-hoc login when the configuration is
            // display-only, the device user is active and the model has no ad-hoc connection yet.
            // Every other case opens the editor at once, with the ad-hoc service if one is set.
            if (e.Parameter.Readonly && Configuration.Current.DisplayOnly && (dbService as IDBUserService).UsingDeviceUser &&
               (profileCalendarModel == null || !profileCalendarModel.IsAdHocDBConnectionAvailable))
            {
                AdHocLogin(e);
            }
            else
            {
                NavigateToEditEventScreen(e, profileCalendarModel?.AdHocDBService);
            }
        }

        private void NavigateToEditEventScreen(SingleProfileEventArgs<Cyvimex.Core.EventVM> e, IDBMultiProfileService dbService = null)
        {
            // A null service falls back to this controller's service, and the chosen one is
            // narrowed to the event's profile id before the editor is built.
            var prDB = (dbService ?? this.dbService as IDBUserService).SelectProfile(e.Profile.Id);
            EventDetailsVCCompact screen = new EventDetailsVCCompact(viewLoader, prDB);
            screen.InitializeScreen(e.Profile, e.Parameter, profileCalendarModel.ListingDate, prDB);
        }

        private void AdHocLogin(SingleProfileEventArgs<Cyvimex.Core.EventVM> e)
        {
            // When offline, no login is attempted and a toast asking to connect shows for 3000 ms.
            if (!Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                Dependentor.UserDialogs.GlobalInstance.InfoToast(AppResources.ConnectToInternet, 3000);
            }
            else
            {
                // The handlers below capture loginPage as a variable, so they remove the page that
                // InitializeScreen returns even though it is assigned after they are attached.
                object loginPage = null;
                var vc = new ProfileAdHocLoginVC(viewLoader, dbService.SelectProfile(e.Profile));
                vc.OnLoginCompleted += (object s, IDBMultiProfileService p) =>
                {
                    if (p != null)
                    {
                        // A successful login stores the connection on the model for this
                        // controller's profile, so later read-only events skip the login and go
                        // straight to the editor.
                        profileCalendarModel?.SetAdHocDBConnection(p.SelectProfile(dbService.ProfileID));
                        Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                        {
                            // The editor is pushed first, and then the login page is removed from
                            // the stack.
                            NavigateToEditEventScreen(e, p);
                            viewLoader.RemovePage(loginPage);
                        });
                    }
                };
                vc.OnLoginCancelled += (object s, EventArgs p) =>
                {
                    viewLoader.RemovePage(loginPage);
                };
                loginPage = vc.InitializeScreen(e.Profile, false, false);
            }
        }

        protected void ShowMessageDetailedScreen(object sender, SingleProfileEventArgs<MessageVM> e)
        {
            if (viewLoader.Navigating || profileCalendarModel.Profile == null)
                return;

            MessageDetailsVCCompact screen = new MessageDetailsVCCompact(viewLoader, dbService.SelectProfile(e.Profile.Id));
            screen.InitializeScreen(e.Profile, e.Parameter, profileCalendarModel.ListingDate);
        }

        /// <summary>
        /// This subscribes on every appearance and PageDisappearing removes the same handler, so
        /// the pair must stay balanced to avoid duplicate refreshes. Refreshing here also picks up
        /// changes made on pages pushed on top.
        /// </summary>
        public virtual void PageAppearing(object sender, EventArgs args)
        {
            (dbService as IDBUserService).DataHasChanged += OnDataHasChanged;

            profileCalendarModel.RefreshModel();

            // Clearing goingBack re-enables back when the user returns from a pushed page.
            goingBack = false;
        }

        public virtual void PageDisappearing(object sender, EventArgs args)
        {
            (dbService as IDBUserService).DataHasChanged -= OnDataHasChanged;

            // Stopping the refresh timer keeps the model from refreshing while another page covers
            // this one.
            CancelPendingTimers();
        }

        private void OnDataHasChanged(object sender, EventArgs arg)
        {
            profileCalendarModel.RefreshModel();
        }

        public void CancelPendingTimers()
        {
            // The null check lets this run before InitializeScreen has created the model.
            if (profileCalendarModel != null)
                profileCalendarModel.CancelRefreshTimer();
        }
    }
}
