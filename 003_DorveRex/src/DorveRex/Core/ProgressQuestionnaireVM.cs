/*
 * Drives a paged questionnaire editor for one profile on top of the shared life-story view model.
 * RefreshModel loads the progress fields, and the overridden hooks tag each field with its section
 * and decide which fields become pageable Fields and which become Sections. Commands let the user
 * cancel, save, lock, or move between items, and moving saves any modified answers without closing
 * the page. Save and lock run as background tasks whose continuations return to the main thread to
 * update IsLoading, show a toast and raise the host callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JaltaLin.Contracts;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class ProgressQuestionnaireVM : LifeStoryVM
    {
        #region Fields
        public Action OnCancel;
        public Action OnQuestionnaireLocked;
        /// <summary>
        /// Receives the action that performs the lock and whether any field is still modified. The
        /// lock only runs if the host invokes that action, for example after a confirmation.
        /// </summary>
        public Action<Action, bool> OnLockQuestionnaire;
        public Action OnQuestionnaireSaved;
        public Action<ShowInfoDialogEventArgs> OnShowMessageDialog;

        private readonly Questionnaire questionnaire;
        private InfoFieldValue _CurrentVisibleItem;
        /// <summary>
        /// Zero-based index of the shown item; a negative value makes ProgressAnswerXOf empty.
        /// </summary>
        private int _CurrentVisibleItemPosition = 0;
        private bool _IsLoading;
        #endregion

        #region Constructor        
        public ProgressQuestionnaireVM(SingleProfile profile, IDBSingleProfileService dbService, bool visibleOnDisplay, QuestionnaireItemVM questionnaire)
            : base(profile, dbService, visibleOnDisplay)
        {
            // A locked questionnaire opens read-only, which keeps section rows in Fields and
            // disables Save and Lock.
            IsReadOnly = questionnaire.Locked;
            PageTitle = AppResources.Questionnaire;

            this.QuestionnaireName = questionnaire.Title;
            this.questionnaire = questionnaire;


            CancelCommand = new Cyvimex.Command((p) => 
            {
                OnCancel?.Invoke(); 
            }, (p)=>!IsLoading);

            SaveCommand = new Cyvimex.Command((p) =>
            {
                SaveQuestionnaire();

            }, (p) => !IsReadOnly && !IsLoading);


            // Lock needs a set id, which exists only after a successful first save;
            // LockQuestionnaire relies on this when it reads the id's Value.
            LockCommand = new Cyvimex.Command((p) =>
            {                
                LockQuestionnaire();
            }, (p) => questionnaire?.ProfileInfoValueSetId != null && !IsReadOnly && !IsLoading);


            // Always executable; paging to another item autosaves pending edits but keeps the page
            // open.
            CurrentPositionChangedCommand = new Cyvimex.Command( (p) =>
            {
                ItemPositionChanged();         
            },  (p) => true);
        }
        #endregion

        #region Methods
        public override void RefreshModel()
        {
            // IsLoading is set on the main thread because its setter raises bindings and
            // re-evaluates commands; the fetch below starts without waiting for it.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsLoading = true;
            });

            dbService.GetProgressFields(questionnaire.SetId, questionnaire.ProfileInfoValueSetId).ContinueWith(GetInfoFieldsValueCompleted);
        }

        protected override void GetInfoFieldsValueCompleted(Task<IEnumerable<ProfileInfoFieldValue>> task)
        {
            base.GetInfoFieldsValueCompleted(task);
        }

        /// <summary>
        /// Sort orders are kept as stored, with no shifting.
        /// </summary>
        protected override int IncreaseSortOrder(int order)
        {
            return order;
        }

        protected override void InsertDefaultSectionField() //nothing to do here
        {            
        }

        protected override void SortFieldsAndSections(IList<InfoFieldValue> fields)
        {
            // Example: [Section A, Text1, Section B, Text2] gives editable Fields [Text1, Text2]
            // and Sections [A, B], with the go-to button shown; in read-only mode Fields keeps all
            // four rows.
            Fields = fields.Where(f => this.IsReadOnly || f.FieldType != FieldTypes.Section).ToList();
            Sections = fields.Where(f => f.FieldType == FieldTypes.Section).ToList();

            // Jumping between sections is only offered when there are at least two.
            GotoSectionBtnVisible = Sections.Count() > 1;

            // The field count may have changed, so the step text and section label are refreshed.
            NotifyPropertyChanged("ProgressAnswerXOf", false);
            NotifyPropertyChanged("SectionName", false);
        }

        protected override IList<InfoFieldValue> FilterTypes(IList<InfoFieldValue> fields)
        {
            string currentSectionName = null;
            // Walks in order and gives each non-section field the name of the nearest section
            // above it. Fields before the first section, or under a section with an empty name,
            // keep their existing SectionName.
            foreach (var f in fields)
            {
                if (f.FieldType == FieldTypes.Section)
                {
                    currentSectionName = f.Name;
                }
                else
                {
                    if (!string.IsNullOrEmpty(currentSectionName))
                    {
                        f.SectionName = currentSectionName;
                    }
                }
            }
            // When editable, layout rows and phone and address fields are dropped; read-only mode
            // keeps every field.
            IList<InfoFieldValue> filteredFields = fields.Where(f => this.IsReadOnly || (f.FieldType != FieldTypes.Section
                                                                                        && f.FieldType != FieldTypes.NewLine
                                                                                        && f.FieldType != FieldTypes.Phone
                                                                                        && f.FieldType != FieldTypes.Address
                                                                                        && f.FieldType != FieldTypes.Separator)).ToList();

            return filteredFields;
        }
        #endregion
        #region Properties
        public int CurrentVisibleItemPosition
        {
            get
            {
                return _CurrentVisibleItemPosition;
            }
            set
            {
                // Raises both notifications on every set, even when the value is unchanged.
                _CurrentVisibleItemPosition = value;
                NotifyPropertyChanged("ProgressAnswerXOf", false);
                NotifyPropertyChanged("SectionName", false);
            }
        }
        /// <summary>
        /// Current displayed field in a viewmodel
        /// </summary>
        public InfoFieldValue CurrentVisibleItem
        {
            get
            {
                return _CurrentVisibleItem;
            }
            set
            {
                _CurrentVisibleItem = value;
                NotifyPropertyChanged("SectionName", false);
                // Re-raising Value on the item makes its editor redraw the current answer.
                _CurrentVisibleItem?.NotifyPropertyChanged("Value");
            }
        }

        public string ProgressAnswerXOf
        {
            get
            {
                // Example: with 10 fields and position 2 this formats StepXOfY with 3 and 10. The
                // result is empty when there are no fields or the position is negative.
                return Fields?.Any() != true || CurrentVisibleItemPosition < 0 ? string.Empty : string.Format(AppResources.StepXOfY, CurrentVisibleItemPosition + 1, Fields.Count());
            }
        }

        public string SectionName { get => CurrentVisibleItem?.SectionName; }

        public override bool IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                // The command predicates read IsLoading, so they are re-evaluated after every
                // change.
                _IsLoading = value;
                NotifyPropertyChanged("IsLoading", false);
                ((Cyvimex.Command)SaveCommand).CanActionInvalid();
                ((Cyvimex.Command)LockCommand).CanActionInvalid();
                CancelCommand.CanActionInvalid();
            }
        }

        public string QuestionnaireName { get; set; }

        public override string DefaultSectionName => AppResources.Progress;

        public ICommand SaveCommand { get; set; }

        public ICommand LockCommand { get; set; }

        public ICommand CurrentPositionChangedCommand { get; set; }


        #endregion

        #region Logic
        /// <summary>
        /// dismissPage is true for the Save button and false for the autosave triggered by paging.
        /// </summary>
        private void SaveQuestionnaire(bool dismissPage = true)
        {
            IsLoading = true;

            if (questionnaire.ProfileInfoValueSetId.HasValue)
            {
                dbService.UpdateQuestionnaire(ParseFields(), questionnaire.ProfileInfoValueSetId)
                        .ContinueWith((t) => OnQuestionnaireUpserted(t, dismissPage));
            }
            else
            {
                // The first save creates the set id locally and inserts; later saves update the
                // same id. The id is assigned before the insert finishes and is cleared again if
                // that insert fails.
                questionnaire.ProfileInfoValueSetId = Guid.NewGuid();
                // The set id is assigned before the insert finishes.
                dbService.InsertQuestionnaire(ParseFields(), questionnaire.ProfileInfoValueSetId)
                        .ContinueWith((t) =>
                        {
                            // A faulted or cancelled insert clears the id, so the next save tries
                            // an insert again and Lock stays disabled.
                            if (t.Status != TaskStatus.RanToCompletion)
                                questionnaire.ProfileInfoValueSetId = null;
                            OnQuestionnaireUpserted(t, dismissPage);
                        });
            }
        }

        /// <summary>
        /// Runs on the main thread because it changes bindable state and re-evaluates LockCommand,
        /// which depends on the set id.
        /// </summary>
        private void OnQuestionnaireUpserted(Task task, bool dismissPage)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
                ((Cyvimex.Command)LockCommand).CanActionInvalid();

                if (task.Status == TaskStatus.RanToCompletion)
                {
                    Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.QuestionnaireSaved, true, true);

                    // Modified flags are cleared only after a successful save, so a failed save
                    // leaves the edits pending for the next autosave and for the warning passed
                    // when locking.
                    foreach (var field in Fields)
                    {
                        field.Modified = false;
                        field.NotifyPropertyChanged("Modified");
                    }

                    if (dismissPage)
                    {
                        OnQuestionnaireSaved?.Invoke();

                    }
                }
                else
                {
                    Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.FailedSaveQuestionnaire, true, true);
                }
            });
        }

        /// <summary>
        /// Builds a new contract list from the current Fields in order. While editable this
        /// excludes the rows that SortFieldsAndSections and FilterTypes removed.
        /// </summary>
        private IEnumerable<ProfileInfoValueContract> ParseFields()
        {
            List<ProfileInfoValueContract> fields = new List<ProfileInfoValueContract>();
            foreach (var field in Fields)
            {
                fields.Add(new ProfileInfoValueContract
                {
                    Choices = field.Choices,
                    FieldType = field.FieldType,
                    FullLine = field.FullLine,
                    InOutVisible = field.InOutVisible,
                    MaxValue = field.MaxValue,
                    MaxValueLabel = field.MaxValueLabel,
                    MinValue = field.MinValue,
                    MinValueLabel = field.MinValueLabel,
                    Name = field.Name,
                    Order = field.Order,
                    ProfileInfoFieldId = field.ProfileInfoFieldId,
                    Value = GetFieldValue(field),
                    TimeStamp = field.TimeStamp
                });
            }
            return fields;
        }

        private string GetFieldValue(InfoFieldValue infoFieldValue)
        {
            if (infoFieldValue.FieldType == FieldTypes.Multichoice)
            {
                // Example: values ["a", "b"] are sent as "a,b"; a null or empty selection is sent
                // as null.
                return infoFieldValue.MultiChoiceValues?.Any() == true ? string.Join(",", infoFieldValue.MultiChoiceValues) : null;
            }
            else if (infoFieldValue.FieldType == FieldTypes.Date)
            {
                return ParseDateFieldForSending(infoFieldValue.Value);
            }
            return infoFieldValue.Value;
        }
        private string ParseDateFieldForSending(string value)
        {
            string parsedValue = null;
            if (string.IsNullOrWhiteSpace(value))
                return parsedValue;

            if (DateTime.TryParse(value, out var date))
            {
                // The date is parsed with the current culture and sent in an invariant form with
                // seconds set to 00. Blank or unparseable input is sent as null.
                parsedValue = date.ToString("yyyy-MM-ddTHH:mm:00", CultureInfo.InvariantCulture);
            }
            return parsedValue;
        }

        private void LockQuestionnaire()
        {
            //if network is off, show Network Disabled Warning
            if (!Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                // Offline, only a warning is shown and neither the host callback nor the service
                // is called.
                ShowOfflineWarning();
            }
            else
            {
                // Computed before calling the host so that it can react to unsaved edits; the lock
                // action below does not save them.
                bool modifiedFieldFound = Fields?.Any(f => f.Modified) == true;

                OnLockQuestionnaire?.Invoke(() =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsLoading = true;
                    });

                    // The lock itself does not depend on the host: its continuation marshals the
                    // outcome back to the main thread.
                    dbService.LockQuestionnaire(questionnaire.ProfileInfoValueSetId.Value).ContinueWith((task) =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsLoading = false;

                            if (task.Status == TaskStatus.RanToCompletion)
                            {
                                Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.QuestionnaireLocked, true, true);
                                // IsReadOnly is set only after the service confirms the lock; a
                                // failure leaves the page editable.
                                IsReadOnly = true;
                                // Save and Lock read IsReadOnly, so they are re-checked now.
                                ((Cyvimex.Command)SaveCommand).CanActionInvalid();
                                ((Cyvimex.Command)LockCommand).CanActionInvalid();
                                NotifyPropertyChanged("IsReadOnly", false);
                                // Bindings that depend on IsReadOnly and Fields are told to
                                // refresh.
                                NotifyPropertyChanged("Fields", false);
                                OnQuestionnaireLocked?.Invoke();
                            }
                            else
                            {
                                Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.FailedToLockQuestionnaire, true, true);
                            }

                        });
                    });
                }, modifiedFieldFound);
            }
        }

        private void ItemPositionChanged()
        {
            // Autosave runs only when at least one field is modified, so paging through unchanged
            // items makes no service calls.
            if (Fields?.Any(f => f.Modified) == true)
            {
                SaveQuestionnaire(false);
            }
        }

        private void ShowOfflineWarning()
        {
            // The confirm task is discarded, so the caller continues without waiting for the
            // dialog.
            _ = Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.YouAreOffline + ". " + AppResources.PleaseSwitchOnInternetConnection, AppResources.Progress, AppResourcesDisplay._OK);
        }

        #endregion
    }
}
