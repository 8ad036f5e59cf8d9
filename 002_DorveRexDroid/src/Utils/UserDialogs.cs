/*
 * Adapts the core's dialog interface to the Acr.UserDialogs singleton. Prompt and login results
 * are copied into the core's own types, so callers never handle the library's result classes.
 * Progress dialogs are the one case passed out as object and cast back when updated or hidden.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
	/// <summary>
	/// The core's dialogs and toasts, shown through Acr.UserDialogs.
	/// </summary>
	public class UserDialogs : IUserDialogs
	{
		/// <summary>
		/// A getter rather than a stored field, so each call uses whatever instance the library
		/// holds at that moment.
		/// </summary>
		static Acr.UserDialogs.IUserDialogs Dialogs => Acr.UserDialogs.UserDialogs.Instance;

		/// <summary>
		/// Private, so the core only ever sees IPromptResult; it holds a plain copy of the library
		/// result's Ok and Text.
		/// </summary>
		class PromptResult : IPromptResult
		{
			public bool Ok { get; set; }
			public string Text { get; set; }
		}

		public async Task<IPromptResult> PromptDefaultAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null)
		{
			// Passes null as the initial text, so the field opens without prefilled content and
			// only the placeholder appears.
			var result = await Dialogs.PromptAsync(message, title, okText, cancelText, placeholder, null, cancelToken);
			return new PromptResult { Ok = result.Ok, Text = result.Text };
		}

		public async Task<IPromptResult> PromptNameAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", string text = null, CancellationToken? cancelToken = null)
		{
			// Unlike PromptDefaultAsync, the text argument is passed through to prefill the field.
			var result = await Dialogs.PromptAsync(message, title, okText, cancelText, placeholder, text, cancelToken);
			return new PromptResult { Ok = result.Ok, Text = result.Text };
		}

		public void InfoToast(string message, int timeoutMillis = 3000)
		{
			// The info, success, error and warn toasts all make the same call with only message
			// and duration, 3000 ms by default, so the four look alike.
			Dialogs.Toast(message, TimeSpan.FromMilliseconds(timeoutMillis));
		}

		public void SuccessToast(string message, int timeoutMillis = 3000)
		{
			Dialogs.Toast(message, TimeSpan.FromMilliseconds(timeoutMillis));
		}

		public void ErrorToast(string message, int timeoutMillis = 3000)
		{
			Dialogs.Toast(message, TimeSpan.FromMilliseconds(timeoutMillis));
		}

		public void WarnToast(string message, int timeoutMillis = 3000)
		{
			Dialogs.Toast(message, TimeSpan.FromMilliseconds(timeoutMillis));
		}

		public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = default(CancellationToken?), params string[] buttons)
		{
			return Dialogs.ActionSheetAsync(title, cancel, destructive, cancelToken, buttons);
		}

		public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
		{
			return Dialogs.ConfirmAsync(message, title, okText, cancelText, cancelToken);
		}

		public void ShowLoading(string title = null)
		{
			Dialogs.ShowLoading(title);
		}

		public void HideLoading()
		{
			Dialogs.HideLoading();
		}

		public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
		{
			return Dialogs.AlertAsync(message, title, okText, cancelToken);
		}

		/// <summary>
		/// The returned object must be handed back unchanged to SetProgress and HideProgress, which
		/// cast it to the library's progress dialog; any other type throws InvalidCastException.
		/// </summary>
		public object Progress(string title = null, Action onCancel = null, string cancelText = null)
		{
			return Dialogs.Progress(title, onCancel, cancelText);
		}

		/// <summary>
		/// The percentage goes to the dialog as given, with no clamping.
		/// </summary>
		public void SetProgress(object progressDialog, int percentage)
		{
			((Acr.UserDialogs.IProgressDialog)progressDialog).PercentComplete = percentage;
		}

		/// <summary>
		/// The null-conditional call makes a null dialog do nothing here, while SetProgress with
		/// null throws.
		/// </summary>
		public void HideProgress(object progressDialog)
		{
			((Acr.UserDialogs.IProgressDialog)progressDialog)?.Hide();
		}

		/// <summary>
		/// Null when the user cancels.
		/// </summary>
		public async Task<LoginResultDialog> LoginAsync(string message, string title = null, string okText = null, string cancelText = null, string loginPlaceHolder = null, string passwordPlaceHolder = null, CancellationToken? cancelToken = null)
		{
			var result = await Dialogs.LoginAsync(message, title, okText, cancelText, loginPlaceHolder, passwordPlaceHolder, cancelToken);
			// An OK answer becomes a LoginResultDialog carrying the login and password texts;
			// anything else returns null.
			return result.Ok ? new LoginResultDialog { Login = result.LoginText, Password = result.Password } : null;
		}

		/// <summary>
		/// Android's two toast lengths: 2 s short and 3.5 s long.
		/// </summary>
		public void SystemToast(string message, bool shortTimeout, bool bottomPositioned = true)
		{
			Dialogs.Toast(message, TimeSpan.FromMilliseconds(shortTimeout ? 2000 : 3500));
		}
	}
}
