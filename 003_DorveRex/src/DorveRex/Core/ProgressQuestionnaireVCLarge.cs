/*
 * Questionnaire progress controller for the large layout; both constructors pass straight to the
 * base, and only the read-only page is replaced by the large life story page.
 */
using Cyvimex;

namespace DorveRex.Core
{
    public class ProgressQuestionnaireVCLarge : ProgressQuestionnaireVC
    {
        public ProgressQuestionnaireVCLarge(IViewLoader viewLoader, IDBSingleProfileService dbService, QuestionnaireItemVM questionnaire)
        : base(viewLoader, dbService, questionnaire) {}

        public ProgressQuestionnaireVCLarge(IViewLoader viewLoader, IDBSingleProfileService dbService, int setId, string title)
        : base(viewLoader, dbService, setId, title) {}

        protected override INotifyPageStateChanged CreateReadOnlyPage()
        {
            return viewLoader.CreateLifeStoryPageLarge();
        }
    }
}
