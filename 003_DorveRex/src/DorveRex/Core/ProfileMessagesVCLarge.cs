using System;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Tablet variant of the notes screen: the notes list is handed to the caller's loader for the
    /// right column instead of being pushed as a page; the caller refreshes it.
    /// </summary>
    public class ProfileMessagesVCLarge : ProfileMessagesVCCompact
    {
        public ProfileMessagesVCLarge(IViewLoader viewLoader, IDBMultiProfileService dbService)
            : base(viewLoader, dbService)
        {
        }

        public void InitializeScreen(Action<object> loader, Profile profile, string title, QuickAddActionType? quickAddAction = null)
        {
            this.profile = profile;
            messagesModel = new MessagesVM(dbService, profile);
            messagesModel.PageTitle = title;

            RegisterForScreenEvents(messagesModel);

            var block = viewLoader.CreateProfilePlannerMessagesBlockLarge();
            viewLoader.BindModel(block, messagesModel);
            loader(block);

            if (quickAddAction != null)
            {
                HandleQuickAddAction(quickAddAction.Value);
            }
        }

        internal IModelRefresher GetModel()
        {
            return messagesModel;
        }
    }
}
