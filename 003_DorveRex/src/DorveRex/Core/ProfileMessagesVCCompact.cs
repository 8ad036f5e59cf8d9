/*
 * Drives a profile's messages page. It builds a MessagesVM for the profile, binds it to a compact
 * messages page and pushes it, then answers the model's requests by opening event details, message
 * details or an info page. After navigation, an AddNote quick-add action opens a new note for a
 * profile the user chooses. Appearing and disappearing add and remove the data-changed refresh,
 * and goingBack keeps the back command from dismissing more than once.
 */
using Cyvimex;
using Cyvimex.Core;
using System;

namespace DorveRex.Core
{
    public class ProfileMessagesVCCompact : ProfileToolbarCommandsVC<IDBMultiProfileService>, IPageStateListener
    {
        protected MessagesVM messagesModel;

        protected Profile profile;

        /// <summary>
        /// Is reponsible from holding a flag that indicates if the user is already on his way
        /// to the back page.
        /// </summary>
        private bool goingBack = false;

        public ProfileMessagesVCCompact(IViewLoader viewLoader, IDBMultiProfileService dbService)
            : base(viewLoader, dbService)
        {

        }

        public void InitializeScreen(Profile profile, QuickAddActionType? quickAddAction = null)
        {
            this.profile = profile;
            messagesModel = new MessagesVM(dbService, profile);

            RegisterForScreenEvents(messagesModel);

            INotifyPageStateChanged page = viewLoader.CreateProfileMessagesPageCompact();
            page.Appearing += PageAppearing;
            page.Disappearing += PageDisappearing;
            viewLoader.BindModel(page, messagesModel);

            // The continuation runs after navigation finishes, off the UI thread;
            // HandleQuickAddAction switches to the main thread itself before showing any UI.
            viewLoader.NavigateTo(page).ContinueWith((t) =>
            {
                if (quickAddAction != null)
                {
                    HandleQuickAddAction(quickAddAction.Value);
                }
            });
        }

        protected void HandleQuickAddAction(QuickAddActionType quickAddAction)
        {
            // Only AddNote applies to this screen; any other action does nothing.
            if (quickAddAction == QuickAddActionType.AddNote)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
                {
                    // A null profile from the selector opens nothing; otherwise a blank MessageVM
                    // for that profile opens in the details screen as a new note.
                    var profile = await Dependentor.InteractiveProfileSelector.GlobalInstance.SelectProfile(messagesModel.Profile);
                    if (profile != null)
                    {
                        ShowMessageDetailedScreen(this, new SingleProfileEventArgs<MessageVM>
                        {
                            Profile = profile,
                            Parameter = new MessageVM
                            {
                                ForProfile = profile,
                            }
                        });
                    }
                });
            }
        }

        protected void RegisterForScreenEvents(MessagesVM model)
        {
            model.ShowEventDetails += ShowEventDetailedScreen;
            model.ShowMessagesDetails += ShowMessageDetailedScreen;
            model.InfoScreen += ShowInfoScreen;

            // The page is dismissed once. canExecute turns false while goingBack is set, and
            // PageAppearing or ShowInfoScreen clear it again.
            model.CancelCommand = new Command((p) =>
            {
                if (goingBack == false)
                {
                    goingBack = true;
                    viewLoader.DissmisCurrentPage();
                }
            }
            , (p) => goingBack == false);
        }

        /// <summary>
        /// Removes exactly the three handlers that RegisterForScreenEvents adds; the CancelCommand
        /// it installed stays in place.
        /// </summary>
        protected void UnregisterForScreenEvents(MessagesVM model)
        {
            model.ShowEventDetails -= ShowEventDetailedScreen;
            model.ShowMessagesDetails -= ShowMessageDetailedScreen;
            model.InfoScreen -= ShowInfoScreen;
        }

        protected void ShowEventDetailedScreen(object sender, SingleProfileEventArgs<Cyvimex.Core.EventVM> e)
        {
            // Requests during a navigation are ignored, so a double tap cannot push two detail
            // pages.
            if (viewLoader.Navigating)
                return;

            EventDetailsVCCompact screen = new EventDetailsVCCompact(viewLoader, dbService.SelectProfile(e.Profile.Id));
            // ListingDate passes on the day the messages list currently shows.
            screen.InitializeScreen(e.Profile, e.Parameter, messagesModel.ListingDate);
        }

        protected void ShowMessageDetailedScreen(object sender, SingleProfileEventArgs<MessageVM> e)
        {
            // Same navigation guard as for events.
            if (viewLoader.Navigating)
                return;

            MessageDetailsVCCompact screen = new MessageDetailsVCCompact(viewLoader, dbService.SelectProfile(e.Profile.Id));
            screen.InitializeScreen(e.Profile, e.Parameter, messagesModel.ListingDate);
        }

        /// <summary>
        /// Each appearance subscribes and refreshes, and PageDisappearing removes the same handler,
        /// so changes made on pushed pages show up on return without handlers piling up.
        /// </summary>
        public virtual void PageAppearing(object sender, EventArgs args)
        {
            (dbService as IDBUserService).DataHasChanged += OnDataHasChanged;

            messagesModel.RefreshModel();

            goingBack = false;
        }

        public virtual void PageDisappearing(object sender, EventArgs args)
        {
            (dbService as IDBUserService).DataHasChanged -= OnDataHasChanged;
        }

        private void OnDataHasChanged(object sender, EventArgs arg)
        {
            messagesModel.RefreshModel();
        }

        protected void ShowInfoScreen(object sender, EventArgs e)
        {
            // The info page is bound to the same model and its CancelCommand, so goingBack is
            // cleared to keep that command enabled there.
            goingBack = false;
            var view = viewLoader.CreateProfileMessagesInfoView();
            var wrappedInfoView = viewLoader.EnvelopeViewInPage(view, false);
            viewLoader.BindModel(wrappedInfoView, messagesModel);
            viewLoader.NavigateTo(wrappedInfoView);
        }

        protected void CloseInfoScreen(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
        }
    }
}
