/*
 * Bridges AccountPickerActivity's static AccountsRetrieved event to this instance's event. Each
 * request subscribes, starts the activity in a new task, and unsubscribes on the first answer it
 * receives.
 */
using System;
using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
	/// <summary>
	/// Asks the user for an e-mail account through AccountPickerActivity.
	/// </summary>
	public class AccountPicker : IAccountPicker
	{
		public event EventHandler<AccountsEventArgs> AccountsRetrieved;

		public void GetEmailAccountsAsync()
		{
			// Removing before adding leaves one subscription even when a request starts while
			// another is still pending, so each answer is raised once.
			AccountPickerActivity.AccountsRetrieved -= OnAccountsRetrieved;
			AccountPickerActivity.AccountsRetrieved += OnAccountsRetrieved;

			var context = Android.App.Application.Context;
			context.StartActivity(new Intent(context, typeof(AccountPickerActivity)).SetFlags(ActivityFlags.NewTask));
		}

		void OnAccountsRetrieved(object sender, AccountsEventArgs e)
		{
			AccountPickerActivity.AccountsRetrieved -= OnAccountsRetrieved;
			AccountsRetrieved?.Invoke(this, e);
		}
	}
}
