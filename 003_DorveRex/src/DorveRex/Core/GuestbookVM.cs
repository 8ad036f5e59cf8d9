/*
 * Runs the guestbook screen for one profile: it builds the commands, holds the list of day view
 * models and tracks the currently shown day. Navigation commands either move CurrentModel along
 * Models or ask the current day model to page its own visits. Selecting a day refreshes it and
 * re-evaluates the today button. The info, back and info-back commands share flags that keep a
 * back event from being raised twice, and the page reacts through the public event handlers.
 */
using DorveRex.Core.LocalModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cyvimex;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
	public class GuestbookVM : ProfileModuleVM<Profile, IDBMultiProfileService>
	{
		/// <summary>
		/// Events the page subscribes to; each command checks for or null-guards its handler, so an
		/// unsubscribed event makes the command do nothing.
		/// </summary>
		public EventHandler<GuestbookDayVM.GuestbookEntrySignEventArgs> SignInClicked;
		public EventHandler InfoScreen;
		public EventHandler InfoScreenBackPressed;
		public EventHandler ToolbarMoreSelected;

		private bool hasModifyPermission;

		public GuestbookVM( Profile profile, IDBMultiProfileService dbService )
			: base( dbService )
		{
			// Profile must be set before Initialize, which reads Profile.ID for the permission
			// check.
			Profile = profile; // passes it down
			Initialize();
		}

		#region Overrides

		/// <summary>
		/// Nothing is loaded at this level; day models are refreshed one by one when selected and
		/// in VisitSaved.
		/// </summary>
		public override void RefreshModel()
		{
			// nothing to do here
		}

		#endregion

		#region Public Methods

		protected void Initialize()
		{
			PageTitle = AppResources.Guestbook;
			InfoText = AppResources.InfoGuestbook;

			// Read once at construction; the sign command's can-execute returns this cached value,
			// so later permission changes are not picked up.
			hasModifyPermission = dbService.PermissionRepository.HasModifyPermission(Profile.ID, JaltaLin.Contracts.ProfileAccessModules.Guestbook);

			SignGuestbookCommand = new Cyvimex.Command((p) =>
			{
				if (SignInClicked != null)
				{
					// The selector picks a single profile from Profile. The callback raises
					// SignInClicked with that profile's id, empty schedule ids, and the current
					// day's StartDate as the time, or the current time when no day is shown.
					Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, (singleProfile) =>
					{
						SignInClicked.Invoke(this, new GuestbookDayVM.GuestbookEntrySignEventArgs
						{
							ProfileEventScheduleId = Guid.Empty,
							ProfileId = singleProfile.ID.SingleId,
							EventScheduleId = Guid.Empty,
							Time = CurrentModel == null ? DateTime.Now : CurrentModel.StartDate
						});
					});
				}
			}, (p) => hasModifyPermission);

			PreviousVisitsCommand = new Cyvimex.Command((p) =>
				{
					PreviousVisits();
				});

			NextVisitsCommand = new Cyvimex.Command((p) =>
				{
					NextVisits();
				});
			// Locals captured by the three closures below, shared between them for the life of
			// this view model. goingBack and goingBackFromInfoScreen latch after the first back
			// press so repeated taps do not raise InfoScreenBackPressed again; only InfoCommand
			// clears them.
			bool goingBack = false;
			bool goingBackFromInfoScreen = false;
			bool infoScreenVisible = false;
			// Opening the info screen resets every flag and re-queries both back commands so they
			// become enabled again.
			InfoCommand = new Cyvimex.Command((p) =>
				{
					if (InfoScreen != null)
					{
						infoScreenVisible = true;
						goingBackFromInfoScreen = false;
						goingBack = false;
						CancelCommand?.CanActionInvalid();
						CancelInfoScreenCommand?.CanActionInvalid();
						PageTitle = AppResources.InfoGuestbookTitle;
						InfoScreen.Invoke(this, EventArgs.Empty);
					}
				});
			// While the info screen is visible, back raises the event without latching. Otherwise
			// the first press latches goingBack, and the self-invalidation disables the command.
			CancelCommand = new Cyvimex.Command((p) =>
				{
					if(infoScreenVisible)
					{
						InfoScreenBackPressed?.Invoke(this, EventArgs.Empty);
					}
					else if (!goingBack)
					{
						goingBack = true;
						CancelCommand?.CanActionInvalid();
						InfoScreenBackPressed?.Invoke(this, EventArgs.Empty);
					}
				}, (p) => !goingBack);
			// Leaving the info screen clears infoScreenVisible, so the next CancelCommand goes
			// down the latching path.
			CancelInfoScreenCommand = new Cyvimex.Command((p) =>
			{
				if (!goingBackFromInfoScreen)
				{
					goingBackFromInfoScreen = true;
					infoScreenVisible = false;
					CancelInfoScreenCommand?.CanActionInvalid();
					InfoScreenBackPressed?.Invoke(this, EventArgs.Empty);
				}
			}, (p) => !goingBackFromInfoScreen);
			CurrentDayCommand = new Cyvimex.Command((p) =>
			{
				CurrentDayVisists();
			}, (p) => TodayBtnEnabled);

			MoreToolbarCommand = new Cyvimex.Command((p) =>
			{
				ToolbarMoreSelected?.Invoke(this, EventArgs.Empty);
			});
		}

		private IList<GuestbookDayVM> _Models;
		public IList<GuestbookDayVM> Models
		{
			get { return _Models; }
			set
			{
				if (_Models != value)
				{
					_Models = value;
					NotifyPropertyChanged("Models", true);
				}
			}
		}

		private GuestbookDayVM _CurrentModel;
		public GuestbookDayVM CurrentModel
		{
			get { return _CurrentModel; }
			// Setting a new day refreshes it. CurrentDayCommand is re-queried because
			// TodayBtnEnabled depends on CurrentModel; the cast needs Initialize to have created
			// that command first.
			set
			{
				if (_CurrentModel != value)
				{
					_CurrentModel = value;
					if (_CurrentModel != null)
					{
						_CurrentModel.RefreshModel();
					}
					NotifyPropertyChanged("CurrentModel", true);
					NotifyPropertyChanged("TodayBtnEnabled", true);
					((Cyvimex.Command)CurrentDayCommand).CanActionInvalid();
				}
			}
		}

		public string PageTitle
		{
			get;
			set;
		}

		public string InfoText
		{
			get;
			set;
		}

		public Boolean TodayBtnEnabled
		{
			get
			{
				// Both conditions must hold: a day with StartDate today and EndDate three days
				// later still gives false, because its start equals today.
				var result = CurrentModel != null && CurrentModel.StartDate != DateTime.Today && CurrentModel.EndDate != DateTime.Today.AddDays(1);
				return result;
			}
		}

		public ICommand EntryClickedCommand
		{
			get;
			set;
		}

		public ICommand SignGuestbookCommand
		{
			get;
			set;
		}

		public ICommand PreviousVisitsCommand
		{
			get;
			set;
		}

		public ICommand NextVisitsCommand
		{
			get;
			set;
		}

		public ICommand InfoCommand
		{
			get;
			set;
		}

		public Cyvimex.Command CancelCommand
		{
			get;
			set;
		}

		public Cyvimex.Command CancelInfoScreenCommand
		{
			get;
			set;
		}

		public ICommand CurrentDayCommand
		{
			get;
			set;
		}

		public ICommand MoreToolbarCommand
		{
			get;
			set;
		}

		public void VisitSaved(object sender, EventArgs e)
		{
			if (_CurrentModel != null)
			{
				_CurrentModel.RefreshModel();
			}
		}

		private void PreviousVisits()
		{
			// At either end of Models the current day model pages its own visits; in between,
			// CurrentModel steps back one. With three models, index 1 moves to index 0, while
			// index 0 or 2 delegates. An index of -1 fails the "index - 1 < 0" check and nothing
			// happens.
			var index = _Models.IndexOf(_CurrentModel);
			if (index == 0 || index == _Models.Count - 1)
			{
				_CurrentModel.PreviousVisits();
			}
			else if (!(index - 1 < 0))
			{
				var previousModel = _Models.ElementAtOrDefault(index - 1);
				if (previousModel != null)
				{
					CurrentModel = previousModel;
				}
			}
		}

		private void NextVisits()
		{
			// Same rule as PreviousVisits in the other direction: with three models, index 1 moves
			// to index 2, and index 0 or 2 delegates.
			var index = _Models.IndexOf(_CurrentModel);
			if (index == _Models.Count - 1 || index == 0)
			{
				_CurrentModel.NextVisits();
			}
			else if (index + 1 < _Models.Count)
			{
				var nextModel = _Models.ElementAtOrDefault(index + 1);
				if (nextModel != null)
				{
					CurrentModel = nextModel;
				}
			}
		}

		private void CurrentDayVisists()
		{
			// Matches only a day spanning exactly today's midnight to the next; with no match
			// CurrentModel stays as it is.
			var today = Models.FirstOrDefault(m => m.StartDate == DateTime.Today && m.EndDate == DateTime.Today.AddDays(1));
			if (today != null)
			{
				CurrentModel = today;
			}
		}

		public void MoveToNextModel(object sender, EventArgs args)
		{
			if (_CurrentModel != null)
			{
				// ElementAtOrDefault returns null past the end, and for index -1 in
				// MoveToPreviousModel, so there is no wrap-around and the selection stays put.
				var nextModel = _Models.ElementAtOrDefault(_Models.IndexOf(_CurrentModel) + 1);
				if (nextModel != null)
				{
					CurrentModel = nextModel;
				}
			}
		}

		public void MoveToPreviousModel(object sender, EventArgs args)
		{
			if (_CurrentModel != null)
			{
				var nextModel = _Models.ElementAtOrDefault(_Models.IndexOf(_CurrentModel) - 1);
				if (nextModel != null)
				{
					CurrentModel = nextModel;
				}
			}
		}

		#endregion

	}
}
