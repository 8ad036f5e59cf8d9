/*
 * Declares the user dialogs: text prompts, toasts, an action sheet, confirmation, loading and
 * progress indicators, alerts, a login prompt and a system toast. The question-asking methods
 * return tasks and take an optional cancellation token. The toast, loading and progress calls
 * return void.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public interface IUserDialogs
    {
        // string input
        Task<IPromptResult> PromptDefaultAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null);
        /// <summary>
        /// Works like the default prompt but also takes an initial text, so the field can start
        /// prefilled. IPromptResult reports Ok and the entered Text.
        /// </summary>
        Task<IPromptResult> PromptNameAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", string text = null, CancellationToken? cancelToken = null);

        // toasts
        void InfoToast(string message, int timeoutMillis = 3000);
        /// <summary>
        /// Toast timeouts are in milliseconds and default to 3000, which is three seconds.
        /// </summary>
        void SuccessToast(string message, int timeoutMillis = 3000);
        void ErrorToast(string message, int timeoutMillis = 3000);
        void WarnToast(string message, int timeoutMillis = 3000);

        // action sheet
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = default(CancellationToken?), params string[] buttons);

        // boolean input
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        // loading dialog
        void ShowLoading(string title = null);
        void HideLoading();

        // basic alert
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        // progress dialog
        object Progress(string title = null, Action onCancel = null, string cancelText = null);
        /// <summary>
        /// Expects the untyped object that Progress returned, so several progress dialogs can be
        /// told apart.
        /// </summary>
        void SetProgress(object progressDialog, int percentage);
        void HideProgress(object progressDialog);

        // logins
        Task<LoginResultDialog> LoginAsync(string message, string title = null, string okText = null, string cancelText = null, string loginPlaceHolder = null, string passwordPlaceHolder = null, CancellationToken? cancelToken = null);

        /// <summary>
        /// Unlike the other toasts, it takes no millisecond timeout, only a short-or-long choice
        /// and a bottom-position flag.
        /// </summary>
        void SystemToast(string message, bool shortTimeout = true, bool bottomPositioned = true);
    }
}
