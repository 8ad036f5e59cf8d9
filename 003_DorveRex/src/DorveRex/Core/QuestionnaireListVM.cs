/*
 * Supplies the questionnaire picker. Initialize loads the list, puts a None entry with Id 0 first
 * and selects it, then calls the optional callback. QuestionnaireSelectedCommand stores the chosen
 * item and raises OnQuestionnaireSelected. CancelCommand raises the same event with the unchanged
 * selection, so listeners handle both cases the same way. The Id 0 entry is the one ProgressVM
 * treats as no questionnaire.
 */
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.HelperModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public class QuestionnaireListVM : INotifyPropertyChanged
    {
        public event Action<QuestionnaireVM> OnQuestionnaireSelected;
        public EventHandler<IEnumerable<QuestionnaireVM>> OnShowQuestionnaireOptions;

        public static readonly Guid FilterNoneIdOption = Guid.Empty;

        /// <summary>
        /// Built once per instance from the current resource text, and used by ParseTitle as the
        /// replacement for the copy marker.
        /// </summary>
        private readonly string copyNounTitle = $"({ AppResources.CopyNoun})";

        private readonly IDBSingleProfileService dbService;

        public QuestionnaireListVM(IDBSingleProfileService dbService)
        {
            QuestionnaireSelectedCommand = new Command((p) =>
            {
                SelectedQuestionnaire = (QuestionnaireVM)p;
                NotifyPropertyChanged(nameof(SelectedQuestionnaire));
                OnQuestionnaireSelected?.Invoke(SelectedQuestionnaire);
            });

            CancelCommand = new Command((p) =>
            {
                OnQuestionnaireSelected?.Invoke(SelectedQuestionnaire);
            });

            this.dbService = dbService;
        }

        public void Initialize(Action initializedCallback = null)
        {
            // The list is replaced by an empty one before the load, so readers see no items until
            // the load finishes.
            QuestionnaireList = new List<QuestionnaireVM>();
            dbService.GetQuestionnaireList().ContinueWith((task) =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    // The AddRange cast needs QuestionnaireList to still be the List created above
                    // when this runs on the main thread.
                    Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                        {
                            ((List<QuestionnaireVM>)QuestionnaireList).AddRange(task.Result.Select(el => new QuestionnaireVM()
                            {
                                Id = el.Id,
                                Name = ParseTitle(el.Name),
                                Selected = false,
                            }).ToList());

                            // It is inserted after the loaded items so it always ends up first,
                            // and the next line makes it the default selection.
                            QuestionnaireList.Insert
                            (
                                0,
                                new QuestionnaireVM()
                                {
                                    Id = 0,
                                    Name = AppResources.None,
                                }
                            );

                            SelectedQuestionnaire = QuestionnaireList.First();

                            NotifyPropertyChanged(nameof(QuestionnaireList));
                            NotifyPropertyChanged(nameof(SelectedQuestionnaire));

                            initializedCallback?.Invoke();
                        });
                }
                else
                {
                    // On failure the callback still runs, but the list stays empty and
                    // SelectedQuestionnaire keeps its previous value.
                    initializedCallback?.Invoke();
                }
            });
        }
        
        private string ParseTitle(string title)
        {
            // Null or empty titles become an empty string. Otherwise each occurrence of the copy
            // key is replaced, so a title that contains the key once gains one parenthesised copy
            // noun in its place.
            return !string.IsNullOrEmpty(title)
                ? title.Replace(Constants.InfoFieldCopyRresourceKey, copyNounTitle)
                : string.Empty;
        }

        public IList<QuestionnaireVM> QuestionnaireList { get; set; }
        public string PageTitle => AppResources.Questionnaire;
        public QuestionnaireVM SelectedQuestionnaire { get; set; }
        public Command QuestionnaireSelectedCommand { get; set; }
        public Command CancelCommand { get; set; }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
