/*
 * Shows a profile's progress for the selected questionnaire. Setting SelectedQuestionnaire
 * triggers RefreshModel, which loads progress entries from dbService, wraps them as
 * QuestionnaireItemVM and re-evaluates whether a new questionnaire can be started. UI actions are
 * forwarded as events such as OnEditQuestionnaire, OnStartQuestionnaire, OnClose and
 * QuestionnaireChooserTapped. Edit and start are blocked while offline, and a warning dialog is
 * raised instead. Results from the background continuation are posted back to the main thread
 * before any property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.HelperModels;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class ProgressVM : IModelRefresher, INotifyPropertyChanged
    {
        private readonly IDBSingleProfileService dbService;

        public SingleProfile Profile { get; private set; }
        public string DefaultSectionName => AppResources.Progress;
        public ICommand EditQuestionnaireCommand { get; set; }
        public ICommand StartQuestionnaireCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand QuestionnaireChooserTappedCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public IEnumerable<QuestionnaireItemVM> QuestionnaireList { get; set; }
        private QuestionnaireVM _SelectedQuestionnaire = null;
        public QuestionnaireVM SelectedQuestionnaire
        {
            get => _SelectedQuestionnaire;
            // Every assignment, even of the same value, raises both change notifications and
            // reloads progress through RefreshModel.
            set
            {
                _SelectedQuestionnaire = value;
                NotifyPropertyChanged(nameof(SelectedQuestionnaire));
                NotifyPropertyChanged(nameof(SelectedQuestionnaireName));
                RefreshModel();
            }
        }

        /// <summary>
        /// A null selection, or one whose Id is 0 or less such as the None entry from
        /// QuestionnaireListVM, shows the None text.
        /// </summary>
        public string SelectedQuestionnaireName => (SelectedQuestionnaire?.Id > 0) ? SelectedQuestionnaire.Name : AppResources.None;
        /// <summary>
        /// This is true only when a real questionnaire (Id &gt; 0) is selected and the loaded list
        /// is non-null with every item Locked. An empty list passes because All is true when there
        /// are no items, but a null list fails. For example, three items that are all Locked give
        /// true, and one unlocked item gives false.
        /// </summary>
        public bool CanStartNewQuestionnaire =>
            (SelectedQuestionnaire?.Id > 0) &&
            (QuestionnaireList?.All(q => q.Locked == true) ?? false);
        
        public event Action OnClose;
        public event Action<QuestionnaireItemVM> OnEditQuestionnaire;
        public event Action<int, string> OnStartQuestionnaire;
        public event Action QuestionnaireChooserTapped;
        public Action<ShowInfoDialogEventArgs> OnShowMessageDialog;

        private bool _IsLoading = false;

        public bool IsLoading
        {
            get { return _IsLoading; }
            set { _IsLoading = value; NotifyPropertyChanged(nameof(IsLoading)); }
        }

        public ProgressVM(SingleProfile profile, IDBSingleProfileService dbService, bool visibleOnDisplay)
        {
            this.dbService = dbService;
            Profile = profile;

            // When offline, a tap shows the warning instead of raising the event; the parameter
            // must be a QuestionnaireItemVM.
            EditQuestionnaireCommand = new Command((p) =>
            {
                if (!NetworkControl.GlobalInstance.Connected())
                {
                    ShowOfflineWarning();
                }
                else
                    OnEditQuestionnaire?.Invoke((QuestionnaireItemVM)p);
            }, (p) => true);

            // Its can-execute check reads CanStartNewQuestionnaire, so bound controls re-query it
            // only when RefreshModel calls CanActionInvalid after a load.
            StartQuestionnaireCommand = new Command((p) =>
            {
                if (!NetworkControl.GlobalInstance.Connected())
                {
                    ShowOfflineWarning();
                }
                else
                    OnStartQuestionnaire?.Invoke(SelectedQuestionnaire.Id, SelectedQuestionnaire.Name);
            }, (p) => CanStartNewQuestionnaire);
            
            CancelCommand = new Command((p) =>
            {
                OnClose?.Invoke();
            }, (p) => true);

            QuestionnaireChooserTappedCommand = new Command(p => QuestionnaireChooserTapped?.Invoke());
            RefreshCommand = new Command(p => RefreshModel());
        }

        public void RefreshModel()
        {
            // With no selection nothing is loaded, and QuestionnaireList keeps its previous value.
            if (SelectedQuestionnaire != null)
            {
                MainThread.BeginInvokeOnMainThread(() => { IsLoading = true; });
                
                // The continuation runs off the UI thread, so each property change is posted back
                // with BeginInvokeOnMainThread.
                dbService.GetProgress(SelectedQuestionnaire.Id).ContinueWith((task) =>
                {
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsLoading = false;

                            // A null result leaves QuestionnaireList null, which makes
                            // CanStartNewQuestionnaire false.
                            QuestionnaireList = task.Result?.Select(q => new QuestionnaireItemVM(q)).ToList();
                            NotifyPropertyChanged(nameof(QuestionnaireList));
                            NotifyPropertyChanged(nameof(CanStartNewQuestionnaire));
                            ((Command)StartQuestionnaireCommand).CanActionInvalid();

                        });
                    }
                    // This post runs after every load, successful or not, so IsLoading is cleared
                    // and the start command re-queried even when the lookup faulted.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsLoading = false;
                        ((Command)StartQuestionnaireCommand).CanActionInvalid();
                    });
                });
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void ShowOfflineWarning()
        {
            OnShowMessageDialog?.Invoke(new ShowInfoDialogEventArgs()
            {
                Title = AppResources.Progress,
                Message = AppResources.YouAreOffline + ". " + AppResources.PleaseSwitchOnInternetConnection,
                OkBtnText = AppResourcesDisplay._OK
            });
        }
    }
}
