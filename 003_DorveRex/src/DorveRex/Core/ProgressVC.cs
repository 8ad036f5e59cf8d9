/*
 * Drives a profile's progress page and the questionnaire chooser that shares it. InitializeScreen
 * builds both models, wires their events and shows the page through LoadScreen. Editing or
 * starting an entry creates a ProgressQuestionnaireVC whose update callback is
 * QuestionnaireUpdated, which returns to this page and reloads it.
 */
using System;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Progress screen of one profile: the chosen questionnaire's entries, a page to choose the
    /// questionnaire, and a controller per entry to edit or start one.
    /// </summary>
    public class ProgressVC
    {
        protected IViewLoader viewLoader;
        protected IDBSingleProfileService iDBSingleProfileService;
        protected ProgressVM progressModel;
        protected QuestionnaireListVM questionnaireListModel;
        /// <summary>
        /// Set by LoadScreen; QuestionnaireUpdated pops back to it, so an override of LoadScreen
        /// has to set it as well.
        /// </summary>
        protected object page;

        public ProgressVC(IViewLoader viewLoader, IDBSingleProfileService iDBSingleProfileService)
        {
            this.viewLoader = viewLoader;
            this.iDBSingleProfileService = iDBSingleProfileService;
        }

        public void InitializeScreen(SingleProfile profile, bool visibleOnDisplay = false)
        {
            progressModel = new ProgressVM(profile, iDBSingleProfileService, visibleOnDisplay);
            progressModel.OnClose += CloseView;
            // Each edit or start gets a new controller, made through the virtual factories below
            // so subclasses can swap the controller type.
            progressModel.OnEditQuestionnaire += q => CreateController(q).InitializeScreen(profile);
            progressModel.OnStartQuestionnaire += (setId, title) => CreateController(setId, title).InitializeScreen(profile);
            progressModel.QuestionnaireChooserTapped += ShowQuestionnaireChooser;
            progressModel.OnShowMessageDialog = e => viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);

            questionnaireListModel = new QuestionnaireListVM(iDBSingleProfileService);
            questionnaireListModel.OnQuestionnaireSelected += QuestionnaireSelected;
            // The chooser model is set up before the page is shown, so the chooser can open as
            // soon as it is tapped.
            questionnaireListModel.Initialize();

            LoadScreen();
        }

        protected virtual void LoadScreen()
        {
            page = viewLoader.CreateProgressPageCompact();
            viewLoader.BindModel(page, progressModel);
            viewLoader.NavigateTo(page);
        }

        protected virtual void CloseView()
        {
            // Ignored while a navigation is running, so a second close tap does not dismiss
            // another page.
            if (viewLoader.Navigating)
                return;

            viewLoader.DissmisCurrentPage();
        }

        /// <summary>
        /// A saved or locked questionnaire closes its pages and the entries are loaded again.
        /// </summary>
        protected virtual void QuestionnaireUpdated()
        {
            // Posted to the main thread because the questionnaire controller calls back from its
            // save and close handlers.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // Pops every questionnaire page above the progress page, then reloads the entries
                // so the saved or locked one shows its new state.
                viewLoader.PopToPage(page, false);
                progressModel.RefreshModel();
            });
        }

        protected virtual ProgressQuestionnaireVC CreateController(QuestionnaireItemVM questionnaire)
        {
            // The callback is set here, so every controller made by this class reports back to
            // QuestionnaireUpdated.
            return new ProgressQuestionnaireVC(viewLoader, iDBSingleProfileService, questionnaire) { OnQuestionnaireUpdated = QuestionnaireUpdated };
        }

        protected virtual ProgressQuestionnaireVC CreateController(int setId, string title)
        {
            return new ProgressQuestionnaireVC(viewLoader, iDBSingleProfileService, setId, title) { OnQuestionnaireUpdated = QuestionnaireUpdated };
        }

        void ShowQuestionnaireChooser()
        {
            if (viewLoader.Navigating)
                return;

            var view = viewLoader.CreateQuestionnaireListView();
            viewLoader.BindModel(view, questionnaireListModel);
            // The chooser view is wrapped in a page of its own, which QuestionnaireSelected later
            // dismisses.
            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(view, false));
        }

        /// <summary>
        /// Also raised on cancel with the selection unchanged; either way the chooser page closes.
        /// </summary>
        void QuestionnaireSelected(QuestionnaireVM questionnaire)
        {
            // The chooser page is dismissed before the selection is set, so the progress page is
            // on top when it reacts to the change.
            viewLoader.DissmisCurrentPage();
            progressModel.SelectedQuestionnaire = questionnaire;
        }
    }
}
