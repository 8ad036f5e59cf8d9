/*
 * A generic view-model base for editing one scheduled event: it keeps the form state (title,
 * description, date and times, tags, sound, carer, status, info cards, display switches) in
 * change-notified properties for a bound view. Data comes from virtual async hooks whose defaults
 * return completed tasks holding null or 0. The completion handlers fill fields from those results
 * and pass UI work through uiThreadRunner. GetEventDetailsCompleted copies the loaded dbModel into
 * the properties and starts further loads: carers, then positions, then SetCarerList. Many getters
 * and setters read dbModel, eventRecurrenceVM, ReminderVM or FollowUpVM without null checks, so
 * these must be assigned first, and InitProperties must create the commands before setters cast
 * them to Command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex.Core;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using DorveRex.Core.ViewModels.HelperModels;
using JaltaLin.API.Business;
using JaltaLin.API.Business.Contracts;
using JaltaLin.Contracts;

namespace Cyvimex
{
	/// <summary>
	/// The type argument is the data service passed to the base EditViewModel. The
	/// Is*SectionVisible flags each combine IsSectionVisibleForType with one virtual per-section
	/// flag, so a derived class controls a section by overriding that flag.
	/// </summary>
	public class EventDetailsVMBase<T> : EditViewModel<T>, IModelRefresher where T : IDBUserService
	{
		/// <summary>
		/// Drives only the characters-left counter in EventDescription; the description itself is
		/// not cut at this length.
		/// </summary>
		protected static readonly int maxDescriptionLength = 500;

		/// <summary>
		/// Work started with ContinueWith finishes on a pool thread, so the completion handlers
		/// pass property updates through this delegate to run them on the UI thread.
		/// </summary>
		protected Action<Action> uiThreadRunner;
		/// <summary>
		/// Created once in the constructor and used only by PlayEventSound, which will not start a
		/// new sound while this player is playing.
		/// </summary>
		protected IMediaPlayer mediaPlayer;
		/// <summary>
		/// The loaded schedule segment. Several setters write straight into it (FirstOccurrence,
		/// Color, Special, JournalEntryRequiredOnDone, AutoShowInfoCard), so edits land in this
		/// object as they happen.
		/// </summary>
		protected EventScheduleSegment dbModel;
		protected IList<Tuple<string, int>> editOptions;
		/// <summary>
		/// The occurrence date as it was when editing began. This class only reads it, in the
		/// OccurrenceDate setter, IsInThePast and IsPastEvent; until something assigns it, it holds
		/// DateTime.MinValue.
		/// </summary>
		protected DateTime originalOccurrenceDate;

		/// <summary>
		/// Backing field for the show more / show less toggle; it starts collapsed.
		/// </summary>
		bool _AllSectionsVisible = false;
        public bool IsDisplayUser => dbService.UsingDeviceUser;
		public virtual Core.EventVM ExistingEvent { get; set; }
		public virtual bool IsShared { get; }

		/// <summary>
		/// Shared events cannot carry info cards; this follows IsShared, so an override of IsShared
		/// changes it too.
		/// </summary>
		public virtual bool CanHaveInfoCards => !IsShared;
		public virtual bool IsDisabled { get; }

		public virtual bool CanModify { get; }
		public virtual bool ShowEventsSharing { get; }

		public virtual bool HasEventsSharingNot { get; }

		public virtual bool ShowEventDisplayOptions { get; }

		public virtual bool HasEventDisplayOptionsNot { get; }

		public virtual bool HasEventDisplayOptionsPurchased { get; }
		public virtual bool ServiceEventOptionVisible { get; }

		public virtual bool ShowEventsStatus { get; }

		public virtual bool HasCarerChangesEventsStatusNot { get; }

		public virtual bool CanEventBeMarkedAsDone { get; }

		public virtual bool CanEventBeMarkedAsCancelled { get; }

		public virtual bool HasInfoCardPurchased { get; }

		/// <summary>
		/// The card can be changed only when the feature is purchased and the form is not disabled.
		/// </summary>
		public bool CanChangeInfoCard => HasInfoCardPurchased && !IsDisabled;

		public virtual bool ShowInfoCard { get; }
		public virtual bool DeleteEnabled { get; set; }
		public virtual bool ProfileEvent { get; set; }

		public virtual bool SingleRecurrenceProfileEvent { get; }

		/// <summary>
		/// The recurrence and reminder sections also need SingleRecurrenceProfileEvent, so both
		/// hide whenever that flag is false, even with every section expanded.
		/// </summary>
		public bool IsRecurrenceSectionVisible => IsSectionVisibleForType && SingleRecurrenceProfileEvent;
		public bool IsReminderSectionVisible => IsSectionVisibleForType && SingleRecurrenceProfileEvent;
		public bool IsNotGroupingEventSectionVisible => IsSectionVisibleForType && NotGroupingEvent;
		public bool IsEventStatusSectionVisible => IsSectionVisibleForType && ShowEventsStatus;

		public bool IsEventSharingSectionVisible => IsSectionVisibleForType && ShowEventsSharing;

		public bool IsEventDisplayOptionsSectionVisible => IsSectionVisibleForType && ShowEventDisplayOptions;

		public bool IsInfoCardSectionVisible => IsSectionVisibleForType && ShowInfoCard;

		public virtual bool HasDeletePermission { get; set; }

		/// <summary>
		/// General events always show every section, so neither toggle is shown for them; for other
		/// types exactly one of the pair is true.
		/// </summary>
		public bool ShowMoreVisible => !AllSectionsVisible && EventType != EventTypes.General;

		public bool ShowLessVisible => AllSectionsVisible && EventType != EventTypes.General;

		/// <summary>
		/// The dependent visibility properties have no backing fields of their own, so the setter
		/// has to raise a notification for each of them. Any new property that reads
		/// AllSectionsVisible must be added to this list, or the view will keep showing a stale
		/// value.
		/// </summary>
		public virtual bool AllSectionsVisible
		{
			get
			{
				return _AllSectionsVisible;
			}
			set
			{
				if (_AllSectionsVisible != value)
				{
					_AllSectionsVisible = value;
					NotifyPropertyChanged(nameof(AllSectionsVisible), alsoFullUpdate: false);
					NotifyPropertyChanged(nameof(IsSectionVisibleForType));
					NotifyPropertyChanged(nameof(IsRecurrenceSectionVisible));
					NotifyPropertyChanged(nameof(IsReminderSectionVisible));
					NotifyPropertyChanged(nameof(IsNotGroupingEventSectionVisible));
					NotifyPropertyChanged(nameof(IsEventStatusSectionVisible));
					NotifyPropertyChanged(nameof(IsEventSharingSectionVisible));
					NotifyPropertyChanged(nameof(IsEventDisplayOptionsSectionVisible));
					NotifyPropertyChanged(nameof(IsInfoCardSectionVisible));
					NotifyPropertyChanged(nameof(ShowMoreVisible));
					NotifyPropertyChanged(nameof(ShowLessVisible));
				}
			}
		}

		/// <summary>
		/// Does the same thing as ChangeSectionsVisibilityCommand, for callers that call a method
		/// instead of binding the command.
		/// </summary>
		public void ChangeSectionsVisibility()
		{
			AllSectionsVisible = !AllSectionsVisible;
		}

		/// <summary>
		/// An organization user editing a Call event with the sections collapsed gets false, which
		/// hides recurrence, reminders, status, sharing, display options, info cards and tags. A
		/// non-organization user always gets true.
		/// </summary>
		public bool IsSectionVisibleForType => AllSectionsVisible || EventType == EventTypes.General || !IsOrganizationUser;

		public EventFollowUpVM FollowUpVM { get; protected set; }

		/// <summary>
		/// Reads straight from FollowUpVM, which stays null until GetEventDetailsCompleted or
		/// OnEventTypeChanged creates one.
		/// </summary>
		public bool RequiresConfirmation { get => FollowUpVM.RequiresConfirmation; }

		public ReminderVM ReminderVM { get; protected set; }
		public bool HasModifyPermission { get; set; }
		public bool HasEventStatusPermission { get; set; }
		bool _EventDoneStatus;
		/// <summary>
		/// After the status flips, this also raises notifications for the two virtual Can... flags
		/// so that bindings read them again.
		/// </summary>
		public bool EventDoneStatus
		{
			get
			{
				return _EventDoneStatus;
			}
			set
			{
				if (_EventDoneStatus != value)
				{
					_EventDoneStatus = value;
					NotifyPropertyChanged(nameof(EventDoneStatus), true);
					NotifyPropertyChanged(nameof(CanEventBeMarkedAsDone), true);
					NotifyPropertyChanged(nameof(CanEventBeMarkedAsCancelled), true);
				}
			}
		}


		bool _EventCancelledStatus;
		public bool EventCancelledStatus
		{
			get
			{
				return _EventCancelledStatus;
			}
			set
			{
				if (_EventCancelledStatus != value)
				{
					_EventCancelledStatus = value;
					NotifyPropertyChanged(nameof(EventCancelledStatus), true);
					NotifyPropertyChanged(nameof(CanEventBeMarkedAsDone), true);
					NotifyPropertyChanged(nameof(CanEventBeMarkedAsCancelled), true);
				}
			}
		}

		/// <summary>
		/// False both when no model is loaded and when the loaded model has no card id.
		/// </summary>
		public bool HasInfoCard => dbModel?.InfoCardId != null;

		/// <summary>
		/// The done status is checked before the cancelled one. Inside each branch, the format
		/// string that includes a name is chosen only when a name is stored. Dates use the "D"
		/// long-date pattern of the current culture, and a null timestamp formats as an empty slot.
		/// The result is null when neither status is set or eventInfo is still null.
		/// </summary>
		public string StatusChangedBy
		{
			get 
			{
				string res = null;
				if(EventDoneStatus && eventInfo != null)
				{
					if (string.IsNullOrEmpty(eventInfo.ConfirmedBy))
						res = string.Format(AppResources.StatusConfirmedOn, eventInfo.ConfirmedAt?.ToString("D"));
					else
						res = string.Format(AppResources.StatusConfirmedBy, eventInfo.ConfirmedBy, eventInfo.ConfirmedAt?.ToString("D"));
				}
				else if (EventCancelledStatus && eventInfo != null)
				{
					if (string.IsNullOrEmpty(eventInfo.CancelledBy))
						res = string.Format(AppResources.EventCancelledOn, eventInfo.CancelledAt?.ToString("D"));
					else
						res = string.Format(AppResources.EventCancelledBy, eventInfo.CancelledBy, eventInfo.CancelledAt?.ToString("D"));
				}

				return res;
            }
        }

		/// <summary>
		/// The image list, the recurrence editor and the shared-profile list start out null.
		/// eventRecurrenceVM is used without a null check by the OccurrenceDate and EndDate
		/// setters, RefreshModel and StatusSeriesBtnVisible.
		/// </summary>
		protected EventImageListVM eventTypeImages = null;
		protected RecurrenceVM eventRecurrenceVM = null;
		protected ProfileSharedListVM sharedProfiles = null;
		protected EventInfoModel eventInfo;
		/// <summary>
		/// The id of the image now shown: Guid.Empty means the default General image, and
		/// SetEventImage sets the Call image id for Call events.
		/// </summary>
		protected Guid _ImageID;
		object _ImageSrc;
		/// <summary>
		/// The constructor writes backing fields rather than properties, so setter side effects do
		/// not run here; those side effects read dbModel and eventRecurrenceVM, which are still
		/// null. EndDate and EndDateVisible keep their defaults until a time setter runs
		/// CorrectEndTimeDate.
		/// </summary>
		public EventDetailsVMBase(T dbService, Action<Action> uiThreadRunner, IViewLoader viewLoader) : base(dbService)
		{
			_ImageID = Guid.Empty;
			_ImageSrc = ImageUtility.GlobalInstance.ImageSourceFromResourceFile(Constants.DefaultGeneralEventImage);
			_EventTitle = string.Empty;
			_EventDescription = string.Empty;
			_OccurrenceDate = NowRounded.Date;
			_StartTime = NowRounded.TimeOfDay;
			// The default end is the current whole minute plus 30, put on a five-minute grid.
			// Seconds are dropped by the int cast, so 10:07:45 counts as 10:07 and becomes 10:37
			// before rounding. At 23:50 the sum passes midnight, and TimeOfDay keeps only 00:20.
			DateTime et = DateTime.Now.Date;
			et = et.AddMinutes((int)DateTime.Now.TimeOfDay.TotalMinutes + 30);
			et = DateAndTime.RoundToNearest(new DateTime(et.Ticks, DateTimeKind.Unspecified), TimeSpan.FromMinutes(5));
			_EndTime = et.TimeOfDay;

			carersAndPositions = new List<CarerInfoVM>();
			_EventTypeValue = (int)EventTypes.General;
			_EventActionIndex = 0;
			_ButtonsEnabled = true;
			_EditSeriesStatusDateFrom = DateTime.Today;
			_EditSeriesStatusDateTo = DateTime.Today;
			this.uiThreadRunner = uiThreadRunner;
			this.viewLoader = viewLoader;
			// Each view-model instance owns its own player.
			this.mediaPlayer = MediaPlayer.Create();
			eventInfoHelper = new EventInfoHelper();
		}

		protected virtual void SetSharedProfilesText()
		{
		}

		protected bool IsOrganizationUser => dbService.OrganizationUser;

		/// <summary>
		/// This must run before PlaySoundBtnVisible changes, because that setter casts
		/// PlaySoundCommand to Command. It also resets the counter, the sound label, the colour and
		/// the recurrence label to their initial values.
		/// </summary>
		public virtual void InitProperties()
		{
			DescriptionCharacterLeftText = maxDescriptionLength.ToString();
			_EndDateVisible = false;
			EventSoundLabel = AppResources.SoundColon;
			_Color = Drawing.GlobalInstance.ColorTransparent;
			RecurrenceTypeLabel = IntervalTypes.Single.ToString();

			// The command can run only while PlaySoundBtnVisible is true. The property's setter
			// calls CanActionInvalid so that the button is re-queried.
			PlaySoundCommand = new Command(p => PlayEventSound(EventSoundId), (p) => PlaySoundBtnVisible);

			// Flips AllSectionsVisible through its setter, so every dependent visibility
			// notification fires.
			ChangeSectionsVisibilityCommand = new Command(p => AllSectionsVisible = !AllSectionsVisible);

			// Raises InfoScreen with empty arguments; nothing happens when no handler is attached.
			InfoCommand = new Command(p =>
			{
				if (InfoScreen != null)
				{
					InfoScreen?.Invoke(this, EventArgs.Empty);
				}
			});

			// Each Info... command shows the same kind of dialog with a fixed title and message
			// resource and an OK button, but only when InfoPopup has a handler.
			InfoSharingCommand = new Command(p =>
			{
				if (InfoPopup != null)
				{
					InfoPopup.Invoke(this, new ShowInfoDialogEventArgs()
					{
						Title = AppResources.SharingInfo,
						Message = AppResources.SharingEventInfoDescription,
						OkBtnText = AppResourcesDisplay._OK
					});
				}
			});

			InfoFollowupCommand = new Command(p =>
			{
				if (InfoPopup != null)
				{
					InfoPopup.Invoke(this, new ShowInfoDialogEventArgs()
					{
						Title = AppResources.FollowUpInfo,
						Message = AppResources.FollowUpInfoDescription,
						OkBtnText = AppResourcesDisplay._OK
					});
				}
			});

			InfoAssistanceCommand = new Command(p =>
			{
				if (InfoPopup != null)
				{
					InfoPopup.Invoke(this, new ShowInfoDialogEventArgs()
					{
						Title = AppResources.AssistanceInfo,
						Message = AppResources.AssistanceInfoDescription,
						OkBtnText = AppResourcesDisplay._OK
					});
				}
			});

			InfoStatusCommand = new Command(p =>
			{
				if (InfoPopup != null)
				{
					InfoPopup.Invoke(this, new ShowInfoDialogEventArgs()
					{
						Title = AppResources.StatusInfo,
						Message = AppResources.StatusInfoDescription,
						OkBtnText = AppResourcesDisplay._OK
					});
				}
			});
		}
		/// <summary>
		/// The defaults report no changes and do nothing here, so subclasses supply the change
		/// check, the edit options and the delete rules.
		/// </summary>
		protected virtual bool IsEventModified()
		{
			return false;
		}

		protected virtual void SetEditOptions()
		{
		}
		protected virtual void SetDeletePermissions()
		{
		}
		/// <summary>
		/// These are data hooks. Each default returns a task that has already completed with null
		/// (or 0), so the base class fetches nothing by itself, and the completion handlers below
		/// read whatever the overrides return.
		/// </summary>
		protected virtual Task<Stream> GetEventImageDataAsync(Guid id)
		{
			return Task.FromResult<Stream>(null);
		}
		protected virtual Task<IEnumerable<ProfileCarerModel>> GetCarersAsync()
		{
			return Task.FromResult<IEnumerable<ProfileCarerModel>>(null);
		}
		protected virtual Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync()
		{
			return Task.FromResult<IEnumerable<EventSoundModel>>(null);
		}
		protected virtual Task<IEnumerable<CarerPositionModel>> GetCarerPositionsAsync()
		{
			return Task.FromResult<IEnumerable<CarerPositionModel>>(null);
		}
		protected virtual Task<IEnumerable<TagModel>> GetTagsAsync()
		{
			return Task.FromResult<IEnumerable<TagModel>>(null);
		}

		protected virtual Task<EventInfoModel> GetEventInfoAsync(Guid eventScheduleId, DateTime date) 
		{
			return Task.FromResult<EventInfoModel>(null);
		}

		protected virtual Task<IEnumerable<EventInfoModel>> GetEventInfosAsync()
		{
			return Task.FromResult<IEnumerable<EventInfoModel>>(null);
		}

		public virtual Task<IEnumerable<ProfileModel>> GetProfilesAsync()
		{
			return Task.FromResult<IEnumerable<ProfileModel>>(null);
		}
		public virtual Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync()
		{
			return Task.FromResult<IEnumerable<InfoCardModel>>(null);
		}
		public virtual Task<int> GetNoOfSharedProfiles(EventScheduleSegment eventSchedule)
		{
			return Task.FromResult(0);
		}
		/// <summary>
		/// Does nothing while a sound is playing or when there is no id. The file path is the sound
		/// id plus the mp3 extension. Playback starts only when SetSourceAsync completes and
		/// reports true; a faulted or cancelled load is ignored without a message.
		/// </summary>
		protected void PlayEventSound(Guid? soundId)
		{
			if (!mediaPlayer.IsPlaying() && soundId != null)
			{
				mediaPlayer.SetSourceAsync(FileStorage.GetInstance().CreateSoundFilePath(soundId + MediaFileExtension.Mp3)).ContinueWith(result =>
				{
					if (result.Status == TaskStatus.RanToCompletion)
					{
						if (result.Result == true)
						{
							mediaPlayer.Play();
						}
					}
				});
			}
		}
		/// <summary>
		/// No-op selection callbacks, handed to each carer, tag and sound item so that a subclass
		/// can react to a tap.
		/// </summary>
		protected virtual void CarerSelected(object sender, CarerInfoVM carer)
		{
		}

		protected virtual void TagSelected(object sender, TagVM tag)
		{
		}

		protected virtual void EvSoundSelected(object sender, EventSoundVM evSnd)
		{
		}

		/// <summary>
		/// Starts the carer chain: GetCarersCompleted, then GetCarerPositions, then (possibly)
		/// GetCarerPositionsCompleted, and finally SetCarerList.
		/// </summary>
		protected virtual void GetCarers()
		{
			GetCarersAsync().ContinueWith(GetCarersCompleted);
		}
		/// <summary>
		/// Positions are fetched only for an organization user on an organization event; in every
		/// other case the list is built straight from the carers. dbModel must already be set.
		/// </summary>
		protected virtual void GetCarerPositions()
		{
			if (IsOrganizationUser && dbModel.IsOrganizationEvent)
			{
				GetCarerPositionsAsync().ContinueWith(GetCarerPositionsCompleted);
			}
			else
			{
				SetCarerList();
			}
		}

		protected override void Save()
		{
		}

		protected virtual void LoadTasks()
		{
		}

        #region ModelRefresher
        /// <summary>
        /// For a real id, the image source gets a factory that blocks on GetEventImageDataAsync and
        /// rewinds the stream before returning it, so the image is read from the start. For
        /// Guid.Empty it falls back to the default resource for the current event type. _ImageID is
        /// updated afterwards in both cases.
        /// </summary>
        protected void SetSelectedImage(Guid id)
		{
			if (id != Guid.Empty)
			{
				ImageSrc = ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
				{
					Stream result = GetEventImageDataAsync(id).Result;

					if (result != null)
						result.Position = 0;// Stream position might have been changed by the streaming process.					

					return result;
				});
			}
			else
			{
				var imageName = EventType == EventTypes.Call ? Constants.DefaultCallEventImage : Constants.DefaultGeneralEventImage;
				ImageSrc = ImageUtility.GlobalInstance.ImageSourceFromResourceFile(imageName);
			}

			_ImageID = id;
		}

		/// <summary>
		/// Brings the form back in line with the child view-models (follow-up, images, recurrence,
		/// reminder) and starts any list loads that have not happened yet. Each list is fetched
		/// only while it is still null, so repeated calls do not reload it.
		/// </summary>
		public void RefreshModel()
		{
			// For an existing event, the confirmation settings are copied from dbModel back into
			// FollowUpVM, so values the follow-up editor holds but that are not in dbModel are
			// replaced.
			if (!IsEventNew())
			{
				FollowUpVM.ConfirmationAtTheBeginning = dbModel.Confirmation == EventConfirmationType.AtTheBeginning;
				FollowUpVM.RequiresConfirmation = dbModel.ConfirmationRequired;
			}
			if (eventTypeImages != null && eventTypeImages.SelItem != null)
			{
				SetSelectedImage(eventTypeImages.SelItem.ID);
			}

			// Only new events load carers here; existing events start that load from
			// GetEventDetailsCompleted instead.
			if (CarerList == null && IsEventNew())
			{
				GetCarers();
			}

			if (TagList == null)
			{
				GetTagsAsync().ContinueWith(GetTagsCompleted);
			}

			if (SoundList == null)
			{
				GetEventSoundsAsync().ContinueWith(GetEventSoundsCompleted);
			}

			SetSharedProfilesText();

			// Needs eventRecurrenceVM and ReminderVM to be set; both labels are regenerated from
			// their current editor state.
			RecurrenceTypeLabel = eventRecurrenceVM.GenerateRecurrenceLabel();
			ReminderTypeLabel = ReminderVM.GenerateLabel();
			NotifyPropertyChanged(nameof(SingleRecurrenceProfileEvent));
			NotifyPropertyChanged(nameof(StatusSeriesBtnVisible));
			NotifyPropertyChanged(nameof(ShowEventsStatus));
			NotifyPropertyChanged(nameof(IsShared));
			NotifyPropertyChanged(nameof(IsRecurrenceDropdownDisabled));
			NotifyPropertyChanged(nameof(RequiresConfirmation));
		}

		/// <summary>
		/// An event counts as new when there is no ExistingEvent or its id is still Guid.Empty.
		/// </summary>
		bool IsEventNew() => ExistingEvent == null || ExistingEvent.ID == Guid.Empty;

		#endregion

		/// <summary>
		/// The list positions are the values EventActionIndex uses: 0 is none, 1 is photos and 2
		/// (organization events only) is organization photos. Any index of 1 or more forces
		/// HideEventSwitchState on.
		/// </summary>
		protected void SetEventActions()
		{
			if (dbModel.IsOrganizationEvent)
			{
				EventActionList = new List<string>() { AppResources.NoneSelectedBraces, AppResources.Photos, AppResources.OrganizationPhotos };
			}
			else
			{
				EventActionList = new List<string>() { AppResources.NoneSelectedBraces, AppResources.Photos };

			}
		}

		protected void SetEventTypes()
		{
			EventTypesList = new List<string>() { AppResources.EventTypeGeneral, AppResources.EventTypeCall };
		}

		/// <summary>
		/// An end time earlier than the start time is taken to mean the next day. For example, a
		/// start of 22:00 and an end of 01:00 gives an EndDate one day after OccurrenceDate and
		/// shows the end date. Equal times stay on the same day.
		/// </summary>
		protected void CorrectEndTimeDate()
		{
			if (EndTime < StartTime)
			{
				EndDate = OccurrenceDate.Date.AddDays(1) + EndTime;
				EndDateVisible = true;
			}
			else
			{
				EndDate = OccurrenceDate.Date + EndTime;
				EndDateVisible = false;
			}
		}

		#region CarerList

		/// <summary>
		/// Skips entries with neither a name nor a profile name, and skips organization carers
		/// unless the event is an organization event. The display name prefers ProfileName. Results
		/// are appended to carersAndPositions, so each call adds to what is already there.
		/// </summary>
		private void GetCarersCompleted(Task<IEnumerable<ProfileCarerModel>> task)
		{
			if (task.Status == TaskStatus.RanToCompletion)
			{
				carersAndPositions.AddRange(task.Result.Where(el => (!string.IsNullOrWhiteSpace(el.Name) || !string.IsNullOrWhiteSpace(el.ProfileName)) && (!el.OrganizationUser || dbModel.IsOrganizationEvent)).Select(el => new CarerInfoVM
				{
					Id = el.CarerId,
					Name = !string.IsNullOrWhiteSpace(el.ProfileName) ? el.ProfileName : el.Name,
					CarerSelected = CarerSelected,
					IsOrganizationCarer = el.OrganizationUser
				}).ToList());

				// For a new event, the service switch defaults to on for organization users;
				// ExistingEvent must not be null here.
				if (ExistingEvent.ID == Guid.Empty)
				{
					ServiceEventSwitchState = IsOrganizationUser;
				}

				GetCarerPositions();
			}
			else
			{
				// Positions are requested even when loading carers did not succeed, so a list is
				// still built.
				GetCarerPositions();
			}
		}

		/// <summary>
		/// A failed position load builds the list from carers alone.
		/// </summary>
		private void GetCarerPositionsCompleted(Task<IEnumerable<CarerPositionModel>> task)
		{
			if (task.Status != TaskStatus.RanToCompletion)
			{
				SetCarerList();
			}
			else
			{
				SetCarerList(task.Result);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// An organization event whose original date has passed keeps its start date locked; every
		/// other event needs only modify permission.
		/// </summary>
		public virtual bool StartDateEnabled => dbModel.IsOrganizationEvent ? !IsInThePast && HasModifyPermission : HasModifyPermission;

		/// <summary>
		/// Compares only the date parts, so an event that began yesterday is in the past, while one
		/// from earlier today is not.
		/// </summary>
		public bool IsInThePast => originalOccurrenceDate.Date < DateTime.Now.Date;

		#region Event Details

		/// <summary>
		/// The values are compared as references, so setting a new image source object raises a
		/// notification even if the picture is the same.
		/// </summary>
		public object ImageSrc
		{
			get
			{
				return _ImageSrc;
			}
			set
			{
				if (_ImageSrc != value)
				{
					_ImageSrc = value;
					NotifyPropertyChanged(nameof(ImageSrc));
				}
			}
		}

		string _EventTitle;
		/// <summary>
		/// SaveCommand is re-queried on every change because CanSave depends on the title.
		/// </summary>
		public string EventTitle
		{
			get
			{
				return _EventTitle;
			}
			set
			{
				if (_EventTitle != value)
				{
					_EventTitle = value;
					((Command)SaveCommand).CanActionInvalid();
					NotifyPropertyChanged(nameof(EventTitle), alsoFullUpdate: true);
					NotifyPropertyChanged(nameof(TitleValidated), alsoFullUpdate: true);
					NotifyPropertyChanged(nameof(TitleTooLongForDisplay), alsoFullUpdate: true);
				}
			}
		}

		public bool TitleValidated
		{
			get
			{
				return !string.IsNullOrWhiteSpace(EventTitle);
			}
		}

		/// <summary>
		/// True only for a title that is not blank and has more than 32 characters: 33 characters
		/// give true, and 32 give false.
		/// </summary>
		public bool TitleTooLongForDisplay
		{
			get
			{
				return !string.IsNullOrWhiteSpace(EventTitle) &&
						EventTitle.Length > 32;
			}
		}

		string _EventDescription;
		/// <summary>
		/// The counter is clamped at zero: 480 characters show "20" and 520 show "0". Setting null
		/// leaves the counter at its previous value.
		/// </summary>
		public string EventDescription
		{
			get
			{
				return _EventDescription;
			}
			set
			{
				if (_EventDescription != value)
				{
					_EventDescription = value;
					if (_EventDescription != null)
					{
						var count = maxDescriptionLength - _EventDescription.Length >= 0 ? maxDescriptionLength - _EventDescription.Length : 0;
						DescriptionCharacterLeftText = count.ToString();
					}
					NotifyPropertyChanged(nameof(EventDescription), true);
					NotifyPropertyChanged(nameof(DescriptionCharacterLeftText), true);
				}

			}
		}

		/// <summary>
		/// Takes the date from one read of DateTime.Now and the whole minutes from a second read,
		/// drops the seconds, and rounds the result on a five-minute grid with Unspecified kind.
		/// </summary>
		protected static DateTime NowRounded
		{
			get
			{
				DateTime res = DateTime.Now;
				res = res.Date;
				res = res.AddMinutes((int)DateTime.Now.TimeOfDay.TotalMinutes);
				return DateAndTime.RoundToNearest(new DateTime(res.Ticks, DateTimeKind.Unspecified), TimeSpan.FromMinutes(5));
			}
		}

		/// <summary>
		/// For an organization event, the picker's minimum is the earlier of the occurrence date
		/// and today, so a date that has already passed can still be shown: an occurrence three
		/// days ago gives that day, and one next week gives today. Other events have no lower
		/// limit.
		/// </summary>
		public DateTime MinimumDate
		{
			get
			{
				if (dbModel.IsOrganizationEvent) {
					return OccurrenceDate.Date < DateTime.Now.Date ? OccurrenceDate.Date : DateTime.Now.Date;
				} else {
					return DateTime.MinValue.Date;
				}
			}
		}

		DateTime _OccurrenceDate;
		/// <summary>
		/// The time part is stripped, and the end date and default week of month are recalculated.
		/// FirstOccurrence is moved only for a new event, or when it still equals the original
		/// occurrence date and time exactly. The recurrence start follows when the series started
		/// on the original date.
		/// </summary>
		public DateTime OccurrenceDate
		{
			get
			{
				return _OccurrenceDate;
			}
			set
			{
				if (_OccurrenceDate != value)
				{
					_OccurrenceDate = new DateTime(value.Date.Ticks, DateTimeKind.Unspecified);
					CorrectEndTimeDate();
					SetDefaultWeekOfMonth();
					NotifyPropertyChanged(nameof(OccurrenceDate), true);
					if ((ExistingEvent == null || ExistingEvent.ID == Guid.Empty) || dbModel.FirstOccurrence == originalOccurrenceDate)
						dbModel.FirstOccurrence = OccurrenceDate.Date.Add(StartTime);

					var seriesStart = dbModel.EventScheduleMasterId.HasValue ? dbModel.SeriesStart : dbModel.FirstOccurrence;
					if (seriesStart.Date == originalOccurrenceDate.Date)
					{
						eventRecurrenceVM.StartDate = OccurrenceDate.Date;
					}
					((Command)SaveCommand).CanActionInvalid();
					NotifyPropertyChanged(nameof(StartDateEnabled), true);
				}
			}
		}

		DateTime _EndDate;
		/// <summary>
		/// When the new end passes the recurrence ValidTo, it pushes ValidTo forward, so a series
		/// never ends before its first occurrence does.
		/// </summary>
		public DateTime EndDate
		{
			get
			{
				return _EndDate;
			}
			private set
			{
				if (_EndDate != value)
				{
					_EndDate = new DateTime(value.Ticks, DateTimeKind.Unspecified);
					if(_EndDate > eventRecurrenceVM.ValidTo)
					{
						eventRecurrenceVM.ValidTo = _EndDate;
					}
					NotifyPropertyChanged(nameof(EndDate), true);
				}
			}
		}

		protected bool _EndDateVisible;
		/// <summary>
		/// A full-day event never shows an end date, whatever CorrectEndTimeDate decided.
		/// </summary>
		public bool EndDateVisible
		{
			get
			{
				return _EndDateVisible && !FullDay;
			}
			private set
			{
				if (_EndDateVisible != value)
				{
					_EndDateVisible = value;
					NotifyPropertyChanged(nameof(EndDateVisible), true);
				}
			}
		}

		TimeSpan _StartTime;
		/// <summary>
		/// Keeps the duration: the gap is measured with the old start before it is replaced. For
		/// example, 09:00 to 10:30 moved to 23:00 gives a gap of 1:30 and an end of 00:30, and
		/// CorrectEndTimeDate then puts the end on the next day. _EndTime is written directly, so
		/// the EndTime setter does not run.
		/// </summary>
		public TimeSpan StartTime
		{
			get
			{
				return _StartTime;
			}
			set
			{
				if (_StartTime != value)
				{
					TimeSpan diffTime = (EndDate.Date.Add(EndTime) - OccurrenceDate.Date.Add(_StartTime));
					_StartTime = value;

					_EndTime = OccurrenceDate.Date.Add(_StartTime).Add(diffTime).TimeOfDay;
					NotifyPropertyChanged(nameof(EndTime), true);

					CorrectEndTimeDate();
					NotifyPropertyChanged(nameof(StartTime), true);
				}
			}
		}

		TimeSpan _EndTime;
		/// <summary>
		/// Changing only the end leaves the start alone and moves the end date to the right day.
		/// </summary>
		public TimeSpan EndTime
		{
			get
			{
				return _EndTime;
			}
			set
			{
				if (_EndTime != value)
				{
					_EndTime = value;
					CorrectEndTimeDate();
					NotifyPropertyChanged(nameof(EndTime), true);
				}
			}
		}

		bool _FullDay;
		/// <summary>
		/// EndDateVisible reads FullDay, so it is notified here together with NotFullDay.
		/// </summary>
		public bool FullDay
		{
			get
			{
				return _FullDay;
			}
			set
			{
				if (_FullDay != value)
				{
					_FullDay = value;
					NotifyPropertyChanged(nameof(FullDay), true);
					NotifyPropertyChanged(nameof(NotFullDay), true);
					NotifyPropertyChanged(nameof(EndDateVisible), true);
				}
			}
		}

		public bool NotFullDay => !_FullDay;

		protected object _Color;
		public object Color
		{
			get
			{
				return _Color;
			}
			set
			{
				if (_Color != value)
				{
					_Color = value;
					NotifyPropertyChanged(nameof(Color));
				}
			}
		}

		public IList<TagVM> TagList { get; set; }

		/// <summary>
		/// Tags are editable only in a visible section and after GetTagsCompleted has turned
		/// eventTagsEnabled on.
		/// </summary>
		public bool EventTagsEnabled => IsSectionVisibleForType && eventTagsEnabled;

		protected bool eventTagsEnabled = false;

		string _TagName;
		public string TagName
		{
			get
			{
				return _TagName;
			}
			set
			{
				if (_TagName != value)
				{
					_TagName = value;
					NotifyPropertyChanged(nameof(TagName));
				}
			}
		}

		string _RecurrenceTypeLabel;
		public string RecurrenceTypeLabel
		{
			get
			{
				return _RecurrenceTypeLabel;
			}
			set
			{
				if (_RecurrenceTypeLabel != value)
				{
					_RecurrenceTypeLabel = value;
					NotifyPropertyChanged(nameof(RecurrenceTypeLabel));
				}
			}
		}

		string _reminderTypeLabel;
		/// <summary>
		/// This setter has no equality check, so every assignment raises both notifications.
		/// IsRecurrenceDropdownDisabled is included because it depends on the reminder count.
		/// </summary>
		public string ReminderTypeLabel
		{
			get
			{
				return _reminderTypeLabel;
			}
			set
			{
				_reminderTypeLabel = value;
				NotifyPropertyChanged(nameof(ReminderTypeLabel));
				NotifyPropertyChanged(nameof(IsRecurrenceDropdownDisabled));
			}
		}

		/// <summary>
		/// A read-only existing event shows a generic staff label. Otherwise the modifier is looked
		/// up by id in CarerList. The result is an empty string when no modifier is stored, the
		/// carer list is not loaded yet, or no entry matches.
		/// </summary>
		public string ModifiedText
		{
			get
			{
				string res = string.Empty;
				if (dbModel != null && dbModel.ModifiedById != null) {
					if (ExistingEvent != null && ExistingEvent.Readonly) {
						return string.Format(AppResources.LastEditedOn_, dbModel.ModifiedAt.ToString("D"), AppResources.StaffMember);
					}
					if (CarerList != null) {
						var carer = CarerList.FirstOrDefault(c => c.Id == dbModel.ModifiedById);

						if (carer != null) {
							return string.Format(AppResources.LastEditedOn_, dbModel.ModifiedAt.ToString("D"), carer.Name);
						}
					}
				}
				return res;
			}
		}

		bool _AcknowledgeSwitchState;
		public bool AcknowledgeSwitchState
		{
			get
			{
				return _AcknowledgeSwitchState;
			}
			set
			{
				if (_AcknowledgeSwitchState != value)
				{
					_AcknowledgeSwitchState = value;
					NotifyPropertyChanged(nameof(AcknowledgeSwitchState), true);
				}
			}
		}

		protected List<CarerInfoVM> carersAndPositions;
		bool _AssistanceSwitchState;
		/// <summary>
		/// Turning it on sets the label to the selected carer's name, or to "no one" when nothing
		/// with an id is selected. Turning it off clears the label and selects only the entries
		/// whose Id is null. The list is changed only once CarerList exists.
		/// </summary>
		public bool AssistanceSwitchState
		{
			get
			{
				return _AssistanceSwitchState;
			}
			set
			{
				if (_AssistanceSwitchState != value)
				{
					_AssistanceSwitchState = value;

					if (CarerList != null)
					{
						var selectedAssistCarer = CarerList.FirstOrDefault(c => c.Selected);
						AssistanceCarrer = _AssistanceSwitchState ? (selectedAssistCarer == null || selectedAssistCarer.Id == null ? AppResources.NoOneSelected : selectedAssistCarer.Name) : null;

						if (!_AssistanceSwitchState)
						{
							foreach (var carer in CarerList)
							{
								carer.Selected = carer.Id == null;
							}
						}

						NotifyPropertyChanged(nameof(AssistanceCarrer), true);
					}
					NotifyPropertyChanged(nameof(AssistanceSwitchState), true);
				}
			}
		}

		/// <summary>
		/// A missing ExistingEvent counts as not grouping.
		/// </summary>
		public bool NotGroupingEvent => ExistingEvent == null || !ExistingEvent.GroupingEvent;

		#endregion

		#region  Reminders

		public IList<CarerInfoVM> CarerList { get; set; }

		public string AssistanceCarrer { get; set; }

		/// <summary>
		/// Once any reminder is set, the recurrence choice is locked even on an editable form.
		/// </summary>
		public bool IsRecurrenceDropdownDisabled => IsDisabled || ReminderVM.RemindersCount > 0;

		#endregion

		#region Information Cards

		#region Properties

		/// <summary>
		/// Reading this without a model gives false, but the setter writes to dbModel directly.
		/// </summary>
		public bool ShowInfoCardOnEventPopup
		{
			get => dbModel != null ? dbModel.AutoShowInfoCard : false;
			set => dbModel.AutoShowInfoCard = value;
		}
		public string InfoCardName { get; set; }
		public IList<InfoCardItemVM> InfoCards { get; set; }

		public bool EmptyListInfoVisible { get; set; }

        /// <summary>
        /// The message is chosen by network state at the moment of reading. It is null while the
        /// list has entries.
        /// </summary>
        public string EmptListInfoText => EmptyListInfoVisible ? (NetworkControl.GlobalInstance.Connected() ? AppResources.NoInfocardAssociatedWithProfile : AppResources.TurnOnInternetToSeeAvailableInfoCards) : null;

        #endregion

        #endregion

        #region Sharing With

        public string ShareWithLabel { get; set; }

		public string SharedProfilesText { get; set; }

		#endregion

		#region Event type and related options

		public IList<string> EventTypesList { get; set; }

		int _EventTypeValue;
		/// <summary>
		/// Sends the change through EventType, so OnEventTypeChanged runs exactly once whichever
		/// property the view binds.
		/// </summary>
		public int EventTypeValue
		{
			get
			{
				return _EventTypeValue;
			}
			set
			{
				if (_EventTypeValue != value)
				{
					EventType = (EventTypes)value;
				}
			}
		}

		/// <summary>
		/// OnEventTypeChanged runs before the notifications; the title, tag and image changes it
		/// makes are queued through uiThreadRunner.
		/// </summary>
		public EventTypes EventType
		{
			get
			{
				return (EventTypes)_EventTypeValue;
			}
			set
			{
				if (_EventTypeValue != (int)value)
				{
					_EventTypeValue = (int)value;
					OnEventTypeChanged(value);
					NotifyPropertyChanged(nameof(EventType));
					NotifyPropertyChanged(nameof(AllSectionsVisible));
					NotifyPropertyChanged(nameof(IsSectionVisibleForType));
					NotifyPropertyChanged(nameof(RequiresConfirmation));
					NotifyPropertyChanged(nameof(IsRecurrenceSectionVisible));
					NotifyPropertyChanged(nameof(IsReminderSectionVisible));
					NotifyPropertyChanged(nameof(IsNotGroupingEventSectionVisible));
					NotifyPropertyChanged(nameof(IsEventStatusSectionVisible));
					NotifyPropertyChanged(nameof(IsEventSharingSectionVisible));
					NotifyPropertyChanged(nameof(IsEventDisplayOptionsSectionVisible));
					NotifyPropertyChanged(nameof(IsInfoCardSectionVisible));
					NotifyPropertyChanged(nameof(ShowMoreVisible));
					NotifyPropertyChanged(nameof(ShowLessVisible));
				}
			}
		}

		#endregion

		#region Event actions

		public IList<string> EventActionList { get; set; }

		int _EventActionIndex;
		/// <summary>
		/// Choosing any action (index 1 or more) turns hiding on and disables the hide switch;
		/// going back to 0 turns hiding off again.
		/// </summary>
		public int EventActionIndex
		{
			get
			{
				return _EventActionIndex;
			}
			set
			{
				if (_EventActionIndex != value)
				{
					_EventActionIndex = value;
					HideEventSwitchState = _EventActionIndex >= 1;
					NotifyPropertyChanged(nameof(EventActionIndex), true);
					NotifyPropertyChanged(nameof(HideEventSwitchEnabled), true);
				}
			}
		}

		public bool HideEventSwitchEnabled => EventActionIndex < 1 && HasEventDisplayOptionsPurchased && !IsDisabled;

		#endregion


		bool _ButtonsEnabled;
		public bool ButtonsEnabled
		{
			get
			{
				return _ButtonsEnabled;
			}
			set
			{
				if (_ButtonsEnabled != value)
				{
					_ButtonsEnabled = value;
					NotifyPropertyChanged(nameof(ButtonsEnabled));
				}
			}
		}

		/// <summary>
		/// Applies only to saved organization events; every other event returns false. With no date
		/// given, the original occurrence date is used, and only calendar days are compared, so
		/// yesterday counts as past and earlier today does not.
		/// </summary>
		public bool IsPastEvent(DateTime? date = null)
		{
			if ((dbModel?.IsOrganizationEvent ?? false) && ExistingEvent.ID != Guid.Empty)
			{
				if (date == null)
				{
					date = originalOccurrenceDate;
				}
				return DateTime.Now.Date > date.Value.Date;
			}
			return false;
		}

		#region SoundEvents
		public IList<EventSoundVM> SoundList { get; set; }

		public string EventSoundLabel { get; set; }

		private bool _PlaySoundBtnVisible;
		/// <summary>
		/// A grouping event never shows the play button, whatever was stored here.
		/// </summary>
		public bool PlaySoundBtnVisible
		{
			get
			{
				return _PlaySoundBtnVisible && NotGroupingEvent;
			}
			set
			{
				if (_PlaySoundBtnVisible != value)
				{
					_PlaySoundBtnVisible = value;
					((Command)PlaySoundCommand).CanActionInvalid();
					NotifyPropertyChanged(nameof(PlaySoundBtnVisible));
				}
			}
		}

		Guid? _EventSoundId = null;
		/// <summary>
		/// Raises a notification on every assignment, including an assignment of the same value.
		/// </summary>
		public Guid? EventSoundId
		{
			get => _EventSoundId;
			set
			{
				_EventSoundId = value;
				NotifyPropertyChanged(nameof(EventSoundId));
			}
		}

		#endregion

		#region Settings

		bool _HideEvTimeSwitchState;
		public bool HideEvTimeSwitchState
		{
			get
			{
				return _HideEvTimeSwitchState;
			}
			set
			{
				if (_HideEvTimeSwitchState != value)
				{
					_HideEvTimeSwitchState = value;
					NotifyPropertyChanged(nameof(HideEvTimeSwitchState));
				}
			}
		}

		bool _HideEventSwitchState;
		public bool HideEventSwitchState
		{
			get
			{
				return _HideEventSwitchState;
			}
			set
			{
				if (_HideEventSwitchState != value)
				{
					_HideEventSwitchState = value;
					NotifyPropertyChanged(nameof(HideEventSwitchState));
				}
			}
		}

		bool _DisableModificationSwitchState;
		public bool DisableModificationSwitchState
		{
			get
			{
				return _DisableModificationSwitchState;
			}
			set
			{
				if (_DisableModificationSwitchState != value)
				{
					_DisableModificationSwitchState = value;
					NotifyPropertyChanged(nameof(DisableModificationSwitchState));
				}
			}
		}

		bool _ServiceEventSwitchState;
		public bool ServiceEventSwitchState
		{
			get
			{
				return _ServiceEventSwitchState;
			}
			set
			{
				if (_ServiceEventSwitchState != value)
				{
					_ServiceEventSwitchState = value;
					NotifyPropertyChanged(nameof(ServiceEventSwitchState));
				}
			}
		}

		#endregion

		#region Event Status

		public string DescriptionCharacterLeftText { get; set; }

		public IList<EventInfoVM> SeriesStatus { get; set; }

		/// <summary>
		/// Shown only for a saved event (dbModel must be set) that repeats; the two variants below
		/// split it by IsDisabled.
		/// </summary>
		public bool StatusSeriesBtnVisible => dbModel.Id != Guid.Empty && eventRecurrenceVM.RecurrenceType != IntervalTypes.Single;

		public bool StatusSeriesBtnVisibleReadOnly => StatusSeriesBtnVisible && IsDisabled;

		public bool StatusSeriesBtnVisibleEditable => StatusSeriesBtnVisible && !IsDisabled;

		DateTime _EditSeriesStatusDateFrom;
		DateTime _EditSeriesStatusDateTo;

		/// <summary>
		/// Stored as a date only. Every real change fetches the series statuses again while the
		/// series button is visible. GetEventDetailsCompleted may set both ends, which can start
		/// two fetches.
		/// </summary>
		public DateTime EditSeriesStatusDateFrom
		{
			get
			{
				return _EditSeriesStatusDateFrom.Date;
			}
			set
			{
				if (_EditSeriesStatusDateFrom.Date != value.Date)
				{
					_EditSeriesStatusDateFrom = value.Date;

					if (StatusSeriesBtnVisible)
						GetSeriesStatus();

					NotifyPropertyChanged(nameof(EditSeriesStatusDateFrom));
				}
			}
		}

		public DateTime EditSeriesStatusDateTo
		{
			get
			{
				return _EditSeriesStatusDateTo.Date;
			}
			set
			{
				if (_EditSeriesStatusDateTo.Date != value.Date)
				{
					_EditSeriesStatusDateTo = value.Date;

					if (StatusSeriesBtnVisible)
						GetSeriesStatus();

					NotifyPropertyChanged(nameof(EditSeriesStatusDateTo));
				}
			}
		}

		/// <summary>
		/// A snapshot of id, done and cancelled for each row, taken when SeriesStatus is built;
		/// this class only writes it.
		/// </summary>
		protected IList<Tuple<Guid, bool, bool>> copiedSeriesStatus;
		#endregion

		public virtual bool IsDeleteButtonVisible => true;

		public string PageTitle { get; set; }

		/// <summary>
		/// Reads and writes straight through to dbModel, so it needs a loaded model.
		/// </summary>
		public bool Special
        {
            get => dbModel.Special;
            set
            {
                if (dbModel.Special != value)
                {
                    dbModel.Special = value;
                    NotifyPropertyChanged(nameof(Special), true);
                }
            }
        }

		public bool JournalEntryRequiredOnDone
        {
            get => dbModel.JournalEntryRequiredOnDone;
            set
            {
                if (dbModel.JournalEntryRequiredOnDone != value)
                {
                    dbModel.JournalEntryRequiredOnDone = value;
                    NotifyPropertyChanged(nameof(JournalEntryRequiredOnDone), true);
                }
            }
        }

		TagVM _DefaultTag;
		/// <summary>
		/// Sets the form colour from the tag and stores the tag's colour value in dbModel; clearing
		/// the tag makes the colour transparent and the stored value null.
		/// </summary>
		public TagVM DefaultTag
		{
			get => _DefaultTag;
			set
			{
				if (_DefaultTag != value)
				{
					_DefaultTag = value;
					Color = _DefaultTag != null ? DefaultTag.Color : Drawing.GlobalInstance.ColorTransparent;
					dbModel.Color = _DefaultTag?.ColorValue;
					NotifyPropertyChanged(nameof(DefaultTag), true);
				}
			}
		}

		/// <summary>
		/// SelectedTags builds a new list on every read, so callers get a snapshot rather than a
		/// live view.
		/// </summary>
		public bool ShowDefaultTag => SelectedTags.Any();

		public IList<TagVM> SelectedTags => TagList?.Where(t => t.Selected).ToList() ?? new List<TagVM>();

		#region Commands

		public ICommand AsistanceTappedCommand { get; set; }
		public ICommand InfoCommand { get; set; }
		public ICommand InfoSharingCommand { get; set; }
		public ICommand InfoFollowupCommand { get; set; }
		public ICommand InfoAssistanceCommand { get; set; }
		public ICommand InfoStatusCommand { get; set; }
		public ICommand PlaySoundCommand { get; set; }
		public ICommand ChangeSectionsVisibilityCommand { get; set; }
		#endregion

		#endregion

		#region Control visibility properties

		public event EventHandler<string> OnInfoCardWarningClicked;

		#endregion


		#region Events
		/// <summary>
		/// Raised whenever Share with screen should be navigated to.
		/// </summary>
		public EventHandler<ShowShareWithScreenEventArgs> ShowShareWithScreen;

		/// <summary>
		/// These nested argument classes carry the child view-model that the navigation handler
		/// should show.
		/// </summary>
		public class ShowShareWithScreenEventArgs : EventArgs
		{
			public ProfileSharedListVM SharedProfModel { get; set; }
		}

		/// <summary>
		/// Raised whenever Event type selection screen should be navigated to.
		/// </summary>
		public EventHandler<ShowEventImageListScreenEventArgs> ShowEventImageListScreen;

		public class ShowEventImageListScreenEventArgs : EventArgs
		{
			public EventImageListVM EventImagesModel { get; set; }
		}

		/// <summary>
		/// Raised whenever Event recurrence options screen should be navigated to.
		/// </summary>
		public EventHandler<ShowEventRecurrenceOptScreenEventArgs> ShowEventRecurrenceOptScreen;

		public class ShowEventRecurrenceOptScreenEventArgs : EventArgs
		{
			public RecurrenceVM EventRecccurenceModel { get; set; }
		}

		public EventHandler InfoScreen;

		public EventHandler<ShowInfoDialogEventArgs> InfoPopup;

		#endregion

		/// <summary>
		/// A sound choice with two flags. UserSelected stands for a tap and raises SoundSelected.
		/// Selected is set from code and changes both flags without raising the callback.
		/// </summary>
		public class EventSoundVM : System.ComponentModel.INotifyPropertyChanged
		{
			public Guid? Id { get; set; }
			public string Name { get; set; }
			public EventHandler<EventSoundVM> SoundSelected;
			bool _UserSelected = false;
			/// <summary>
			/// Going from false to true sets both flags and raises the callback. Setting false
			/// while it is true raises the callback without changing either flag. A notification is
			/// raised on every assignment.
			/// </summary>
			public bool UserSelected
			{
				get
				{
					return _UserSelected;
				}
				set
				{
					if (_UserSelected != value && value)
					{
						_UserSelected = value;
						_Selected = value;
						SoundSelected?.Invoke(this, this);
					}
					else if(!value && _UserSelected)
					{
						SoundSelected?.Invoke(this, this);
					}
					NotifyPropertyChanged(nameof(UserSelected));
				}
			}

			bool _Selected;
			public bool Selected
			{
				get
				{
					return _Selected;
				}
				// Keeps the two flags equal but notifies only UserSelected, which is the flag the
				// item view binds to.
				set
				{
					if (_Selected != value)
					{
						_Selected = value;
						_UserSelected = value;
						NotifyPropertyChanged(nameof(UserSelected));
					}
				}
			}

			public ICommand PlaySoundCommand { get; set; }

			public bool PlayVisible { get; set; }

			protected void NotifyPropertyChanged(String propertyName = "")
			{
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		}

		#region Lists Loading

		protected IViewLoader viewLoader;

		protected JaltaLin.API.Business.Contracts.IEventInfoHelper eventInfoHelper;

		/// <summary>
		/// Builds the list shown to the user in this order: the first entry of carersAndPositions,
		/// the positions, a separator when there are positions and more than one carer,
		/// organization carers, a separator when both groups have entries, then the other carers.
		/// Entries with a null Id are left out of the two carer groups.
		/// </summary>
		private void SetCarerList(IEnumerable<CarerPositionModel> positions = null)
		{
			// The separator uses Guid.Empty rather than null, so the Id != null filters do not
			// exclude it.
			var defaultCarer = new CarerInfoVM
			{
				Id = Guid.Empty,
				Name = "------------------",
				IsSeparator = true
			};

			var carers = new List<CarerInfoVM>() { carersAndPositions.FirstOrDefault() };
			if (positions != null && positions.Any())
			{
				carers.AddRange(positions.Select(p => new CarerInfoVM
				{
					Id = p.Id,
					Name = p.Name,
					CarerSelected = CarerSelected,
					IsCarerPosition = true
				}).ToList());

				if (carersAndPositions.Count() > 1)
					carers.Add(defaultCarer);
			}


			var orgCarers = carersAndPositions.Where(c => c.Id != null && c.IsOrganizationCarer).ToList();
			var otherCarers = carersAndPositions.Where(c => c.Id != null && !c.IsOrganizationCarer).ToList();
			carers.AddRange(orgCarers);
			if (orgCarers.Any() && otherCarers.Any())
				carers.Add(defaultCarer);
			carers.AddRange(otherCarers);

			// Selection happens on the UI thread. The stored carer, or failing that the stored
			// position, is selected when it is present. A new event or one with nothing stored
			// selects the first entry. A stored id that is not in the list gets a generic carer
			// label while assistance is on.
			uiThreadRunner(() =>
			{
				CarerList = carers;

				var dbCarerId = dbModel.CarerId ?? dbModel.CarerPositionId;
				var selCarer = CarerList.FirstOrDefault(c => c.Id != null && c.Id == dbCarerId);

				if (selCarer != null)
				{
					selCarer.Selected = true;
					AssistanceCarrer = selCarer.Name;
				}
				else if (ExistingEvent.ID == Guid.Empty || dbCarerId == null)
				{
					CarerList.First().Selected = true;
					AssistanceCarrer = AppResources.NoOneSelected;
				}
				else
				{
					AssistanceCarrer = _AssistanceSwitchState ? (IsOrganizationUser ? AppResources.OtherCarer : AppResources.StaffMember) : null;
				}

				NotifyPropertyChanged(nameof(CarerList));
				NotifyPropertyChanged(nameof(AssistanceCarrer));
				NotifyPropertyChanged(nameof(ModifiedText));
				((Command)AsistanceTappedCommand).CanActionInvalid();
			});
		}

		/// <summary>
		/// All of this runs on the UI thread. TagList is replaced with an empty list even when
		/// loading fails, so RefreshModel will not request tags again.
		/// </summary>
		private void GetTagsCompleted(Task<IEnumerable<TagModel>> task)
		{
			uiThreadRunner(() =>
			{
				TagList = new List<TagVM>();
				if (task.Status == TaskStatus.RanToCompletion)
				{
					((List<TagVM>)TagList).AddRange(task.Result.Where(t => t.EventTag).Select(el =>
					{
						var newEL = new TagVM
						{
							Id = el.Id,
							Name = CultureSettings.GetTagName(el.ResourceKey, el.Name),
							Global = !string.IsNullOrWhiteSpace(el.ResourceKey),
							Enabled = true
						};
						// Adding 0xff000000 makes the stored 24-bit colour fully opaque, so
						// 0x336699 becomes 0xFF336699. A null colour is shown as transparent.
						newEL.Color = el.Color == null ? Drawing.GlobalInstance.ColorTransparent : Drawing.GlobalInstance.ColorFromUint((uint)(0xff000000 + (el.Color ?? 0)));
						newEL.ColorValue = el.Color;
						newEL.Selected = dbModel.Tags?.Contains(el.Id) ?? false;
						newEL.TagSelected = TagSelected;
						newEL.CanEdit = CanModify;
						newEL.EventTag = el.EventTag;
						newEL.JournalTag = el.JournalTag;
						newEL.ProfileTag = el.ProfileTag;

						return newEL;
					}).ToList());

					// The separator is not global, so the sort below places it among the
					// non-global tags by its name.
					if (TagList.Any(t => t.Global))
					{
						TagList.Add(new TagVM
						{
							Name = "------------------",
							Enabled = false,
							CanEdit = false,
							Global = false,
							Color = Drawing.GlobalInstance.ColorTransparent,
						});
					}

					// Global tags come first, each group ordered by name; SetTagsFromDb then
					// selects tags again on the sorted list.
					TagList = TagList.OrderByDescending(ct => ct.Global).ThenBy(ct => ct.Name).ToList();

					SetTagsFromDb();

					// Organization users wait for the organization config to decide whether event
					// tags can be edited; everyone else gets them enabled straight away.
					if (dbService.OrganizationUser)
					{
						dbService.GetOrganizationConfig().ContinueWith(t =>
							{
								if (t.Status == TaskStatus.RanToCompletion)
								{
									eventTagsEnabled = TagVM.TagsEnabled(t.Result, TagType.EventTag, TagList, true);

									this.uiThreadRunner(() =>
									{
					                    NotifyPropertyChanged(nameof(EventTagsEnabled));
								    });
							    }
						});
                    }
                    else
                    {
                        eventTagsEnabled = true;
                        this.uiThreadRunner(() =>
                        {
							NotifyPropertyChanged(nameof(EventTagsEnabled));
						});
                    }
				}

				NotifyPropertyChanged(nameof(TagList));
			});
		}

		#endregion

		#region UpdateChanges

		/// <summary>
		/// Leaving the edit screen goes through OnSave in the base class.
		/// </summary>
		protected virtual void BackToEventsList()
		{
			OnSave();
		}

		/// <summary>
		/// A task that did not run to completion leaves the form unchanged. A null result shows a
		/// three-second error toast and cancels.
		/// </summary>
		protected void GetEventDetailsCompleted(Task<EventScheduleSegment> task)
		{
			if (task.Status == TaskStatus.RanToCompletion)
			{
				if (task.Result != null)
				{
					dbModel = task.Result;
					// The shared-profile list is told about tasks before anything else, so it can
					// take them into account.
					if (sharedProfiles != null && dbModel.Tasks != null && dbModel.Tasks.Any())
					{
						sharedProfiles.EventHasTasks = true;
					}
					
					FollowUpVM = new EventFollowUpVM(dbModel);

					// A repeating event opens the series status range at ExistingEvent.ValidFrom
					// and widens the end when needed; a single event loads the status of its only
					// occurrence instead.
					if (dbModel.IntervalType != 0)
					{
						EditSeriesStatusDateFrom = ExistingEvent.ValidFrom;
						if (EditSeriesStatusDateFrom > EditSeriesStatusDateTo)
							EditSeriesStatusDateTo = EditSeriesStatusDateFrom;
					}
					else
					{
						GetEventInfoAsync(dbModel.Id, dbModel.FirstOccurrence.Date).ContinueWith(GetEventInfoCompleted);
					}

					// The order of these assignments matters. StartTime goes before EndTime
					// because the StartTime setter shifts the end to keep the duration, and
					// EndTime then sets the stored value. EventTypeValue runs OnEventTypeChanged,
					// and GetEventTitle keeps the loaded title. The later EventType assignment has
					// the same value and does nothing.
					uiThreadRunner(() =>
					{
						DeleteEnabled = true;
						EventTitle = dbModel.Title;
						EventDescription = dbModel.Description;
						StartTime = dbModel.FirstOccurrence.TimeOfDay;
						EndTime = (dbModel.LeaveTime ?? dbModel.FirstOccurrence).TimeOfDay;
						FullDay = dbModel.FullDay;
						Color = dbModel.Color == null ? Drawing.GlobalInstance.ColorTransparent : Drawing.GlobalInstance.ColorFromUint((uint)(0xff000000L + dbModel.Color.Value));

						SetTagsFromDb();

						AssistanceSwitchState = dbModel.AssistanceNeeded;
						AssistanceCarrer = dbModel.AssistanceCarer;

						EventTypeValue = dbModel.EventTypeValue;
						EventType = dbModel.EventType;

						// An existing profile event loads carers here; any other event loads
						// positions straight away.
						if(CarerList == null)
						{
                            if (dbModel.ProfileEvent)
                            {
                                GetCarers();
                            }
                            else
                            {
                                GetCarerPositions();
                            }
						}

						eventRecurrenceVM.StartDate = dbModel.EventScheduleMasterId != null ? dbModel.SeriesStart.Date : dbModel.FirstOccurrence.Date;

						eventRecurrenceVM.NoEndDate = dbModel.ValidTo == null;
						// IntervalType is used as the list index when the list is long enough:
						// type 3 with five entries selects index 3, and otherwise 0 is used.
						eventRecurrenceVM.RecTypeIndex = eventRecurrenceVM.RecTypeList.Count >= (int)dbModel.IntervalType ? (int)dbModel.IntervalType != 0 ? (int)dbModel.IntervalType : 0 : 0;
						eventRecurrenceVM.RecWeekOfMonthMode = dbModel.WeekOfMonthMode;
						// The stored week-of-month number starts at 1 and the picker index starts
						// at 0, so 2 becomes 1; a missing value becomes 0.
						eventRecurrenceVM.RepEveryMonthIndex = dbModel.WeekOfMonthNumber != null && eventRecurrenceVM.RepMonthList.Count >= (int)dbModel.WeekOfMonthNumber ? ((int)dbModel.WeekOfMonthNumber) - 1 : 0;
						// The stored interval starts at 1 and the index at 0, so "every 3" becomes
						// 2. Single and weekday schedules, and intervals that are missing or not
						// positive, give 0.
						eventRecurrenceVM.RepEveryIndex = dbModel.IntervalType != IntervalTypes.Single && dbModel.IntervalType != IntervalTypes.WeekDays && dbModel.Interval != null && dbModel.Interval > 0 ? (int)dbModel.Interval - 1 : 0;
						eventRecurrenceVM.WeekDays = (byte)(dbModel.IntervalType == IntervalTypes.WeekDays && dbModel.WeekDays != null ? dbModel.WeekDays : default(WeekDaysInterval));
						// With no stored series end, the series is treated as ending at this
						// occurrence's EndDate.
						eventRecurrenceVM.ValidTo = dbModel.SeriesValidTo != null ? (DateTime)dbModel.SeriesValidTo : EndDate;

						if (sharedProfiles != null)
						{
							sharedProfiles.ExistingProfiles = dbModel.ProfileEventSchedules?.Select(p => p.ProfileId).ToList();
							GetNoOfProfilesEventIsSharedWith(dbModel);
						}
						RecurrenceTypeLabel = eventRecurrenceVM.GenerateRecurrenceLabel();

						SetEventImage();
						EventSoundId = dbModel.EventSoundId;
						if (SoundList != null && dbModel.EventSoundId != null)
						{
							foreach (var snd in SoundList)
							{
								if (dbModel.EventSoundId.Value != snd.Id)
								{
									snd.Selected = false;
								}
								else
								{
									snd.Selected = true;
									EventSoundLabel = snd.Name;
									PlaySoundBtnVisible = true;
								}
							}
						}

						if (sharedProfiles != null && sharedProfiles.ExistingProfiles != null
												   && sharedProfiles.ExistingProfiles.Any())
						{
							GetProfilesAsync().ContinueWith(GetProfilesCompleted);
						}
						HideEventSwitchState = dbModel.HideOnCalendar;
						HideEvTimeSwitchState = dbModel.HideTime;
						DisableModificationSwitchState = dbModel.DisableModification;
						ServiceEventSwitchState = dbModel.ServiceEvent;
						// The stored action is used only when it fits within the action list;
						// otherwise no action is selected.
						EventActionIndex = (EventActionList != null && EventActionList.Count >= dbModel.ActionValue) ? dbModel.ActionValue : 0;
						if (dbModel.RemindersCount > 0)
						{
							ReminderVM.SelectItem((Preceding)dbModel.RemindersCount);
						}
						ReminderTypeLabel = ReminderVM.GenerateLabel();
						NotifyPropertiesChanged();
						// Cleared after every assignment above, so the state that was just loaded
						// starts out unmodified.
						Modified = false;
					});

					// These three run on the calling thread, while the UI block above runs on the
					// UI thread.
					SetDeletePermissions();
					SetEditOptions();
					GetInfoCardList();
				}
				else
				{
					UserDialogs.GlobalInstance.ErrorToast(AppResources.CannotLoadEvent, 3000);
					CancelCommand?.Execute(this);
				}
			}
		}

		/// <summary>
		/// A Call event also selects the tag whose name matches the communication category. The
		/// default tag is the selected tag whose colour matches the stored colour, and failing that
		/// the communication tag. TagName is rebuilt even when TagList is null.
		/// </summary>
		protected void SetTagsFromDb()
		{
			var additionalTagName = EventType == EventTypes.Call ? AppResources.EvCatCommunication : null;
			if (TagList != null)
			{
				foreach (var tag in TagList)
				{
					tag.Selected = (dbModel.Tags?.Contains(tag.Id) ?? false) || tag.Name == additionalTagName;
				}
				DefaultTag = SelectedTags.FirstOrDefault(t => t.ColorValue == dbModel.Color) ?? 
							 SelectedTags.FirstOrDefault(t => t.Name == additionalTagName);
			}

			SetTagName();
		}

		/// <summary>
		/// FollowUpVM is created here, before anything is queued, because the EventType setter
		/// raises RequiresConfirmation right after this call returns. The queued block resets the
		/// title and switches, tags the event again, and clears _ImageID so that SetEventImage
		/// picks the default for the new type.
		/// </summary>
		protected void OnEventTypeChanged(EventTypes type)
		{
			if (FollowUpVM == null) 
			{
				FollowUpVM = new EventFollowUpVM();
			}

			uiThreadRunner(() =>
			{
				EventTitle = GetEventTitle(type);
				DisableModificationSwitchState = type == EventTypes.Call;
				FollowUpVM.RequiresConfirmation = type == EventTypes.Call;
				NotifyPropertyChanged(nameof(RequiresConfirmation));
				SetTagsFromDb();
				_ImageID = Guid.Empty;
				SetEventImage();
			});
		}
		/// <summary>
		/// A Call event keeps the stored title, or uses the default call title when there is no
		/// model. For a General event, a stored title equal to the default call title becomes
		/// empty, and with no model the result is null.
		/// </summary>
		private string GetEventTitle(EventTypes type)
		{
			if( type == EventTypes.Call) {
				return dbModel?.Title ?? AppResources.CallEvent;
			} else {
				return dbModel?.Title != AppResources.CallEvent ? dbModel?.Title : string.Empty;
			}
		}

		/// <summary>
		/// A single refresh of every computed property the form binds, raised once after a full
		/// model load.
		/// </summary>
		void NotifyPropertiesChanged()
		{
			NotifyPropertyChanged(nameof(EventSoundLabel));
			NotifyPropertyChanged(nameof(PlaySoundBtnVisible));
			NotifyPropertyChanged(nameof(StatusSeriesBtnVisible));
			NotifyPropertyChanged(nameof(StatusSeriesBtnVisibleEditable));
			NotifyPropertyChanged(nameof(StatusSeriesBtnVisibleReadOnly));
			NotifyPropertyChanged(nameof(IsDisabled));
			NotifyPropertyChanged(nameof(IsDeleteButtonVisible));
			NotifyPropertyChanged(nameof(ModifiedText));
			NotifyPropertyChanged(nameof(Special));
			NotifyPropertyChanged(nameof(JournalEntryRequiredOnDone));
			NotifyPropertyChanged(nameof(ShowInfoCardOnEventPopup));
			NotifyPropertyChanged(nameof(SingleRecurrenceProfileEvent));
			NotifyPropertyChanged(nameof(ShowInfoCard));
			NotifyPropertyChanged(nameof(HasInfoCard));
			NotifyPropertyChanged(nameof(IsRecurrenceDropdownDisabled));
			NotifyPropertyChanged(nameof(AssistanceCarrer));
			NotifyPropertyChanged(nameof(DisableModificationSwitchState));
			NotifyPropertyChanged(nameof(EventTypeValue));
			NotifyPropertyChanged(nameof(EventType));
			NotifyPropertyChanged(nameof(AllSectionsVisible));
			NotifyPropertyChanged(nameof(RequiresConfirmation));
			NotifyPropertyChanged(nameof(IsSectionVisibleForType));
			NotifyPropertyChanged(nameof(IsRecurrenceSectionVisible));
			NotifyPropertyChanged(nameof(IsReminderSectionVisible));
			NotifyPropertyChanged(nameof(IsNotGroupingEventSectionVisible));
			NotifyPropertyChanged(nameof(IsEventStatusSectionVisible));
			NotifyPropertyChanged(nameof(IsEventSharingSectionVisible));
			NotifyPropertyChanged(nameof(IsEventDisplayOptionsSectionVisible));
			NotifyPropertyChanged(nameof(IsInfoCardSectionVisible));
			NotifyPropertyChanged(nameof(ShowMoreVisible));
			NotifyPropertyChanged(nameof(ShowLessVisible));
		}

		/// <summary>
		/// The warning text is set only when more than one profile shares the event: 3 gives the
		/// formatted message and 1 gives null.
		/// </summary>
		private void GetNoOfProfilesEventIsSharedWith(EventScheduleSegment eventSchedule)
		{
			GetNoOfSharedProfiles(eventSchedule).ContinueWith(r =>
			{
				if (r.Status == TaskStatus.RanToCompletion)
				{
					ReminderVM.NumberOfAssignedSharedProfies = r.Result > 1 ? String.Format(AppResources.EventIsAssignedToOtherDisplayProfilesChangesWarning, r.Result) : null;
				}
			});
		}

		/// <summary>
		/// For a stored image, ImageSrc changes only when that image is already loaded with data;
		/// otherwise the current image stays. Call events use the fixed call image id and fall back
		/// to the resource image, and General events reset to the default.
		/// </summary>
		protected virtual void SetEventImage()
		{
			if (dbModel.EventImageId != null)
			{
				if (eventTypeImages != null && eventTypeImages.EventImages != null)
				{
					var img = eventTypeImages.EventImages.FirstOrDefault(i => i.ID == dbModel.EventImageId && !i.Loading && i.ImageData != null);

					if (img != null)
					{
						ImageSrc = img.ImageData;
					}
				}
			}
			else if (EventType == EventTypes.Call)
			{
				_ImageID = Constants.CallEventAzureStorageId;

				ImageSrc = FindImageByIdIfLoaded()?.ImageData ?? ImageUtility.GlobalInstance.ImageSourceFromResourceFile(Constants.DefaultCallEventImage);
			}
			else
			{
				_ImageID = Guid.Empty;
				ImageSrc = ImageUtility.GlobalInstance.ImageSourceFromResourceFile(Constants.DefaultGeneralEventImage);
			}
		}

		/// <summary>
		/// Joins the names of up to three selected tags with commas and adds ",..." once when there
		/// are more: tags A, B, C, D and E give "A,B,C,...".
		/// </summary>
		protected void SetTagName()
		{
			TagName = "";
			int tagsCount = 0;
			if (TagList != null)
			{
				foreach (var tag in TagList)
				{
					if (tag.Selected)
					{
						if (tagsCount == 0)
						{
							TagName = tag.Name;
						}
						else
						{
							if (tagsCount < 3)
							{
								TagName = TagName + "," + tag.Name;
							}
							else if (tagsCount == 3)
							{
								TagName += ",...";
							}

						}
						tagsCount++;
					}
				}
			}
		}

		/// <summary>
		/// Fetches the cards only once, and only when the feature is purchased and the section is
		/// shown.
		/// </summary>
		protected void GetInfoCardList()
		{
			if (HasInfoCardPurchased && ShowInfoCard && InfoCards == null)
				GetInfoCardsAsync().ContinueWith(GetInfoCardsCompleted);
		}

		/// <summary>
		/// The list starts with an empty-choice item, selected when no sound is stored; setting
		/// Selected does not raise the sound callback. The notifications at the end fire at once
		/// with only that item, and the full list replaces it later.
		/// </summary>
		protected void GetEventSoundsCompleted(Task<IEnumerable<EventSoundModel>> task)
		{
			SoundList = new List<EventSoundVM>();
			SoundList.Add(new EventSoundVM { Name = AppResourcesDisplay.PickerEmptySelection, Selected = dbModel.EventSoundId == null, SoundSelected = EvSoundSelected });
			if (task.Status == TaskStatus.RanToCompletion)
			{
				// Runs on a background thread and keeps only the sounds whose mp3 file exists in
				// local storage, ordered by name.
				Task.Run(() =>
				{
					var storage = FileStorage.GetInstance();
					var sounds = new List<EventSoundVM>(SoundList);
					sounds.AddRange(task.Result.OrderBy(s => s.Name)
															.Where(s => storage.SoundFileExists(s.Id + MediaFileExtension.Mp3))
															.Select(s =>
						{
							var newSnd = new EventSoundVM { Id = s.Id, Name = s.Name };
							newSnd.SoundSelected = EvSoundSelected;
							newSnd.Selected = dbModel.EventSoundId == s.Id;
							newSnd.PlayVisible = true;

							return newSnd;
						}).ToList());
					return sounds;
				}).ContinueWith(t =>
				{
					// If the background filter fails, the list with only the placeholder is used.
					// Each item gets a play command that works only when the item has an id.
					var sounds = t.Status == TaskStatus.RanToCompletion ? t.Result : SoundList;
					foreach (EventSoundVM item in sounds)
					{
						item.PlaySoundCommand = new Command(p => PlayEventSound(item.Id), (p) => item.Id != null);
					}
					var evs = sounds.FirstOrDefault(snd => snd.Selected);
					// The finished list is published on the main thread, and the label and play
					// button follow the selected item.
					Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
					{
						SoundList = sounds;
						if (evs != null)
						{
							EventSoundLabel = evs.Name;
							PlaySoundBtnVisible = evs.Id != null;
							EventSoundId = dbModel.EventSoundId;
						}
						NotifyPropertyChanged(nameof(EventSoundLabel));
						NotifyPropertyChanged(nameof(SoundList));
					});
				});
			}
			NotifyPropertyChanged(nameof(EventSoundLabel));
			NotifyPropertyChanged(nameof(SoundList));
		}

		/// <summary>
		/// Only when the shared list accepts the result is the summary rebuilt: the display names
		/// of the selected visible profiles, joined with commas.
		/// </summary>
		protected void GetProfilesCompleted(Task<IEnumerable<ProfileModel>> task)
		{
			if (sharedProfiles != null)
			{
				if (sharedProfiles.GetProfilesCompleted(task))
				{
					SharedProfilesText = string.Join(", ", sharedProfiles.VisibleProfiles.Where(p => p.ProfSelected).Select(p => p.ProfDisplayName));
					NotifyPropertyChanged(nameof(SharedProfilesText));
					NotifyPropertyChanged(nameof(IsShared));
					NotifyPropertyChanged(nameof(ShowEventsSharing));
				}
			}
		}

		/// <summary>
		/// An empty result gives an empty list and turns on the empty-list notice. A non-empty
		/// result gets a placeholder at index 0 and then the cards in SortOrder.
		/// </summary>
		protected void GetInfoCardsCompleted(Task<IEnumerable<InfoCardModel>> task)
		{
			uiThreadRunner(() =>
			{
				if (task.Status == TaskStatus.RanToCompletion)
				{
					EmptyListInfoVisible = !task.Result.Any();

					NotifyPropertyChanged(nameof(EmptyListInfoVisible));
					NotifyPropertyChanged(nameof(EmptListInfoText));

					InfoCards = new List<InfoCardItemVM>();
					if (task.Result.Any())
						InfoCards.Insert(0, new InfoCardItemVM { Title =  AppResourcesDisplay.PickerEmptySelection, Id = Guid.Empty });

					var cardVMs = task.Result.OrderBy(c => c.SortOrder).Select(c => new InfoCardItemVM(c) { ContainsMediaLink = InfoCardModel.HasValidMediaLink(c) }).ToList();
					foreach(var card in cardVMs)
					{
						card.Mimetype = InfoCardItemVM.GetCardMimeType(card);
						card.Image = InfoCardItemVM.GetImeageResourceForMimeType(card.Mimetype);
						// Each card's warning command works only while that card's warning icon is
						// visible, and it raises OnInfoCardWarningClicked with the corrupted-card
						// message.
						card.WarningCommand = new Command(p => 
						{
							OnInfoCardWarningClicked?.Invoke(this, AppResources.InfoCardCorrupted);
						}, p => card.WarningIconVisible);
					}
					((List<InfoCardItemVM>)InfoCards).AddRange(cardVMs);

					InfoCardName = dbModel.InfoCardName ?? AppResources.NoneSelectedBraces;

					NotifyPropertyChanged(nameof(InfoCards));
					NotifyPropertyChanged(nameof(InfoCardName));
					NotifyPropertyChanged(nameof(HasInfoCard));
				}
			});
		}

		/// <summary>
		/// Needs a title of at least one character, modify permission and CanModify.
		/// </summary>
		protected override bool CanSave()
		{
			return _EventTitle != null && _EventTitle.Length > 0 && HasModifyPermission && CanModify;
		}

		/// <summary>
		/// Only new events get a default week, based on the day of the month and counted from 0:
		/// days 1 to 7 give 0, day 15 gives 2, and days 29 to 31 give 4.
		/// </summary>
		protected void SetDefaultWeekOfMonth()
		{
			if(ExistingEvent == null || ExistingEvent.ID == Guid.Empty)
			{
				var defWeekOfMonth = (OccurrenceDate.Day - 1) / 7;
				eventRecurrenceVM.RepEveryMonthIndex = defWeekOfMonth;
			}
		}

		/// <summary>
		/// Removes itself from the event on its first call, so it runs only once per subscription.
		/// It then shows the loaded image matching _ImageID when there is one with a real id, and
		/// otherwise the default for the current type.
		/// </summary>
		private void EventImageListLoaded(object sender, EventArgs args)
		{
			eventTypeImages.EventImagesLoaded -= EventImageListLoaded;
			var img = FindImageByIdIfLoaded();

			var imageName = EventType == EventTypes.Call ? Constants.DefaultCallEventImage : Constants.DefaultGeneralEventImage;
			ImageSrc = img != null && img.ID != Guid.Empty ? img.ImageData : ImageUtility.GlobalInstance.ImageSourceFromResourceFile(imageName);
		}

		/// <summary>
		/// Returns null when the image list has not been created or no loaded image matches
		/// _ImageID.
		/// </summary>
		private EventImageListVM.EventImageVM FindImageByIdIfLoaded()
		{
			return eventTypeImages?.EventImages.FirstOrDefault(i => i.ID == _ImageID);
		}

		/// <summary>
		/// A missing or failed result keeps the current eventInfo and gives it a new id. LoadTasks
		/// runs before the status flags are set from the confirmation and cancellation timestamps
		/// on the UI thread.
		/// </summary>
		private void GetEventInfoCompleted(Task<EventInfoModel> task)
		{
			if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
			{
				eventInfo = task.Result;
			}
			else
			{
				eventInfo.Id = Guid.NewGuid();
			}
			LoadTasks();

			this.uiThreadRunner(() =>
			{
				EventDoneStatus = eventInfo.ConfirmedAt != null;

				EventCancelledStatus = eventInfo.CancelledAt != null;

				NotifyPropertyChanged(nameof(StatusChangedBy));
				NotifyPropertyChanged(nameof(EventDoneStatus));
				NotifyPropertyChanged(nameof(CanEventBeMarkedAsDone));
			});
		}

		/// <summary>
		/// Each returned occurrence becomes a row. An entry with an empty id shows "..." and cannot
		/// be selected. An occurrence can be marked done only when the form can be modified, carer
		/// status changes are allowed and the occurrence has no open tasks. A null or failed result
		/// leaves SeriesStatus unchanged.
		/// </summary>
		protected void GetSeriesStatus()
		{
			GetEventInfosAsync().ContinueWith(result =>
			{
				if (result.Status == TaskStatus.RanToCompletion)
				{
					if (result.Result != null)
					{
						SeriesStatus = result.Result.Select(evi => new EventInfoVM()
						{
							EventInfo = evi,
							DoneOrCancelled = evi.CancelledAt != null || evi.ConfirmedAt != null,
							Date = evi.Id == Guid.Empty ? "..." : evi.EventTime.ToString("ddd d MMM yyyy"),
							SelectionVisible = evi.Id != Guid.Empty,
							CanEventBeMarkedAsDone = CanModify && !HasCarerChangesEventsStatusNot && evi.HasNoTasksOrAllDone,
							CanEventBeMarkedAsCancelled = CanEventBeMarkedAsCancelled,
							DoneSelected = evi.ConfirmedAt != null,
							CancelledSelected = evi.CancelledAt != null
						}).ToList();

						copiedSeriesStatus = SeriesStatus.Select(ei => Tuple.Create(ei.EventInfo.Id, ei.DoneSelected, ei.CancelledSelected)).ToList();

						NotifyPropertyChanged(nameof(SeriesStatus));
						LoadTasks();
					}
				}
			});
		}
		#endregion
	}
}
