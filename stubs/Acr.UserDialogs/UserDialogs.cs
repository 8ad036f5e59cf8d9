// Stand-in for Acr.UserDialogs: the static entry point the app calls (Init, Instance) and the
// hook a host or test sets to answer dialogs.
using System;
using System.Diagnostics;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        /// <summary>
        /// The dialogs in use; a test may put its own in place.
        /// </summary>
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();

        /// <summary>
        /// Answers a shown dialog; null answers mean Cancel. Alert: any non-null is OK; Confirm: OK unless the cancel text.
        /// Prompt: the entered text. Login: login and password on two lines. ActionSheet: the
        /// chosen button's text. When unset, every dialog answers OK with its first choice.
        /// </summary>
        public static Func<Dialog, string> Answer { get; set; }

        /// <summary>
        /// The host passes its current activity; nothing is drawn, so only its name is noted.
        /// </summary>
        public static void Init(Func<object> topActivity)
        {
            Trace.WriteLine($"UserDialogs.Init({topActivity?.Invoke()?.GetType().Name})");
        }
    }
}
