/*
 * Shows the individual plan for a single profile, reusing the life story controller's cancel,
 * section and dial wiring with an IndividualPlanVM stored in the inherited viewModel field. The
 * two cancel commands set their view-model flags before acting, so repeated taps do nothing until
 * OnGotoSectionClicked resets the flags.
 */
using System;
using Cyvimex;

namespace DorveRex.Core
{
	public class IndividualPlanVC : LifeStoryVC
	{
		bool cancelling = false;

		public IndividualPlanVC(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
		{}

		public void InitializeScreen(SingleProfile profile, bool showSectionInpopup = true)
		{
			viewModel = new IndividualPlanVM(profile, dbService, false);

			if (!showSectionInpopup)
			{
				viewModel.GotoSectionClicked += OnGotoSectionClicked;
				viewModel.SectionSelected += (object sender, EventArgs e) =>
				{
					viewLoader.DissmisCurrentPage();
				};
			}

			// With the section list open, back closes only the list; otherwise the module closes
			// once.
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
		/// Uses the compact individual plan page; unlike the base class, it does not subscribe to
		/// the page's Appearing event.
		/// </summary>
		protected override void LoadScreen()
		{
			mainPage = viewLoader.CreateIndividualPlanPageCompact();
			viewLoader.BindModel(mainPage, viewModel);
			viewLoader.NavigateTo(mainPage).ContinueWith(_ =>
			{
			});
			viewModel.RefreshModel();
		}
		protected override void OnAppearing(object sender, EventArgs e)
		{
			cancelling = false;
			viewModel.PageTitle = AppResources.IndividualPlan;
		}
	}
}
