using System;
using System.Threading.Tasks;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Opened from the registration mail's link: confirms the sign-up and leads on to the login
    /// page.
    /// </summary>
    public class SignUpConfirmationVC
    {
        readonly IViewLoader viewLoader;

        public SignUpConfirmationVC(IViewLoader viewLoader)
        {
            this.viewLoader = viewLoader;
        }

        public Task InitializeScreen(string userId, string token)
        {
            // The model sends the confirmation as soon as it is built.
            var model = new SignUpConfirmationVM(Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, userId, token);
            model.ContiuneClicked += (s, e) =>
            {
                if (!viewLoader.Navigating)
                    viewLoader.NavigateToLoginScreen();
            };
            var page = viewLoader.CreateSignUpConfirmationScreen();
            viewLoader.BindModel(page, model);
            return viewLoader.NavigateTo(page);
        }
    }
}
