/*
 * Backs the task list of one event entry. The constructor copies the entry's tasks into Tasks.
 * When tasks should be shown, none are loaded yet and a profile id is given, it instead fetches
 * them asynchronously and fills Tasks on the main thread. The Done, Checked and NotDone commands
 * all act on SelectedTask: they set its status text and model flags, then raise EventInfoModified
 * with the whole entry and that task's remarks. Cancel raises EventTasksEditFinished, and
 * ShowInfoCard resolves a profile id before raising InfoCardTapped.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Cyvimex;
using System.Collections.ObjectModel;
using static DorveRex.Core.Dependentor;
using JaltaLin.Contracts;
using Cyvimex.Core;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EventContract = JaltaLin.Contracts.EventContract;

namespace DorveRex.Core.ViewModels
{
	public class EventTasksVM : INotifyPropertyChanged
	{

		public Action<EventVMList, string> EventInfoModified;
		public Action EventTasksEditFinished;
		public Action<Guid, Guid> InfoCardTapped;

		private EventTaskVM _SelectedTask;

		public ObservableCollection<EventTaskVM> Tasks { get; set; }

		public ICommand CancelCommand { get; private set; }

		public ICommand DoneCommand { get; set; }
		public ICommand CheckedCommand { get; set; }
		public ICommand NotDoneCommand { get; set; }
		public ICommand ShowInfoCardCommand { get; set; }

		public bool CanEdit { get; set; }

		public EventTasksVM(EventVMList model, Guid? profileId, IDBUserService db)
		{

			// Button size depends on the device: 200 by 70 on tablets, 100 by 40 otherwise.
			Width = DeviceDisplay.GlobalInstance.isTablet() ? 200 : 100;
			Height = DeviceDisplay.GlobalInstance.isTablet() ? 70 : 40;


			// Local flag captured by the Cancel command's closures, so it lives as long as this
			// view model.
			bool canceling = false;
			if (model.TasksVisible && model.Tasks == null && profileId.HasValue)
			{
				// If the fetch faults or is cancelled, nothing is assigned and Tasks stays null.
				db.GetEventInfoTasksAsync(model.ID, model.ValidFrom.Date, profileId).ContinueWith((task) =>
				{
					if (task.Status == TaskStatus.RanToCompletion)
					{
						Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
						{
							var tasks = task.Result != null ? task.Result.ToList() : null;

							// Storing the sorted list back on the entry makes later view models
							// for it skip the fetch; a null result leaves model.Tasks null, so the
							// next one fetches again.
							model.Tasks = tasks?.OrderBy(t => t.SortOrder).ToList();
							Tasks = model.Tasks?.Any() == true ? new ObservableCollection<EventTaskVM>(model.Tasks.Select(t => new EventTaskVM(t))) : new ObservableCollection<EventTaskVM>();
							// Tasks is an auto-property that raises nothing itself, so the late
							// assignment must be announced here.
							NotifyPropertyChanged(nameof(Tasks));
						});
					}
				});
			}
			else
			{
				Tasks = model.Tasks?.Any() == true ? new ObservableCollection<EventTaskVM>(model.Tasks.Select(t => new EventTaskVM(t))) : new ObservableCollection<EventTaskVM>();
			}



			// The flag lets EventTasksEditFinished fire at most once per view model, and the
			// can-execute predicate reports false afterwards.
			CancelCommand = new Command(p =>
			{
				if (!canceling)
				{
					EventTasksEditFinished?.Invoke();
					canceling = true;
				}
			}
			, p => !canceling);


			DoneCommand = new Command(x =>
			{
				if (_SelectedTask != null)
				{
					// Across the three status commands the two flags are set so that at most one
					// is true: Done sets (Checked false, Done true), Checked sets (true, false),
					// NotDone sets (false, false).
					_SelectedTask.Status = AppResources.Done;
					_SelectedTask.Model.Checked = false;
					_SelectedTask.Model.Done = true;
					// The whole entry model is passed, not the task, together with the selected
					// task's remarks.
					EventInfoModified?.Invoke(model, _SelectedTask.Remarks);
				}
			});
			CheckedCommand = new Command(x =>
			{
				if (_SelectedTask != null)
				{
					_SelectedTask.Status = AppResources.Checked;
					_SelectedTask.Model.Checked = true;
					_SelectedTask.Model.Done = false;
					EventInfoModified?.Invoke(model, _SelectedTask.Remarks);
				}
			});
			NotDoneCommand = new Command(x =>
			{
				if (_SelectedTask != null)
				{
					_SelectedTask.Status = AppResources.NotDone;
					_SelectedTask.Model.Checked = false;
					_SelectedTask.Model.Done = false;
					EventInfoModified?.Invoke(model, _SelectedTask.Remarks);
				}
			});
			ShowInfoCardCommand = new Command(x =>
			{
				if (_SelectedTask?.Model.InfoCardId != null)
				{
					// The card's profile is the entry's first profile, falling back to ForProfile;
					// if neither yields an id, no event is raised.
					var ass = model.Profiles?.FirstOrDefault()?.Id;
					var cardProfileId = ass ?? model.ForProfile?.Id;

					if (cardProfileId.HasValue && _SelectedTask.Model.InfoCardId != null)
					InfoCardTapped?.Invoke(cardProfileId.Value, _SelectedTask.Model.InfoCardId.Value);
				}
			});

		}

		public EventTaskVM SelectedTask
		{
			get
			{
				return _SelectedTask;
			}
			set
			{
				_SelectedTask = value;
				NotifyPropertyChanged();
				// TaskSelected is derived from the selection, so it needs its own notification.
				NotifyPropertyChanged(nameof(TaskSelected));
			}
		}

		public bool TaskSelected => _SelectedTask != null;
		public int Width { get; set; }
		public int Height { get; set; }



		public event PropertyChangedEventHandler PropertyChanged;

		public int FontSize { get { return 20; } }
		public int ButtonFontSize { get { return 30; } }

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				handler(this, e);
			}
		}
	}
}
