/*
 * Builds the guestbook screen for a profile as seven date periods around today, and runs the
 * sign-in flow that any of them can start. InitializeScreen must run first, because it creates
 * guestBookVM, which LoadScreen binds and the sign-in and info handlers reuse. Each sign-in click
 * builds a new signInModel that the step-two and step-three screens then share. RegisterUser keeps
 * the name prompt's cancellation source in a field, so CloseGuestbook can cancel a prompt that is
 * still open before it pops back to the main page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cyvimex;
using Xamarin.Essentials;

namespace DorveRex.Core
{
	public class GuestbookVC : ProfileToolbarCommandsVC<IDBMultiProfileService>
	{
		protected GuestbookSignInVM signInModel;
		protected GuestbookVM guestBookVM;
		protected object mainPage;
		protected Action<object> loadScreen;
		/// <summary>
		/// Holds the cancellation source of the open name prompt; it is null when no prompt is
		/// pending.
		/// </summary>
		CancellationTokenSource popupTokenSource = null;

		public GuestbookVC(IDBMultiProfileService dbService, Action<object> loadScreen, IViewLoader viewLoader) : base(viewLoader, dbService)
		{
			this.loadScreen = loadScreen;
		}

		public object InitializeScreen(Profile profile)
		{
			// Midnight today, so every period boundary below falls on a day boundary.
			var now = DateTime.Now.Date;

			// Today covers the span from midnight to the next midnight.
			var currentPeriodVm = new GuestbookDayVM(dbService, profile, now, now.AddDays(1))
            {
				Title = AppResourcesDisplay.Today,
				SignInClicked = SignInClicked
			};

			// First day of the month that contains the date eight days ago. For example, on 5
			// March this gives 1 February, so "Older" spans 1–28 February; on 20 March it gives 1
			// March.
			var startDate = new DateTime(now.AddDays(-8).Year, now.AddDays(-8).Month, 1);
			// First day of the month that contains the date eight days ahead. On 25 March this is
			// 2 April, giving 1 April, so "Later" spans 1–30 April.
			var endDate = new DateTime(now.AddDays(8).Year, now.AddDays(8).Month, 1);

			// The entries run in date order, from older to later, with today fourth. Only the two
			// month ranges show date navigation.
			var entries = new List<GuestbookDayVM>
			{
				new GuestbookDateRangeVM(dbService, profile, startDate, startDate.AddMonths(1).AddDays(-1), false, 1)
				{
					Title = AppResources.Older,
					SignInClicked = SignInClicked,
					DateNavigationVisible = true
				},
				new GuestbookDateRangeVM(dbService, profile, now.AddDays(-7), now.AddDays(-1), false, 1)
				{
					Title = AppResources.LastWeek,
					SignInClicked = SignInClicked
				},
				new GuestbookDayVM(dbService, profile, now.AddDays(-1), now)
				{
					Title = AppResourcesDisplay.Yesterday,
					SignInClicked = SignInClicked,
				},
				currentPeriodVm,
				new GuestbookDayVM(dbService, profile, now.AddDays(1), now.AddDays(2))
				{
					Title = AppResourcesDisplay.Tomorrow,
					SignInClicked = SignInClicked
				},
				new GuestbookDateRangeVM(dbService, profile, now.AddDays(1), now.AddDays(8).AddMinutes(-1), true, 1)
				{
					Title = AppResources.NextWeek,
					SignInClicked = SignInClicked
				},
				new GuestbookDateRangeVM(dbService, profile, endDate, endDate.AddMonths(1).AddDays(-1), true, 1)
				{
					Title = AppResourcesDisplay.Later,
					SignInClicked = SignInClicked,
					DateNavigationVisible = true
				}
			};

			// CurrentModel starts on today's entry, which is also the only model refreshed when
			// the screen loads.
			guestBookVM = new GuestbookVM(profile, dbService)
			{
				CurrentModel = currentPeriodVm,
				Models = entries,
				SignInClicked = SignInClicked,
				InfoScreen = ShowInfoScreen,
				InfoScreenBackPressed = CloseInfoScreen,
				ToolbarMoreSelected = ToolbarMoreSelected
			};

			// Only the four date-range entries raise next and previous model changes, so only they
			// are wired to the guestbook model; single-day entries are skipped by the type test.
			foreach (var e in entries)
			{
				if (e is GuestbookDateRangeVM range)
				{
					range.ChangeNextModel += guestBookVM.MoveToNextModel;
					range.ChangePreviousModel += guestBookVM.MoveToPreviousModel;
				}
			}

			// Always returns null; the page reaches the host through the loadScreen callback
			// instead.
			LoadScreen(currentPeriodVm);

			return null;
		}

		protected virtual void LoadScreen(GuestbookDayVM currentModel)
		{
			// The page is rebuilt and bound to guestBookVM, so guestBookVM must already be set.
			mainPage = viewLoader.CreateGuestbook();
			viewLoader.BindModel(mainPage, guestBookVM);

			// Without a callback, the page is created and bound but is neither shown nor
			// refreshed.
			if (loadScreen != null)
			{
				loadScreen(mainPage);
				currentModel.RefreshModel();
			}
		}

		protected void SignInClicked(object sender, GuestbookDayVM.GuestbookEntrySignEventArgs e)
		{
			// Clicks are ignored while a navigation is in progress, so a double tap cannot push
			// two sign-in screens.
			if (viewLoader.Navigating) return;
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				var screen = viewLoader.CreateGuestbookSignInStepOneScreen();

				// Replaces any earlier sign-in model; the step-two and step-three handlers bind
				// whichever model this line stored.
				signInModel = new GuestbookSignInVM(dbService.SelectProfile(e.ProfileId), e.ProfileEventScheduleId, e.Time, e.EventScheduleId);
				signInModel.GoStepTwoClicked += SignInGoStepTwoClicked;
				signInModel.GoStepThreeClicked += SignInGoStepThreeClicked;
				signInModel.StepBackClicked += (s,args)=> { viewLoader.DissmisCurrentPage(); };
				signInModel.GoToPaymentClicked += ShowPaymentScreen;
				// Multicast handlers run in subscription order, so VisitSaved updates the
				// guestbook before the navigation back to the step-one screen.
				signInModel.SaveCompleted += guestBookVM.VisitSaved;
				signInModel.SaveCompleted += (s, args) =>
				{
					viewLoader.PopToPage(screen, true);
				};
				// This flag is local to one sign-in session and captured by the command. It blocks
				// a second cancel while the confirmation dialog is awaited, and the predicate
				// below reads it too. Only an edited model asks for confirmation.
				bool cancelling = false;
				signInModel.CancelCommand = new Command(async p =>
				{
					if (!cancelling)
					{
						if (viewLoader.Navigating)
						{
							return;
						}
						if (signInModel.Modified)
						{
							cancelling = true;
							await viewLoader.DissmisCurrentPageWithConfirm();
							cancelling = false;
						}
						else
						{
							viewLoader.DissmisCurrentPage();
						}
					}
				}, p => !cancelling);

				signInModel.ShowInfoDialog += ShowInfoDialog;
				signInModel.RegisterUserPressed += RegisterUser;

				viewLoader.BindModel(screen, signInModel);
				viewLoader.NavigateTo(screen);

			});
		}

		/// <summary>
		/// The callback receives the entered guest name. It is never called when the prompt is
		/// cancelled, dismissed or left blank.
		/// </summary>
		protected void RegisterUser(object sender, Action<string> e)
		{
			popupTokenSource = new CancellationTokenSource();
			CancellationToken cancellationToken = popupTokenSource.Token;


			Dependentor.UserDialogs.GlobalInstance.PromptNameAsync
			   (
				   message: null,
				   title: AppResources.AddGuestToList,
				   okText: AppResourcesDisplay._OK,
				   cancelText: AppResources.Cancel,
				   placeholder: AppResources.Name,
				   cancelToken: cancellationToken
				).ContinueWith(task =>
				{
						// The continuation runs for every outcome, including cancellation. A blank
						// or whitespace name shows an info dialog instead of calling back.
						if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && task.Result.Ok)
						{
							if (e != null)
							{
								if (String.IsNullOrWhiteSpace(task.Result.Text))
								{
									ShowInfoDialog(this, new ShowInfoDialogEventArgs()
									{
										Title = AppResources.NewGuest,
										Message = AppResources.GuestNameEmpty,
										OkBtnText = AppResourcesDisplay._OK
									});
								}
								else
								{
									e(task.Result.Text);
								}
							}
						}
					// CloseGuestbook may already have disposed and cleared the field, so any
					// exception during cleanup is swallowed.
					try
					{
						popupTokenSource.Dispose();
						popupTokenSource = null;
					}
					catch (Exception)
					{
					}
				});
		}

		/// <summary>
		/// Relies on signInModel from SignInClicked, so it is only valid within a sign-in session.
		/// </summary>
		protected void SignInGoStepTwoClicked(object sender, EventArgs e)
		{
			if (viewLoader.Navigating) return;
			var stepTwo = viewLoader.CreateGuestbookSignInStepTwoScreen();
			viewLoader.BindModel(stepTwo, signInModel);
			viewLoader.NavigateTo(stepTwo);
		}

		protected void SignInGoStepThreeClicked(object sender, EventArgs e)
		{
			if (viewLoader.Navigating) return;
			var stepThree = viewLoader.CreateGuestbookSignInStepThreeScreen();
			viewLoader.BindModel(stepThree, signInModel);
			viewLoader.NavigateTo(stepThree);
		}

		public void CloseGuestbook()
		{
			// Cancels a pending name prompt before leaving, so its continuation finds no OK
			// result.
			if (popupTokenSource != null)
			{
				try
				{
					popupTokenSource.Cancel();
					popupTokenSource.Dispose();
					popupTokenSource = null;
				}
				catch (Exception)
				{
				}
			}

			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				viewLoader.PopToPage(mainPage, true);
			});
		}

		protected void ShowInfoScreen(object sender, EventArgs e)
		{
			var screen = viewLoader.EnvelopeViewInPage(viewLoader.CreateGuestbookInfoView(), false);
			viewLoader.BindModel(screen, guestBookVM);
			viewLoader.NavigateTo(screen);
		}

		protected void CloseInfoScreen(object sender, EventArgs e)
		{
			viewLoader.DissmisCurrentPage();
		}

		/// <summary>
		/// Marshals to the main thread, because RegisterUser calls this from a task continuation.
		/// </summary>
		void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
		{
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
			});
		}

		void ShowPaymentScreen(object sender, EventArgs e)
		{
			// Off Windows, the payment screen uses the default single profile and is dismissed
			// once the licence changes. On Windows, the configured web app opens in the browser
			// instead.
			if (!Dependentor.Platform.GlobalInstance.IsWindows)
			{
				if (viewLoader.Navigating) return;
                var licenceController = new PaymentVC(viewLoader, dbService.SelectDefaultSingleProfile());
                    licenceController.LicenceModified += (s, arg) =>
                {
                    viewLoader.DissmisCurrentPage();
                };
                licenceController.InitializeScreen();
			}
			else
			{
                Browser.OpenAsync(new Uri(Configuration.Current.WebAppPath)).ContinueWith(t =>
                {
                });
			}
		}
	}
}
