/*
 * Shows the system account chooser, limited to two Google account types, as soon as the activity
 * is created, and passes the chosen account name to subscribers of a static event. OnCreate builds
 * the chooser intent with the overload that fits the OS version and starts it for a result.
 * OnActivityResult raises AccountsRetrieved only when the request code matches, the result is Ok
 * and a handler is attached. The activity finishes whatever the outcome, so it never stays on
 * screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Accounts;

namespace DorveRex.Droid
{
    [Activity(Label="AccountPickerActivity", Theme = "@style/CustomThemeNoSplashNoBackground")]
    public class AccountPickerActivity: Activity
    {
        /// <summary>
        /// Request code that links the chooser's result to this activity; OnActivityResult compares
        /// against it.
        /// </summary>
        public static readonly int GET_EMAIL_ACCOUNTS_REQ_ID = 1;
        /// <summary>
        /// Static, so handlers stay attached across activity instances until removed; each raise
        /// carries a list holding exactly one account name.
        /// </summary>
        public static event EventHandler<Core.AccountsEventArgs> AccountsRetrieved;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Intent intent = null;

            // From API 23 the overload without the boolean is used; older versions pass true as
            // the always-prompt flag, so the chooser shows even when only one account matches.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                intent = AccountManager.NewChooseAccountIntent(null,
                                                               null,
                                                               new string[] { "com.google", "com.google.android.legacyimap" },
                                                               null,
                                                               null,
                                                               null,
                                                               null);
            }
            else
            {
                intent = AccountManager.NewChooseAccountIntent(null,
                                                               null,
                                                               new string[] { "com.google", "com.google.android.legacyimap" },
                                                               true,
                                                               null,
                                                               null,
                                                               null,
                                                               null);
            }
            
            StartActivityForResult(intent, GET_EMAIL_ACCOUNTS_REQ_ID);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (GET_EMAIL_ACCOUNTS_REQ_ID == requestCode)
            {
                if (Result.Ok == resultCode)
                {
                    if (AccountsRetrieved != null)
                    {
                        // Only one name is returned per pick, taken from the result's account-name
                        // extra.
                        IList<string> accounts = new List<string>();
                        accounts.Add(data.GetStringExtra(AccountManager.KeyAccountName));
                        AccountsRetrieved(this, new Core.AccountsEventArgs {  Accounts = accounts });
                    }
                }
            }

            // Runs for every request code and result, including cancel, in which case no event is
            // raised.
            this.Finish();
        }
    }
}
