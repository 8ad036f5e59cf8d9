// Stand-in for Acr.UserDialogs: the answers of prompts, logins and the progress dialog handle.
namespace Acr.UserDialogs
{
    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
    }

    public class LoginResult
    {
        public LoginResult(bool ok, string loginText, string password) { Ok = ok; LoginText = loginText; Password = password; }
        public bool Ok { get; }
        public string LoginText { get; }
        public string Password { get; }
    }

    public interface IProgressDialog
    {
        string Title { get; }
        int PercentComplete { get; set; }
        /// <summary>
        /// Presses the dialog's cancel button.
        /// </summary>
        void Cancel();
        void Hide();
    }
}
