/*
 * Opens the task screen for one event and saves task changes made there. InitializeScreen stores
 * the profile id and the view model in fields, and EventTasksModified reads both, so it must run
 * first. A save runs asynchronously; its continuation moves to the main thread to hide the loading
 * indicator, show an error, or copy the selected task's state back into the event's task list.
 */
using System;
using System.Linq;

using JaltaLin.Contracts;

using Cyvimex;
using Cyvimex.Core;
using Xamarin.Essentials;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
	public class EventTasksVC
	{
		public Action<EventVMList> EventTaskModified;

		private readonly IViewLoader viewLoader;
		private readonly IDBUserService dbService;
		Guid? profileId;

		DorveRex.Core.ViewModels.EventTasksVM eventTasksVM;

		public EventTasksVC(IViewLoader viewLoader, IDBUserService dbService)
		{
			this.viewLoader = viewLoader;
			this.dbService = dbService;
		}

		public void InitializeScreen(EventVMList vm, Guid? fromProfileId)
		{
			if (viewLoader.Navigating)
				return;

			profileId = fromProfileId;
			var page = viewLoader.CreateEventTasksScreen();

			eventTasksVM = new DorveRex.Core.ViewModels.EventTasksVM(vm, profileId, dbService);
			// Editing needs all three of these: the event is not done, the event is not read-only,
			// and either no profile id was given or that profile holds ModifyEventStatus. A done
			// event is never editable, even with a profile that has the permission.
			eventTasksVM.CanEdit = vm.Done != EventDoneStatus.Done && !vm.Readonly && (fromProfileId == null || dbService.PermissionRepository.HasPermission(fromProfileId.Value, ProfileAdditionalPermissions.ModifyEventStatus));
			eventTasksVM.EventTasksEditFinished += () => viewLoader.DissmisCurrentPage();
			eventTasksVM.EventInfoModified += EventTasksModified;
			eventTasksVM.InfoCardTapped += (x, y) => ShowInfoCard(x, y);

			viewLoader.BindModel(page, eventTasksVM);
			viewLoader.NavigateTo(page);
		}

		void ShowInfoCard(Guid profileId, Guid infoCardId)
		{
			var profileDbService = dbService.SelectProfile(profileId);
			var vc = new InfoCardViewVC(viewLoader, profileDbService);
			vc.InitializeScreen(infoCardId);
		}

		public void EventTasksModified(EventVMList e, string reason)
		{
			try{
				Dependentor.UserDialogs.GlobalInstance.ShowLoading();

				dbService.UpdateEventInfoTasks(e.ID, new EventInfoContract()
				{
					Id = e.Tasks.First()?.EventInfoId ?? Guid.Empty,
					EventDate = e.ValidFrom.Date,
					EventScheduleId = e.ID,
					Tasks = e.Tasks,
					ConfirmedByUserId = dbService.UserId,
					Remarks = e.Remarks
				}, profileId).ContinueWith(x =>
				{
					// The continuation runs off the UI thread, so the dialogs and view model
					// changes are marshalled back to the main thread.
					Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
					{
						UserDialogs.GlobalInstance.HideLoading();
						// After a failed save the method returns before the block below, so
						// SelectedTask keeps its value.
						if (x.Exception != null)
						{
							UserDialogs.GlobalInstance.ErrorToast(AppResources.FailedSaveEvent, 3000);
							return;
						}
						if (eventTasksVM.SelectedTask is {})
						{
							// When the selected task has remarks, they are cleared and the current
							// page is dismissed before its state is synced.
							if (eventTasksVM.SelectedTask.Remarks != null)
							{
								eventTasksVM.SelectedTask.Remarks = null;
								viewLoader.DissmisCurrentPage();
							}
							var taskContract = e.Tasks?.FirstOrDefault(t => t.EventScheduleTaskId == eventTasksVM.SelectedTask?.Model?.EventScheduleTaskId);
							if (taskContract != null)
							{
								taskContract.Done = eventTasksVM.SelectedTask.Model.Done;
								taskContract.Checked = eventTasksVM.SelectedTask.Model.Checked;
								// Assigning a new list that holds the same elements gives Tasks a
								// new reference, and the property-changed notice that follows
								// announces it.
								e.Tasks = e.Tasks.Select(t => t).ToList();
								e.NotifyPropertyChanged(nameof(e.Tasks));
							}
							// Clearing the selection stops a later save from copying this task's
							// state again.
							eventTasksVM.SelectedTask = null;
						}
					});
				});
			}
			catch (Exception)
			{
				// Only exceptions thrown while the save is being started reach this catch.
				// Failures of the save itself arrive in the continuation through x.Exception.
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
				throw;
			}
		}
	}
}
