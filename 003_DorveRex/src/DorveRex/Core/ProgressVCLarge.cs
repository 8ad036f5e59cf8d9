/*
 * Embeds the progress view into a host chosen by the caller instead of navigating to it. Closing
 * and screen loading are no-ops here, and every questionnaire controller it creates reports back
 * through QuestionnaireUpdated, which dismisses the current page and refreshes the shared progress
 * model.
 */
using System;
using Cyvimex;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class ProgressVCLarge : ProgressVC
    {
        public ProgressVCLarge(IViewLoader viewLoader, IDBSingleProfileService iDBSingleProfileService)
        : base(viewLoader, iDBSingleProfileService) {}

        /// <summary>
        /// The page is built and bound here, then handed to the loader callback, so the caller
        /// decides where it is placed.
        /// </summary>
        public void InitializeScreen(Action<object> loader, SingleProfile profile)
        {
            InitializeScreen(profile, true);

            var page = viewLoader.CreateProgressView();
            viewLoader.BindModel(page, progressModel);

            loader.Invoke(page);
        }

        protected override void CloseView() {}

        protected override void LoadScreen() {}

        protected override void QuestionnaireUpdated()
        {
            // Updates that arrive while a navigation is in progress are ignored.
            if (viewLoader.Navigating)
                return;

            // Page dismissal and the model refresh are queued on the main thread because both
            // touch the UI.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                viewLoader.DissmisCurrentPage();

                //refresh model
                progressModel.RefreshModel();
            });
        }

        /// <summary>
        /// OnQuestionnaireUpdated is wired so updates from the child controller reach
        /// QuestionnaireUpdated.
        /// </summary>
        protected override ProgressQuestionnaireVC CreateController(QuestionnaireItemVM questionnaire)
        {
            return new ProgressQuestionnaireVCLarge(viewLoader, iDBSingleProfileService, questionnaire) { OnQuestionnaireUpdated = QuestionnaireUpdated };
        }

        protected override ProgressQuestionnaireVC CreateController(int setId, string title)
        {
            return new ProgressQuestionnaireVCLarge(viewLoader, iDBSingleProfileService, setId, title) { OnQuestionnaireUpdated = QuestionnaireUpdated };
        }

        internal IModelRefresher GetModel()
        {
            return progressModel;
        }
    }
}
