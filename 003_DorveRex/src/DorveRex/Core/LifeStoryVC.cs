/*
 * Opens the life story page for a single profile and wires its cancel commands, its section
 * navigation and phone dialing. The cancelling and cancellingSections flags on the view model make
 * each cancel act once; OnGotoSectionClicked clears them again. CloseLifeStoryModule cancels
 * pending popups, detaches the dial handler and pops back to mainPage. Subclasses swap the page
 * and title through LoadScreen and OnAppearing.
 */
using System;
using System.Threading;
using Cyvimex;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class LifeStoryVC : ProfileToolbarCommandsVC<IDBSingleProfileService>
    {
        protected bool writeAccess;
        protected LifeStoryVM viewModel;
        protected object mainPage;
        /// <summary>
        /// Cancelled and cleared by DismissPopups when the module closes.
        /// </summary>
        protected CancellationTokenSource deleteEntryTokenSource;

        protected readonly Interfaces.ILogger logger;

        public LifeStoryVC(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {
            logger = Utility.Logger.Current.CreateSubLogger();
        }

        /// <summary>
        /// When sections are not shown in a popup, they open as a separate page, and choosing one
        /// dismisses that page.
        /// </summary>
        public void InitializeScreen(SingleProfile profile, bool showSectionInpopup = true)
        {
            viewModel = new LifeStoryVM(profile, dbService, false);

            if (!showSectionInpopup)
            {
                viewModel.GotoSectionClicked += OnGotoSectionClicked;
                viewModel.SectionSelected += (object sender, EventArgs e) =>
                {
                    viewLoader.DissmisCurrentPage();
                };
            }

            // With the section list visible, cancel closes only the sections. Otherwise the flag
            // is set before closing, so the predicate turns false and a second tap cannot close
            // the module twice.
            viewModel.CancelCommand = new Command(p =>
            {
                if (viewModel.SectionListVisible) viewModel.CancelSectionsCommand?.Execute(p);
                else if (!viewModel.cancelling)
                {
                    viewModel.cancelling = true;
                    CloseLifeStoryModule();
                    viewModel.CancelCommand?.CanActionInvalid();
                }
            }, p => !viewModel.cancelling);

            // Hides the list and raises SectionSelected with the command parameter as sender,
            // which dismisses the sections page in the non-popup setup.
            viewModel.CancelSectionsCommand = new Command(p =>
            {
                if (!viewModel.cancellingSections)
                {
                    viewModel.cancellingSections = true;
                    viewModel.SectionListVisible = false;
                    viewModel.SectionSelected?.Invoke(p, EventArgs.Empty);
                    viewModel.CancelSectionsCommand?.CanActionInvalid();
                }
            }, p => !viewModel.cancellingSections);

            viewModel.DialPhoneNumber += OnDialPhoneNumber;

            LoadScreen();
        }

        /// <summary>
        /// Each failure type maps to its own message and log entry; an empty message means the
        /// dialer opened.
        /// </summary>
        protected void OnDialPhoneNumber(string phone)
        {
            string message = string.Empty;
            try
            {
                // Will automatically validate number given and throw an exception if invalid
                PhoneDialer.Open(phone);
            }
            catch (ArgumentNullException anEx)
            {
                message = AppResources.PhoneNumberInvalid;
                logger.LogError("PhoneDialer error. Invalid phone number, phone: " + (phone ?? "null") + ". " + anEx.Message, "OnDialPhoneNumber");
            }
            catch (FeatureNotSupportedException ex)
            {
                message = AppResources.PlacingCallIsNotSupported;
                logger.LogError("PhoneDialer error. Feature not supported. " + ex.Message, "OnDialPhoneNumber");
            }
            catch (Exception ex) // Other error has occurred.
            {
                message = AppResources.FailedOpenDialerApp;
                logger.LogError("PhoneDialer error. Failed to open dialer app. " + ex.Message, "OnDialPhoneNumber");
            }
            if (!string.IsNullOrEmpty(message))
            { //Show error message
                // The alert is not awaited, so this method returns while the dialog is still
                // showing.
                Dependentor.UserDialogs.GlobalInstance.AlertAsync(message, AppResources.PhoneNumber, AppResourcesDisplay._OK);
            }
        }

        protected virtual void LoadScreen()
        {
            // The created page must implement INotifyPageStateChanged, or the Appearing
            // subscription fails.
            mainPage = viewLoader.CreateLifeStoryPageCompact();
            (mainPage as INotifyPageStateChanged).Appearing += OnAppearing;
            viewLoader.BindModel(mainPage, viewModel);
            // Navigation is not awaited, so the refresh starts while the page is still being
            // pushed.
            viewLoader.NavigateTo(mainPage).ContinueWith(_ =>
            {
            });
            viewModel.RefreshModel();
        }

        internal IModelRefresher GetModel()
        {
            return viewModel;
        }

        protected virtual void OnAppearing(object sender, EventArgs e)
        {
            viewModel.PageTitle = AppResourcesDisplay.LifeStory;
        }

        /// <summary>
        /// Detaching the dial handler keeps a later dial request from reaching this closed module.
        /// </summary>
        public virtual void CloseLifeStoryModule()
        {
            DismissPopups();
            viewModel.DialPhoneNumber -= OnDialPhoneNumber;
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader.PopToPage(mainPage, true);
            });
        }

        protected void ShowInfoScreen(object sender, EventArgs e)
        {
            var screen = viewLoader.EnvelopeViewInPage(viewLoader.CreateCommLogInfoView(), false);
            viewLoader.BindModel(screen, viewModel);
            viewLoader.NavigateTo(screen);
        }

        protected void CloseInfoScreen(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
        }

        protected void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
            });
        }

        /// <summary>
        /// Clearing both flags re-enables the cancel commands for the new page. The title is set
        /// after navigation completes and is marshalled to the main thread from the continuation.
        /// </summary>
        protected void OnGotoSectionClicked(object sender, EventArgs e)
        {
            viewModel.cancellingSections = false;
            viewModel.cancelling = false;
            var screen = viewLoader.EnvelopeViewInPage(viewLoader.CreateLifeStorySectionsPageCompact(), false);
            viewLoader.BindModel(screen, viewModel);
            viewLoader.NavigateTo(screen).ContinueWith(_ =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    viewModel.PageTitle = AppResourcesDisplay.Sections;
                });
            });
        }

        /// <summary>
        /// Cancels the pending delete prompt and drops the source; any exception from Cancel is
        /// ignored.
        /// </summary>
        protected void DismissPopups()
        {
            if (deleteEntryTokenSource != null)
            {
                try
                {
                    deleteEntryTokenSource.Cancel();
                    deleteEntryTokenSource = null;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
