// Stand-in for Acr.UserDialogs: the default dialogs. Nothing is drawn; each dialog is written to
// Trace and answered through UserDialogs.Answer, or OK / first choice when no hook is set.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class UserDialogsImpl : IUserDialogs
    {
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            Ask(new Dialog { Kind = DialogKind.Alert, Message = message, Title = title, OkText = okText ?? "OK" }, "", cancelToken);

        /// <summary>
        /// Any hook answer other than the cancel text (compared ignoring case) counts as OK, so
        /// "yes" gives true. Acr.UserDialogs returns true only when its OK button is tapped.
        /// </summary>
        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            await Ask(new Dialog { Kind = DialogKind.Confirm, Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel" }, "", cancelToken) is string answer
                && !answer.Equals(cancelText ?? "Cancel", StringComparison.OrdinalIgnoreCase);

        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", string text = null, CancellationToken? cancelToken = null)
        {
            var answer = await Ask(new Dialog { Kind = DialogKind.Prompt, Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel", Placeholder = placeholder, Text = text }, text ?? "", cancelToken);
            return new PromptResult(answer != null, answer ?? text ?? "");
        }

        public async Task<LoginResult> LoginAsync(string message, string title = null, string okText = null, string cancelText = null, string loginPlaceholder = null, string passwordPlaceholder = null, CancellationToken? cancelToken = null)
        {
            var answer = await Ask(new Dialog { Kind = DialogKind.Login, Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel", Placeholder = loginPlaceholder }, "\n", cancelToken);
            var parts = (answer ?? "").Split(new[] { '\n' }, 2);
            return new LoginResult(answer != null, parts[0].TrimEnd('\r'), parts.Length > 1 ? parts[1].TrimEnd('\r') : "");
        }

        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var choices = (destructive != null ? new[] { destructive } : new string[0]).Concat(buttons ?? new string[0]).ToArray();
            var answer = await Ask(new Dialog { Kind = DialogKind.ActionSheet, Title = title, CancelText = cancel, Buttons = choices }, choices.FirstOrDefault(), cancelToken);
            return answer ?? cancel;
        }

        /// <summary>
        /// This only writes a trace line, whereas Acr.UserDialogs shows a modal loading indicator
        /// until HideLoading is called.
        /// </summary>
        public void ShowLoading(string title = null) => Trace.WriteLine($"[Loading] {title}");

        public void HideLoading() => Trace.WriteLine("[Loading] hidden");

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null)
        {
            Trace.WriteLine($"[Progress] {title}");
            return new ProgressDialog(title, onCancel);
        }

        public void Toast(string message, TimeSpan? dismissTimer = null) => Trace.WriteLine($"[Toast] {message}");

        // The hook may wait for a person (standard input), so it runs off the caller's thread.
        static Task<string> Ask(Dialog dialog, string defaultAnswer, CancellationToken? cancelToken) =>
            Task.Run(() =>
            {
                Trace.WriteLine(dialog.ToString());
                // The token only stops a dialog that has not started yet, and a hook that is
                // already running is not interrupted. Acr.UserDialogs dismisses the shown dialog
                // when the token is cancelled.
                var hook = UserDialogs.Answer;
                var answer = hook != null ? hook(dialog) : defaultAnswer;
                Trace.WriteLine($"[{dialog.Kind}] answered: {(answer == null ? dialog.CancelText ?? "Cancel" : dialog.Kind <= DialogKind.Confirm ? dialog.OkText : answer)}");
                return answer;
            }, cancelToken ?? CancellationToken.None);

        class ProgressDialog : IProgressDialog
        {
            readonly Action onCancel;
            int percent;

            public ProgressDialog(string title, Action onCancel) { Title = title; this.onCancel = onCancel; }

            public string Title { get; }

            public int PercentComplete
            {
                get => percent;
                set { percent = Math.Max(0, Math.Min(100, value)); Trace.WriteLine($"[Progress] {Title}: {percent}%"); }
            }

            public void Cancel()
            {
                Trace.WriteLine($"[Progress] {Title}: cancelled");
                onCancel?.Invoke();
            }

            public void Hide() => Trace.WriteLine($"[Progress] {Title}: hidden");
        }
    }
}
