/*
 * Supplies the localized help texts for the event details screen, each one a string property that
 * raises a change notification. The constructor fills the texts with a generic placeholder, "[X]"
 * or a display-profile label, where a person's name belongs. When the base class's profile request
 * finishes, the override rewrites these texts with the loaded profile's ShortName. If the request
 * failed because the profile does not exist, it closes the page and shows an error toast.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using JaltaLin;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
	public class EventUserInfoVM : UserInfoVM
	{
		#region CTOR

		public EventUserInfoVM(IDBUserService dbService, Guid? profileId)
			: base(dbService, profileId)
		{
			PageTitle = AppResources.EventDetailsInformation;
			EventInfoText = string.Format(AppResources.UnderTitleYouTypeShort, AppResources.DisplayProfile);
			// "[X]" takes the place of the name until the profile loads and
			// srv_GetProfileAsyncCompleted swaps in ShortName.
			EventStatusInfoText = string.Format(AppResources.StatusCanMarkTheEvent, "[X]");
			EventFollowupInfoText = string.Format(AppResources.FollowUpWhenThisOptionSet, "[X]");
			// Texts without a name slot still go through string.Format with no arguments, so they
			// come out unchanged apart from doubled braces becoming single ones.
			EventNotesInfoText = string.Format(AppResources.NotesTheseAreNotesThatFurtherDescribeEvent);
			EventRepetitionInfoText = string.Format(AppResources.RepetitionSettheEventRepeat); 
			EventAssistanceInfoText = string.Format(AppResources.AssistanceSpecifyForEvent, "[X]");
			EventCategoryInfoText = string.Format(AppResources.CategoryHasColourAssociatedWithIt, "[X]");
			EventImageInfoText = string.Format(AppResources.TheImageWillShowUp);
			EventSoundInfoText = string.Format(AppResources.TheSoundSelectedWillBePlayed);
			EventSharringInfoText = string.Format(AppResources.SharingIfTheLoggedInUserCreating);
			EventDisplayOptInfoText = string.Format(AppResources.DisplayOptionsTheseAreVarious, "[X]");
		}

		#endregion

		#region Fields

		/// <summary>
		/// Backing fields for the help-text properties below; the properties are the only code that
		/// reads or writes them.
		/// </summary>
		string _EventInfoText;
		string _EventStatusInfoText;
		string _EventFollowupInfoText;
		string _EventNotesInfoText;
		string _EventRepetitionInfoText;
		string _EventAssistanceInfoText;
		string _EventCategoryInfoText;
		string _EventImageInfoText;
		string _EventSoundInfoText;
		string _EventSharringInfoText;
		string _EventDisplayOptInfoText;

		#endregion

		#region Properties

		/// <summary>
		/// Each property below raises NotifyPropertyChanged with its own name only when the new
		/// string differs from the stored one, so assigning the same text again triggers no UI
		/// refresh.
		/// </summary>
		public string EventInfoText
		{
			get { return _EventInfoText; }
			set
			{
				if (_EventInfoText != value)
				{
					_EventInfoText = value;
					NotifyPropertyChanged("EventInfoText");
				}
			}
		}

		public string EventStatusInfoText
		{
			get { return _EventStatusInfoText; }
			set
			{
				if (_EventStatusInfoText != value)
				{
					_EventStatusInfoText = value;
					NotifyPropertyChanged("EventStatusInfoText");
				}
			}
		}

		public string EventFollowupInfoText
		{
			get { return _EventFollowupInfoText; }
			set
			{
				if (_EventFollowupInfoText != value)
				{
					_EventFollowupInfoText = value;
					NotifyPropertyChanged("EventFollowupInfoText");
				}
			}
		}

		public string EventNotesInfoText
		{
			get { return _EventNotesInfoText; }
			set
			{
				if (_EventNotesInfoText != value)
				{
					_EventNotesInfoText = value;
					NotifyPropertyChanged("EventNotesInfoText");
				}
			}
		}

		public string EventRepetitionInfoText
		{
			get { return _EventRepetitionInfoText; }
			set
			{
				if (_EventRepetitionInfoText != value)
				{
					_EventRepetitionInfoText = value;
					NotifyPropertyChanged("EventRepetitionInfoText");
				}
			}
		}
		
		public string EventAssistanceInfoText
		{
			get { return _EventAssistanceInfoText; }
			set
			{
				if (_EventAssistanceInfoText != value)
				{
					_EventAssistanceInfoText = value;
					NotifyPropertyChanged("EventAssistanceInfoText");
				}
			}
		}

		public string EventCategoryInfoText
		{
			get { return _EventCategoryInfoText; }
			set
			{
				if (_EventCategoryInfoText != value)
				{
					_EventCategoryInfoText = value;
					NotifyPropertyChanged("EventCategoryInfoText");
				}
			}
		}

		public string EventImageInfoText
		{
			get { return _EventImageInfoText; }
			set
			{
				if (_EventImageInfoText != value)
				{
					_EventImageInfoText = value;
					NotifyPropertyChanged("EventImageInfoText");
				}
			}
		}

		public string EventSoundInfoText
		{
			get { return _EventSoundInfoText; }
			set
			{
				if (_EventSoundInfoText != value)
				{
					_EventSoundInfoText = value;
					NotifyPropertyChanged("EventSoundInfoText");
				}
			}
		}

		public string EventSharringInfoText
		{
			get { return _EventSharringInfoText; }
			set
			{
				if (_EventSharringInfoText != value)
				{
					_EventSharringInfoText = value;
					NotifyPropertyChanged("EventSharringInfoText");
				}
			}
		}

		public string EventDisplayOptInfoText
		{
			get { return _EventDisplayOptInfoText; }
			set
			{
				if (_EventDisplayOptInfoText != value)
				{
					_EventDisplayOptInfoText = value;
					NotifyPropertyChanged("EventDisplayOptInfoText");
				}
			}
		}
		#endregion

		/// <summary>
		/// Overrides the base handler for the finished profile request. On success all eleven texts
		/// are reassigned, but the four that take no name get the same values the constructor gave
		/// them, so their setters raise no notification.
		/// </summary>
		protected override void srv_GetProfileAsyncCompleted(Task<ProfileModel> task)
		{
			if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
			{
				EventInfoText = string.Format(AppResources.UnderTitleYouTypeShort, task.Result.ShortName);
				EventStatusInfoText = string.Format(AppResources.StatusCanMarkTheEvent, task.Result.ShortName);
				EventFollowupInfoText = string.Format(AppResources.FollowUpWhenThisOptionSet, task.Result.ShortName);
				EventNotesInfoText = string.Format(AppResources.NotesTheseAreNotesThatFurtherDescribeEvent);
				EventRepetitionInfoText = string.Format(AppResources.RepetitionSettheEventRepeat);
				EventAssistanceInfoText = string.Format(AppResources.AssistanceSpecifyForEvent, task.Result.ShortName);
				EventCategoryInfoText = string.Format(AppResources.CategoryHasColourAssociatedWithIt, task.Result.ShortName);
				EventImageInfoText = string.Format(AppResources.TheImageWillShowUp);
				EventSoundInfoText = string.Format(AppResources.TheSoundSelectedWillBePlayed);
				EventSharringInfoText = string.Format(AppResources.SharingIfTheLoggedInUserCreating);
				EventDisplayOptInfoText = string.Format(AppResources.DisplayOptionsTheseAreVarious, task.Result.ShortName);
			}
			else
			{
				// Looks at every inner exception for a WebExceptionWithStatus whose ErrorData is
				// ProfileDoesNotExist. For a cancelled task Exception is null, the chain yields
				// null, and "== true" turns that into false, so the placeholders simply stay.
				bool is404 = task.Exception?.InnerExceptions?.Any(ex => (ex as WebExceptionWithStatus) != null && 
				                                                   ((WebExceptionWithStatus) ex).ErrorData == ResponseErrorUserData.ProfileDoesNotExist) == true;
				if (is404)
				{
					// The page is dismissed before the toast is shown, so the error appears over
					// the screen the user returns to.
					ApplicationController.viewLoader.DissmisCurrentPage();
					UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
				}
			}
		}
	}
}
