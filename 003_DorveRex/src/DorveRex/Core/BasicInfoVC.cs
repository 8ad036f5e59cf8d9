/*
 * Opens the compact basic info page for a profile and follows the life story controller with a
 * basic info view model. InitializeScreen creates the model and wires cancel, section and dial
 * handlers. LoadScreen then creates and binds the page, hooks its Appearing event, navigates to it
 * and refreshes the model.
 */
using System;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Same flow as the life story controller but with the basic info model and page.
    /// </summary>
    public class BasicInfoVC : LifeStoryVC
    {
        public BasicInfoVC(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {
        }

        public void InitializeScreen(SingleProfile profile, bool showSectionInpopup = true)
        {
            viewModel = new BasicInfoVM(profile, dbService, false);

            // When sections are not shown in a popup they get their own page, and selecting a
            // section dismisses it.
            if (!showSectionInpopup)
            {
                viewModel.GotoSectionClicked += OnGotoSectionClicked;
                viewModel.SectionSelected += (object sender, EventArgs e) =>
                {
                    viewLoader.DissmisCurrentPage();
                };
            }

            // With the section list open, cancel only closes the list through
            // CancelSectionsCommand. Otherwise the cancelling flag is set before
            // CloseLifeStoryModule runs, so repeated taps close the module once, and
            // CanActionInvalid refreshes the command's enabled state.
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

            // The flag is set first, then the list is hidden and SectionSelected is raised with
            // the command parameter as sender; CanActionInvalid then disables the command.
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

        protected override void LoadScreen()
        {
            // The page is cast to INotifyPageStateChanged so Appearing is hooked before the model
            // is bound and the page is shown.
            mainPage = viewLoader.CreateBasicInfoPageCompact();
            (mainPage as INotifyPageStateChanged).Appearing += OnAppearing;
            viewLoader.BindModel(mainPage, viewModel);
            // The navigation task is not awaited, so RefreshModel runs right after navigation
            // starts.
            viewLoader.NavigateTo(mainPage).ContinueWith(_ =>
            {
            });
            viewModel.RefreshModel();
        }

        protected override void OnAppearing(object sender, EventArgs e)
        {
            // Set on each appearance of the page.
            viewModel.PageTitle = AppResources.BasicInfo;
        }
    }
}
