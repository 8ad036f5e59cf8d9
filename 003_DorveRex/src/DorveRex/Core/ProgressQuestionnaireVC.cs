using System;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// One progress questionnaire: the step page while it can be edited, the read-only page once it
    /// is locked. Saving, or closing after a lock, is reported through OnQuestionnaireUpdated.
    /// </summary>
    public class ProgressQuestionnaireVC
    {
        protected IViewLoader viewLoader;
        protected IDBSingleProfileService dbService;
        protected QuestionnaireItemVM questionnaire;
        protected ProgressQuestionnaireVM model;

        public Action OnQuestionnaireUpdated { get; set; }

        bool locked = false;
        bool closing = false;

        public ProgressQuestionnaireVC(IViewLoader viewLoader, IDBSingleProfileService dbService, QuestionnaireItemVM questionnaire)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
            this.questionnaire = questionnaire;
        }

        /// <summary>
        /// A new entry of the set: it has no saved values yet.
        /// </summary>
        public ProgressQuestionnaireVC(IViewLoader viewLoader, IDBSingleProfileService dbService, int setId, string title)
            : this(viewLoader, dbService, new QuestionnaireItemVM { SetId = setId, Title = title })
        {
        }

        public void InitializeScreen(SingleProfile profile)
        {
            model = new ProgressQuestionnaireVM(profile, dbService, false, questionnaire);
            model.OnCancel = Close;
            model.OnQuestionnaireSaved = () => OnQuestionnaireUpdated?.Invoke();
            model.OnQuestionnaireLocked = () => locked = true;
            model.OnLockQuestionnaire = ConfirmLock;

            var page = questionnaire.Locked ? CreateReadOnlyPage() : viewLoader.CreateProgressQuestionnairePage();
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
            model.RefreshModel();
        }

        protected virtual INotifyPageStateChanged CreateReadOnlyPage()
        {
            return viewLoader.CreateLifeStoryPageCompact();
        }

        /// <summary>
        /// Locking ends editing, so unsaved answers are named in the question.
        /// </summary>
        void ConfirmLock(Action lockAction, bool modifiedFieldFound)
        {
            viewLoader.ShowConfirmDialog(AppResources.Lock, modifiedFieldFound ? AppResources.UnsavedChangesLost : questionnaire.Title, AppResources.Lock, AppResources.Cancel).ContinueWith(t =>
            {
                if (t.Result)
                    lockAction();
            });
        }

        void Close()
        {
            if (closing)
                return;
            closing = true;

            if (locked)
                OnQuestionnaireUpdated?.Invoke();
            else
                viewLoader.DissmisCurrentPage();
        }
    }
}
