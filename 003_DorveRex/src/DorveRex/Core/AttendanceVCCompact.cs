/*
 * Runs an attendance screen: it loads the attendance locations, builds the unit and attendance
 * view models, wires their commands and navigates to the in/out page. InitializeScreen must run
 * first, because InitializeCommonProperties and every command use the unitsVM and attendanceVM it
 * assigns. Each tab command loads a list through GetRecords with a type code and stores which
 * action buttons to offer. A RecordSelected handler copies those stored flags onto the view model
 * when a record is picked. Status actions write the changed record through PutInOut, remove it
 * from its shown group and adjust the counters locally; on a WebException the caller alerts and
 * reloads the tab. Info fields are fetched once per profile and kept in the infoFields cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using Cyvimex;




namespace DorveRex.Core
{
	public class AttendanceVCCompact : ProfileToolbarCommandsVC<IDBUserService>
	{
		/// <summary>
		/// These five flags hold the button set for the tab that is currently open.
		/// SetDesiredButtonsOnRecordClick writes them when a tab is chosen, and the RecordSelected
		/// handler copies them onto attendanceVM only when a record is actually selected.
		/// </summary>
		private bool arriveButtonVisible;
		private bool leaveButtonVisible;
		private bool notComingButtonVisible;
		private bool undoButtonVisible;
		private bool seenButtonVisible;
		/// <summary>
		/// Both view models stay null until InitializeScreen assigns them, and nearly every method
		/// below dereferences them.
		/// </summary>
		protected AttendanceUnitsVM unitsVM;
		protected AttendanceVM attendanceVM;
		/// <summary>
		/// Info fields cached by profile id and filled lazily on record selection. Nothing in this
		/// class removes entries, so each profile is fetched at most once per controller instance.
		/// </summary>
		protected Dictionary<Guid, List<InfoFieldValue>> infoFields;



		public AttendanceVCCompact(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
		{
			this.infoFields = new Dictionary<Guid, List<InfoFieldValue>>();
		}

		public virtual async Task InitializeScreen()
		{
			var units = await this.GetUnits();
			this.unitsVM = new AttendanceUnitsVM(units.ToList());

			this.attendanceVM = new AttendanceVM(this.unitsVM);

			// The cancel command's closure captures goingBack. The first tap sets it and dismisses
			// the page; after that the can-execute delegate returns false, so repeated taps cannot
			// dismiss a second page.
			bool goingBack = false;
			this.attendanceVM.CancelCommand = new Command((p) =>
			{
				if (!goingBack)
				{
					goingBack = true;
					this.viewLoader.DissmisCurrentPage();
				}
			}, (p) => !goingBack);


			// This runs before the page is bound so that every command already exists when binding
			// happens. It also loads the first list with type 0.
			await this.InitializeCommonProperties();

			this.attendanceVM.CanShowDetails = true;

			// This is the second RecordSelected subscriber; the first is added in
			// InitializeCommonProperties. On a cache miss it awaits GetInfoFields before reading
			// the cache. CanShowDetails becomes false only for a profile whose filtered field list
			// is empty, because a non-empty list always gains a section header or already starts
			// with one.
			this.attendanceVM.RecordSelected += async (AttendanceRecordVM r) =>
			{
				if (r != null)
				{
					if (!this.infoFields.ContainsKey(r.Record.ProfileId))
					{
						var ifields = await this.GetInfoFields(r.Record.ProfileId);
						this.infoFields[r.Record.ProfileId] = ifields;
					}
					this.attendanceVM.CanShowDetails = this.infoFields[r.Record.ProfileId].Any();
				}
			};

			// ShowDetails does nothing unless the cache already holds the profile, so a tap that
			// arrives before the selection handler has finished fetching has no effect.
			this.attendanceVM.ShowDetailsCommand = new Command(async x =>
			{
				if (this.attendanceVM.SelectedRecord != null)
				{
					await this.ShowDetails(this.attendanceVM.SelectedRecord.Record.ProfileId);
				}
			});



			this.attendanceVM.ToolbarMoreSelected += this.UserToolbarMoreSelected;

			var attendancePage = this.viewLoader.CreateInOutPresencesPage();
			this.viewLoader.BindModel(attendancePage, this.attendanceVM);
			await this.viewLoader.NavigateTo(attendancePage);
		}


		protected async Task InitializeCommonProperties()
		{
			// ButtonsVisible follows whether anything is selected. UndoCommand's can-execute
			// depends on the selected record's Arrival, Leaving and not-coming fields, so
			// CanActionInvalid is called to make it re-evaluate against the new selection.
			this.attendanceVM.RecordSelected += r =>
			{
				this.attendanceVM.ButtonsVisible = r != null;
				if (r != null)
				{
					this.attendanceVM.ArriveButtonVisible = this.arriveButtonVisible;
					this.attendanceVM.LeaveButtonVisible = this.leaveButtonVisible;
					this.attendanceVM.NotComingButtonVisible = this.notComingButtonVisible;
					this.attendanceVM.UndoButtonVisible = this.undoButtonVisible;
					this.attendanceVM.SeenButtonVisible = this.seenButtonVisible;

					this.attendanceVM.UndoCommand?.CanActionInvalid();
				}
			};


			// Arrive, NotCome and Leave share one pattern: nothing happens without a selection. A
			// WebException shows the StatusIsNotActual alert and reloads the open tab; the reload
			// uses type 0 here and in NotCome, and type 3 in Leave. Any other exception
			// propagates. The finally block clears the selection in every outcome.
			this.attendanceVM.ArriveCommand = new Command(
				async x =>
				{
					if (attendanceVM.SelectedRecord is null)
						return;

					try
					{
						try
						{
							await this.Arrive(attendanceVM.SelectedRecord);
						}
						catch (WebException e)
						{
							await Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.StatusIsNotActual, AppResources.Attendance);
							// The selected unit's id is passed unchanged, except that the
							// all-units placeholder id becomes null. A missing selection also
							// yields null through the null-conditional operator.
							await GetRecords(DateTime.Now, unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id, 0);
						}
					}
					finally
					{
						attendanceVM.SelectedRecord = null;
					}
				},
				x => true);

			this.attendanceVM.NotComeCommand = new Command(
				async x =>
				{
					if (attendanceVM.SelectedRecord is null)
						return;

					try
					{
						try
						{
							await this.NotCome(attendanceVM.SelectedRecord);
						}
						catch (WebException e)
						{
							await Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.StatusIsNotActual, AppResources.Attendance);
							await GetRecords(DateTime.Now, unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id, 0);
						}
					}
					finally
					{
						attendanceVM.SelectedRecord = null;
					}
				},
				x => true);

			this.attendanceVM.LeaveCommand = new Command(
				async x =>
				{
					if (attendanceVM.SelectedRecord == null)
						return;

					try
					{
						try
						{
							await this.Leave(attendanceVM.SelectedRecord);
						}
						catch (WebException e)
						{
							await Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.StatusIsNotActual, AppResources.Attendance);
							await GetRecords(DateTime.Now, unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id, 3);
						}
					}
					finally
					{
						attendanceVM.SelectedRecord = null;
					}
				},
				x => true);

			// Unlike the other actions, Seen has no WebException handling and keeps the selection,
			// so the same record can be marked seen repeatedly.
			this.attendanceVM.SeenCommand = new Command(
				async x =>
				{
					if (attendanceVM.SelectedRecord != null) await this.Seen(attendanceVM.SelectedRecord);
				},
				x => true);

			// The Arriving tab loads type 0 and offers the Arrive and Not coming buttons. The
			// can-execute parameter must be a boxed bool. With true the tab reloads even when it
			// is already open; with false it runs only when the tab is not already open.
			this.attendanceVM.ArrivingSelectedCommand = new Command(
				async x =>
				{
					await GetRecords(DateTime.Now, unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id, 0);
					SetDesiredButtonsOnRecordClick(arriveButtonVisible: true, leaveButtonVisible: false, notComeButtonVisible: true, undoButtonVisible: false, seenButtonVisible: false);
					attendanceVM.SelectedRecord = null;
					attendanceVM.ArrivingMenuButtonSelected = true;
					attendanceVM.ArrivedMenuButtonSelected = false;
					attendanceVM.LeavingMenuButtonSelected = false;
					attendanceVM.LeftMenuButtonSelected = false;
					attendanceVM.NotComingMenuButtonSelected = false;
				},
				forceObj => (bool)forceObj || !attendanceVM.ArrivingMenuButtonSelected);

			// The Arrived tab loads type 1 with showLastSeen set and offers Undo and Seen. It
			// replaces UndoCommand with one that calls UndoArrive. locationId is captured when the
			// tab is opened, so a reload after a failed undo uses that location even if the unit
			// has since changed.
			this.attendanceVM.ArrivedSelectedCommand = new Command(
				async x =>
				{
					var locationId = unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id;
					await GetRecords(DateTime.Now, locationId, 1, true);
					SetDesiredButtonsOnRecordClick(arriveButtonVisible: false, leaveButtonVisible: false, notComeButtonVisible: false, undoButtonVisible: true, seenButtonVisible: true);
					this.attendanceVM.SelectedRecord = null;
					this.attendanceVM.ArrivingMenuButtonSelected = false;
					this.attendanceVM.ArrivedMenuButtonSelected = true;
					this.attendanceVM.LeavingMenuButtonSelected = false;
					this.attendanceVM.LeftMenuButtonSelected = false;
					this.attendanceVM.NotComingMenuButtonSelected = false;
					attendanceVM.UndoCommand = new Command(async y =>
					{
						if (attendanceVM.SelectedRecord != null)
						{
							try
							{
								try
								{
									await this.UndoArrive(attendanceVM.SelectedRecord);
								}
								catch (WebException e)
								{
									await Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.StatusIsNotActual, AppResources.Attendance);
									await GetRecords(DateTime.Now, locationId, 1);
								}
							}
							finally
							{
								attendanceVM.SelectedRecord = null;
							}
						}
					}, y => attendanceVM.SelectedRecord != null && attendanceVM.SelectedRecord.Record.Arrival != null && attendanceVM.SelectedRecord.Record.Leaving == null);
				},
				forceObj => (bool)forceObj || !attendanceVM.ArrivedMenuButtonSelected);


			// The Leaving tab loads type 3 and offers only the Leave button. It does not replace
			// UndoCommand, so the previous tab's undo command remains assigned while the Undo
			// button is hidden.
			this.attendanceVM.LeavingSelectedCommand = new Command(
				async x =>
				{
					await GetRecords(DateTime.Now, unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id, 3);
					SetDesiredButtonsOnRecordClick(arriveButtonVisible: false, leaveButtonVisible: true, notComeButtonVisible: false, undoButtonVisible: false, seenButtonVisible: false);
					this.attendanceVM.SelectedRecord = null;
					attendanceVM.ArrivingMenuButtonSelected = false;
					attendanceVM.ArrivedMenuButtonSelected = false;
					attendanceVM.LeavingMenuButtonSelected = true;
					attendanceVM.LeftMenuButtonSelected = false;
					attendanceVM.NotComingMenuButtonSelected = false;
				},
				forceObj => (bool)forceObj || !attendanceVM.LeavingMenuButtonSelected);

			// The Left tab loads type 4 and offers only Undo, which calls UndoLeaving. It is
			// enabled only when both Arrival and Leaving are set.
			this.attendanceVM.LeftSelectedCommand = new Command(
				async x =>
				{
					var locationId = unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id;
					await GetRecords(DateTime.Now, locationId, 4);
					SetDesiredButtonsOnRecordClick(false, false, false, true, false);
					this.attendanceVM.SelectedRecord = null;
					attendanceVM.ArrivingMenuButtonSelected = false;
					attendanceVM.ArrivedMenuButtonSelected = false;
					attendanceVM.LeavingMenuButtonSelected = false;
					attendanceVM.LeftMenuButtonSelected = true;
					attendanceVM.NotComingMenuButtonSelected = false;
					attendanceVM.UndoCommand = new Command(async y =>
					{
						if (attendanceVM.SelectedRecord != null)
						{
							try
							{
								try
								{
									await this.UndoLeaving(attendanceVM.SelectedRecord);
								}
								catch (WebException e)
								{
									await Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.StatusIsNotActual, AppResources.Attendance);
									await GetRecords(DateTime.Now, locationId, 4);
								}
							}
							finally
							{
								attendanceVM.SelectedRecord = null;
							}
						}
					}, y => attendanceVM.SelectedRecord != null && attendanceVM.SelectedRecord.Record.Arrival != null && attendanceVM.SelectedRecord.Record.Leaving != null);
				},
				forceObj => (bool)forceObj || !attendanceVM.LeftMenuButtonSelected);

			// The Not coming tab loads type 2 and offers only Undo, which calls UndoNotComing. It
			// is enabled only for a record with a NotComingTimestamp, no NotComingPresenceId, and
			// neither arrival nor leaving.
			this.attendanceVM.NotComingSelectedCommand = new Command(
				async x =>
				{
					var locationId = unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id;
					await GetRecords(DateTime.Now, locationId, 2);
					SetDesiredButtonsOnRecordClick(false, false, false, true, false);
					this.attendanceVM.SelectedRecord = null;
					attendanceVM.ArrivingMenuButtonSelected = false;
					attendanceVM.ArrivedMenuButtonSelected = false;
					attendanceVM.LeavingMenuButtonSelected = false;
					attendanceVM.LeftMenuButtonSelected = false;
					attendanceVM.NotComingMenuButtonSelected = true;
					attendanceVM.UndoCommand = new Command(async y =>
					{
						if (attendanceVM.SelectedRecord != null)
						{
							try
							{
								try
								{
									await this.UndoNotComing(attendanceVM.SelectedRecord);
								}
								catch (WebException e)
								{
									await Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.StatusIsNotActual, AppResources.Attendance);
									await GetRecords(DateTime.Now, locationId, 2);
								}
							}
							finally
							{
								attendanceVM.SelectedRecord = null;
							}
						}
					}, y => 
							(attendanceVM.SelectedRecord != null && !attendanceVM.SelectedRecord.Record.NotComingPresenceId.HasValue && attendanceVM.SelectedRecord.Record.NotComingTimestamp != null && attendanceVM.SelectedRecord.Record.Arrival == null && attendanceVM.SelectedRecord.Record.Leaving == null)
			);
				},
				forceObj => (bool)forceObj || !attendanceVM.NotComingMenuButtonSelected);

			// A unit change re-runs the open tab's command with true, forcing a reload for the new
			// unit. If no tab flag is set, Arriving runs with false; it passes its can-execute
			// because Arriving is not yet marked as selected.
			this.unitsVM.UnitSelected += unit =>
			{
				if (this.attendanceVM.ArrivingMenuButtonSelected){
					this.attendanceVM.ArrivingSelectedCommand?.Execute(true);
				}
				else if (this.attendanceVM.ArrivedMenuButtonSelected){
					this.attendanceVM.ArrivedSelectedCommand?.Execute(true);
				}
				else if (this.attendanceVM.LeavingMenuButtonSelected){
					this.attendanceVM.LeavingSelectedCommand?.Execute(true);
				}
				else if (this.attendanceVM.LeftMenuButtonSelected){
					this.attendanceVM.LeftSelectedCommand?.Execute(true);
				}
				else if (this.attendanceVM.NotComingMenuButtonSelected){
					this.attendanceVM.NotComingSelectedCommand.Execute(true);
				}
				else{
					this.attendanceVM.ArrivingSelectedCommand?.Execute(false);
				}

				
				this.attendanceVM.MenuButtonsEnabled = true;
			};

			// The first load uses type 0 without calling SetDesiredButtonsOnRecordClick. Until a
			// tab command runs, selecting a record therefore sets ButtonsVisible while every
			// individual button flag stays false.
			await this.GetRecords(DateTime.Now, unitsVM.SelectedUnit?.Id == unitsVM.allUnitsPlaceholderId ? null : unitsVM.SelectedUnit?.Id, 0);

			this.attendanceVM.MenuButtonsEnabled = true;
		}

		/// <summary>
		/// The details page is bound read-only (IsEditable false) to the cached fields. A profile
		/// missing from the cache leads to no navigation.
		/// </summary>
		protected virtual async Task ShowDetails(Guid profileId)
		{
			if (this.infoFields.ContainsKey(profileId))
			{
				var screen = this.viewLoader.CreateInOutDetailsPage();
				this.viewLoader.BindModel(screen, new { InfoFields = this.infoFields[profileId], IsEditable = false });
				await this.viewLoader.NavigateTo(screen);
			}
		}

		/// <summary>
		/// Fields pass only if ShouldShowInfoField accepts them and InOutVisible is set. Date
		/// values are reformatted through ParseDateField. Order is raised by one to leave room for
		/// a header; for example, a first field with Order 0 becomes 1, and the inserted header
		/// gets 0.
		/// </summary>
		protected async Task<List<InfoFieldValue>> GetInfoFields(Guid profileId)
		{
			var infoFields = (await this.dbService.SelectProfile(profileId).GetBasicInfoFields()).Where(f => this.ShouldShowInfoField(f) && f.InOutVisible).Select(f => new InfoFieldValue(f) { Value = f.FieldType == FieldTypes.Date ? this.ParseDateField(f.Value) : f.Value, Order = (f.Order + 1) }).ToList();

			// A header is inserted only when the list is non-empty and does not already begin with
			// a section. An empty result is returned as an empty list.
			if (infoFields != null && infoFields.Any() && infoFields?.First().FieldType != FieldTypes.Section)
			{
				infoFields.Insert(0, new InfoFieldValue()
				{
					FieldType = FieldTypes.Section,
					Name = AppResources.ProfileInformation,
					ProfileInfoFieldId = Guid.NewGuid(),
					Order = infoFields.First().Order - 1
				});
			}

			return infoFields;
		}



		/// <summary>
		/// Shows the loading indicator, then fetches one list filtered by date, unit and type. All
		/// five counters are refreshed from the response whatever the type. The finally block hides
		/// the indicator even when the fetch or grouping throws.
		/// </summary>
		public async Task GetRecords(DateTime dateTime, Guid? unitId, int type, bool showLastSeen = false)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				var records = await this.dbService.GetAttendance(dateTime, unitId, type);
				attendanceVM.ArrivingCount = records.ArrivingCount;
				attendanceVM.ArrivedCount = records.ArrivedCount;
				attendanceVM.NotComingCount = records.NotComingCount;
				attendanceVM.LeavingCount = records.LeavingCount;
				attendanceVM.LeftCount = records.LeftCount;

				var groupVms = new List<AttendanceVM.AttendanceRecordGroupVM>();
				var total = 0;
				var description = "";

				ILookup<TimeSpan, InOutOccurenceContract> recordsByTime;
				// The type picks the header total, the label and the grouping key. Types 1 and 2
				// and the default (including 0) group by planned arrival; types 3 and 4 group by
				// planned leaving. Only the time of day is used, so two records planned at 17:00
				// fall into one group keyed 17:00:00.
				switch (type){
					case 1:
						total = attendanceVM.ArrivedCount;
						description = AppResources.Arrived;
						recordsByTime = records.RecordGroups.ToLookup<InOutOccurenceContract, TimeSpan>(x => x.PlannedArrival.TimeOfDay);
						break;
					case 2:
						total = attendanceVM.NotComingCount;
						description = AppResources.NotComing;
						recordsByTime = records.RecordGroups.ToLookup<InOutOccurenceContract, TimeSpan>(x => x.PlannedArrival.TimeOfDay);
						break;
					case 3:
						total = attendanceVM.LeavingCount;
						description = AppResources.Leaving;
						recordsByTime = records.RecordGroups.ToLookup<InOutOccurenceContract, TimeSpan>(x => x.PlannedLeaving.TimeOfDay);
						break;
					case 4:
						total = attendanceVM.LeftCount;
						description = AppResources.Departed;
						recordsByTime = records.RecordGroups.ToLookup<InOutOccurenceContract, TimeSpan>(x => x.PlannedLeaving.TimeOfDay);
						break;
					default:
						total = attendanceVM.ArrivingCount;
						description = AppResources.Coming;
						recordsByTime = records.RecordGroups.ToLookup<InOutOccurenceContract, TimeSpan>(x => x.PlannedArrival.TimeOfDay);
						break;
				}



				// Journal entries are fetched once per call and looked up by profile id for every
				// record.
				var journal = await this.dbService.GetAvailableCommLogImportantEntries(DateTime.Now);


				foreach (var group in recordsByTime)
				{
					if (group.Any())
					{
						var groupVm = new AttendanceVM.AttendanceRecordGroupVM()
						{
							Time = group.Key,
							Total = total,
							Description = description
						};

						foreach (var occurenceContract in group)
						{
							var journalString = string.Empty;
							// Each entry is trimmed and followed by a line break. For example, the
							// entries " a" and "b " become "a", newline, "b", newline; a profile
							// with no entries gets an empty string.
							if (journal.ContainsKey(occurenceContract.ProfileId))
								journalString = journal[occurenceContract.ProfileId].Aggregate(new System.Text.StringBuilder(""), (builder, str) =>
								{
									builder.AppendLine(str.Trim());
									return builder;
								}).ToString();
							var ar = new AttendanceRecordVM(
								new DorveRex.Core.LocalModel.InOutOccurence(occurenceContract),
								profileId => this.OpenJournal(profileId),
								journalString,
								showLastSeen);

							// Photo loading is started without being awaited, so the list is
							// published before the images arrive.
							this.SetProfileImage(occurenceContract.ProfileId, ar);

							groupVm.Add(ar);
						}

						groupVms.Add(groupVm);
					}
				}

				attendanceVM.SelectedRecordGroups = groupVms;
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// The photo is set only when GetProfileAsync ran to completion with a non-null profile.
		/// The update is marshalled to the main thread. A profile with an image gets a deferred
		/// stream factory; one without gets the embedded default image. A faulted or cancelled task
		/// leaves both photo properties untouched.
		/// </summary>
		private void SetProfileImage(Guid profileId, AttendanceRecordVM ar)
		{
			this.dbService.GetProfileAsync(profileId).ContinueWith(task =>
			{
				if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
					{
						if (task.Result.HasImage)
						{
							ar.Photo = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(
								() => this.dbService.SelectProfile(profileId).GetProfileImageDataAsync().Result);
						}
						else
						{
							ar.EmbeddedPhoto = "DorveRex.XForms.Images.Profile.png";
						}
					});
			});
		}

		/// <summary>
		/// The loading indicator is hidden even when the location fetch throws. The exception still
		/// reaches InitializeScreen.
		/// </summary>
		public async Task<IEnumerable<LocationModel>> GetUnits()
		{
			try
			{
				Dependentor.UserDialogs.GlobalInstance.ShowLoading();
				var units = await this.dbService.GetAttendanceLocations();
				return units;
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}


		/// <summary>
		/// Arrival is set on the record before the write. The counters change only if the record
		/// was found in a displayed group. An arrival moves one person from arriving to arrived and
		/// also adds them to leaving; for example, counts of arriving 5, arrived 2, leaving 2
		/// become 4, 3, 3.
		/// </summary>
		public async Task Arrive(AttendanceRecordVM vm)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				vm.Record.Arrival = DateTime.Now;
				await this.dbService.PutInOut(vm.Record);

				var sourceGroup = this.RemoveRecord(vm, this.attendanceVM.SelectedRecordGroups);
				if (sourceGroup != null)
				{
					attendanceVM.ArrivingCount--;
					attendanceVM.ArrivedCount++;
					attendanceVM.LeavingCount++;

					sourceGroup.Refresh();

				}
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// A not-coming mark moves one person from arriving to not coming; the other counters stay
		/// the same.
		/// </summary>
		public async Task NotCome(AttendanceRecordVM vm)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				vm.Record.NotComingTimestamp = DateTime.Now;
				await this.dbService.PutInOut(vm.Record);

				var sourceGroup = this.RemoveRecord(vm, this.attendanceVM.SelectedRecordGroups);

				if (sourceGroup != null)
				{
					attendanceVM.ArrivingCount--;
					attendanceVM.NotComingCount++;

					sourceGroup.Refresh();
				}
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// A departure moves one person from leaving to left.
		/// </summary>
		public async Task Leave(AttendanceRecordVM vm)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				vm.Record.Leaving = DateTime.Now;
				await this.dbService.PutInOut(vm.Record);

				var sourceGroup = this.RemoveRecord(vm, this.attendanceVM.SelectedRecordGroups);

				if (sourceGroup != null)
				{
					attendanceVM.LeavingCount--;
					attendanceVM.LeftCount++;

					sourceGroup.Refresh();
				}
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// Fetches the current user before writing the last-seen time. It then shows that time in
		/// the "g" short date-and-time format followed by the user's email in parentheses.
		/// </summary>
		public async Task Seen(AttendanceRecordVM vm)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				var user = await this.dbService.GetCurrentUser();
				await this.dbService.SelectProfile(vm.Record.ProfileId)?.InsertLastSeen(DateTime.Now);
				vm.LastSeen = DateTime.Now.ToString("g") + " (" + user.Email + ")";
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// This reverses Arrive: arrived and leaving each drop by one and arriving rises by one,
		/// again only when the record was found in a shown group.
		/// </summary>
		protected async Task UndoArrive(AttendanceRecordVM vm)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				vm.Record.Arrival = null;
				await this.dbService.PutInOut(vm.Record);

				var sourceGroup = this.RemoveRecord(vm, this.attendanceVM.SelectedRecordGroups);
				if (sourceGroup != null)
				{
					attendanceVM.ArrivedCount--;
					attendanceVM.ArrivingCount++;
					attendanceVM.LeavingCount--;

					sourceGroup.Refresh();
				}
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// Clears the not-coming timestamp and moves one person from not coming back to arriving.
		/// </summary>
		protected async Task UndoNotComing(AttendanceRecordVM vm)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				vm.Record.NotComingTimestamp = null;
				await this.dbService.PutInOut(vm.Record);

				var sourceGroup = this.RemoveRecord(vm, this.attendanceVM.SelectedRecordGroups);
				if (sourceGroup != null)
				{
					attendanceVM.NotComingCount--;
					attendanceVM.ArrivingCount++;

					sourceGroup.Refresh();
				}
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// Clears the leaving time and moves one person from left back to leaving.
		/// </summary>
		protected async Task UndoLeaving(AttendanceRecordVM vm)
		{
			Dependentor.UserDialogs.GlobalInstance.ShowLoading();
			try
			{
				vm.Record.Leaving = null;
				await this.dbService.PutInOut(vm.Record);

				var sourceGroup = this.RemoveRecord(vm, this.attendanceVM.SelectedRecordGroups);
				if (sourceGroup != null)
				{
					attendanceVM.LeftCount--;
					attendanceVM.LeavingCount++;

					sourceGroup.Refresh();
				}
			}
			finally
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
			}
		}

		/// <summary>
		/// Returns at once while a navigation is in progress, so a double tap cannot open two logs.
		/// The log screen receives a callback that wraps each screen in an envelope page before
		/// navigating, and it opens with write access for the current user.
		/// </summary>
		protected void OpenJournal(Guid profileId)
		{
			if (this.viewLoader.Navigating)
				return;

			var communicationLogVC = new CommunicationLogVC(screen => this.viewLoader.NavigateTo(this.viewLoader.EnvelopeViewInPage(screen, true)), this.viewLoader, this.dbService.SelectProfile(profileId).AsMultiProfile());
			var selectedProfile = new SingleProfile(new ProfileModel() { Id = profileId });
			communicationLogVC.InitializeScreen(selectedProfile, writeAccess: true, this.dbService.UserId);
		}

		/// <summary>
		/// Removes the record from the first group that contains it and returns that group. It
		/// returns null when no group holds the record, and callers then leave the counters
		/// unchanged.
		/// </summary>
		private AttendanceVM.AttendanceRecordGroupVM RemoveRecord(AttendanceRecordVM vm, List<AttendanceVM.AttendanceRecordGroupVM> source)
		{
			foreach (var group in source)
			{
				if (group.Contains(vm))
				{
					group.Remove(vm);
					return group;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null for null, empty, whitespace or unparseable input; otherwise it returns the
		/// short date string. Both parsing and formatting use the current culture.
		/// </summary>
		private string ParseDateField(string value)
		{
			string parsedDateString = null;
			if (string.IsNullOrWhiteSpace(value))
				return parsedDateString;

			DateTime dt;
			if (DateTime.TryParse(value, out dt))
			{
				parsedDateString = dt.ToShortDateString();
			}

			return parsedDateString;
		}

		/// <summary>
		/// Layout types (section, new line, separator) are always shown. Phone fields are shown
		/// when either Value or PhoneNumber is non-empty. Every other type needs a non-empty Value.
		/// </summary>
		protected bool ShouldShowInfoField(ProfileInfoFieldValue infoField)
		{
			switch (infoField.FieldType)
			{
				case FieldTypes.Choice:
				case FieldTypes.Multichoice:
					return !string.IsNullOrEmpty(infoField.Value);
				case FieldTypes.Phone:
					return !(string.IsNullOrEmpty(infoField.Value) && string.IsNullOrEmpty(infoField.PhoneNumber));
				case FieldTypes.Section:
				case FieldTypes.NewLine:
				case FieldTypes.Separator:
					return true;
				default:
					return !string.IsNullOrEmpty(infoField.Value);
			}
		}

		/// <summary>
		/// This only stores the flags. They reach the view model the next time a record is
		/// selected.
		/// </summary>
		private void SetDesiredButtonsOnRecordClick(bool arriveButtonVisible = false, bool leaveButtonVisible = false, bool notComeButtonVisible = false, bool undoButtonVisible = false, bool seenButtonVisible = false)
		{
			this.arriveButtonVisible = arriveButtonVisible;
			this.leaveButtonVisible = leaveButtonVisible;
			this.notComingButtonVisible = notComeButtonVisible;
			this.undoButtonVisible = undoButtonVisible;
			this.seenButtonVisible = seenButtonVisible;
		}
	}
}
