/*
 * Builds the about view model for a user and fills in the system message text, the link handler
 * and the close command. It then creates the about page, binds the model to it and navigates to
 * it.
 */
using System;
using Cyvimex;
using DorveRex.Core.Utility;

namespace DorveRex.Core
{
    /// <summary>
    /// Shows the about page: app version, legal and home-page links, and the system message
    /// banner of the signed-in user.
    /// </summary>
    public class AboutCyvimexVC
    {
        IViewLoader viewLoader;

        public AboutCyvimexVC(IViewLoader viewLoader)
        {
            this.viewLoader = viewLoader;
        }

        public void InitializeScreen(Guid userId)
        {
            var model = new AboutCyvimexVM(userId);
            var message = Configuration.Current.SystemMessage;
            // A missing or deleted system message leaves the text null.
            model.SystemMessageText = message != null && !message.Deleted ? message.Text : null;
            // Links open through the web navigator, whose close action dismisses the page it
            // showed.
            model.WebpageLinkClicked = (url, title) => WebUrlNavigator.NavigateToLink(url, viewLoader, title, () => viewLoader.DissmisCurrentPage());
            model.CancelCommand = new Command(p =>
            {
                // Close does nothing while a navigation is under way.
                if (!viewLoader.Navigating)
                    viewLoader.DissmisCurrentPage();
            });

            var page = viewLoader.CreateCyvimexAboutPage();
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
        }
    }
}
