// Stand-in for Acr.UserDialogs: the dialog service interface behind UserDialogs.Instance.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        /// <summary>
        /// text pre-fills the input; placeholder is only a hint.
        /// </summary>
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", string text = null, CancellationToken? cancelToken = null);
        Task<LoginResult> LoginAsync(string message, string title = null, string okText = null, string cancelText = null, string loginPlaceholder = null, string passwordPlaceholder = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        void ShowLoading(string title = null);
        void HideLoading();
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null);
        /// <summary>
        /// Toast returns nothing here, whereas in Acr.UserDialogs it returns an IDisposable that
        /// dismisses the toast.
        /// </summary>
        void Toast(string message, TimeSpan? dismissTimer = null);
    }
}
