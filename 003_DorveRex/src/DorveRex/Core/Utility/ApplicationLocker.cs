/*
 * Locks the app behind a login screen after a set idle time or when the user locks the device, and
 * clears the lock once login completes. SetLockTimeout (three-argument overload) stores the view
 * loader and the settings, registers for screen events and runs a one-minute timer. Each
 * TimerElapsed tick first logs out if the user's PIN has expired, then locks if the idle time has
 * reached the timeout. NoteUserInteraction keeps the last-interaction time in Configuration
 * current, and LockApplication builds a LoginVM whose events (LoginCompleted, LogoutClicked and
 * the external-login pair) finish or abandon the lock. The appLocked flag and the suppression
 * counter decide whether a new lock is shown at all.
 */
using System;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using JaltaLin.Contracts;
using Cyvimex;


namespace DorveRex.Core.Utility
{
    public class ApplicationLocker : IApplicationLockerSuppressor
    {
        public event Action<bool> OnAppUnlocked;



        /// <summary>
        /// Single shared instance, created lazily by GetInstance.
        /// </summary>
        private static ApplicationLocker instance;



        /// <summary>
        /// Periodic checker created on the first SetLockTimeout with a timeout, and reused
        /// afterwards.
        /// </summary>
        ITimer lockTimer;
        /// <summary>
        /// Timeout whose integer value is compared against elapsed minutes; null means idle locking
        /// is off.
        /// </summary>
        DeviceLockTimeout? lockTimeout;
        bool lockWhenTheDeviceIsLockedByUser;
        /// <summary>
        /// Set only by the three-argument SetLockTimeout; until then the two-argument overload does
        /// nothing.
        /// </summary>
        IViewLoader viewLoader;
        /// <summary>
        /// Nesting counter: while it is non-zero, LockApplication returns without locking; it is
        /// changed with Interlocked.
        /// </summary>
        private volatile int lockerSuppressedCount = 0;

        /// <summary>
        /// True from the moment a lock screen is prepared until login completes or
        /// UnlockApplication runs on the main thread; it blocks repeated locks.
        /// </summary>
        private bool appLocked = false;

        private ApplicationLocker()
        {

        }

        public static ApplicationLocker GetInstance()
        {
            if(instance == null)
            {
                instance = new ApplicationLocker();
            }
            return instance;
        }


        public void SetLockTimeout(DeviceLockTimeout? timeout, bool LockWhenTheDeviceIsLockedByUser)
        {
            if(viewLoader != null)
            {
                SetLockTimeout(timeout, LockWhenTheDeviceIsLockedByUser, viewLoader);
            }
        }

        public void SetLockTimeout(DeviceLockTimeout? timeout, bool LockWhenTheDeviceIsLockedByUser, IViewLoader viewLoader)
        {

            // Computed before the defaults and the stored timeout change: it is true only if there
            // was a previous interaction and the app was already locked or already idle past the
            // new timeout. Example: timeout value 5 and last interaction 7 minutes ago gives true,
            // so the app locks at the end of this call.
            bool wasActive = Configuration.Current.LastUserInteraction.HasValue && timeout.HasValue && 
                (Configuration.Current.AppLockActive || (DateTime.Now - Configuration.Current.LastUserInteraction.Value).TotalMinutes >= (int)timeout.Value);

            if (!Configuration.Current.LastUserInteraction.HasValue)
            {
                Configuration.Current.LastUserInteraction = DateTime.Now;
            }
            
            this.viewLoader = viewLoader;

            if (!timeout.HasValue && lockTimer != null)
            {
                // No timeout specified >> Stop timer that might be active
                lockTimer.StopTimer();
            }

            // Register or unregister for screen lock events from native platform
            if (LockWhenTheDeviceIsLockedByUser && !ScreenControl.GlobalInstance.IsRegisteredForScreenEvents)
            {
                ScreenControl.GlobalInstance.RegisterForSystemScreenEvents();
            }
            else if(!LockWhenTheDeviceIsLockedByUser && ScreenControl.GlobalInstance.IsRegisteredForScreenEvents)
            {
                ScreenControl.GlobalInstance.UnRegisterForSystemScreenEvents();
            }
            
            // The timer is restarted only when the timeout actually changes; calling again with
            // the same value keeps the running timer and its phase.
            if (timeout.HasValue && timeout != lockTimeout)
            {
                // Start (or restart) timer to check if we need to lock: Check screen if locked / idle time occured
                if(lockTimer == null)
                {
                    lockTimer = new Timer();
                }
                else
                {
                    lockTimer.StopTimer();
                }

                // Start timer for checking every minute if we need to lock screen or not
                lockTimer.StartTimer(TimeSpan.FromMinutes(1), TimerElapsed);
                        
            }

            // Stored after the comparison above, which needs the old value.
            lockTimeout = timeout;
            lockWhenTheDeviceIsLockedByUser = LockWhenTheDeviceIsLockedByUser;

            if(wasActive)
            {
                LockApplication();
            }

        }

        public void StopLockTimeout(bool removeLockView)
        {
            // Passing a null timeout stops the timer, and wasActive is then false. The last
            // interaction is cleared afterwards, so the next SetLockTimeout starts fresh with the
            // current time and does not lock at once.
            Configuration.Current.AppLockActive = false;
            ScreenControl.GlobalInstance.UnRegisterForSystemScreenEvents();
            SetLockTimeout(null, false, viewLoader);
            Configuration.Current.LastUserInteraction = null;

            UnlockApplication(removeLockView);
        }

        /// <summary>
        /// The result tells the timer whether to keep running, which is true exactly while a
        /// timeout is set.
        /// </summary>
        bool TimerElapsed()
        {
            // We want periodic checks and requests to keep the timer running, so always retrn true if the timer should not be stopped 
            bool keepTimerRunning = lockTimeout.HasValue;
            if (ApplicationController.Instance.DBService?.UserId != null)
            {
                UserLogin userLogin = Configuration.Current.GetUserLogin(ApplicationController.Instance.DBService.UserId);
                // An expired PIN ends the session instead of locking: logout runs on the main
                // thread and the idle check is skipped for this tick.
                if (userLogin != null && userLogin.PinExpiresUtc.HasValue && userLogin.PinExpiresUtc <= DateTime.UtcNow)
                {
                    Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {

                        // Dont show message here -> It probably is not visible as we will go to the login screen immediately
                        ApplicationController.Instance.Logout(ApplicationController.Instance.DBService, true, false, true).ConfigureAwait(false);

                    });
                    return keepTimerRunning;
                }                
            }


            // Example: timeout value 10 and last interaction 12 minutes ago gives 12 >= 10, so
            // LockApplication runs; it returns at once if the app is already locked.
            if (keepTimerRunning && Configuration.Current.LastUserInteraction.HasValue &&
                (DateTime.Now - Configuration.Current.LastUserInteraction.Value).TotalMinutes >= (int)lockTimeout)
            {
                LockApplication();
            }


            return keepTimerRunning;

        }


        public void NoteUserInteraction()
        {
            // Writes at most once every 3 seconds. Touches at 0 s, 2 s and 4 s store 0 s, keep it,
            // then store 4 s.
            if (!Configuration.Current.LastUserInteraction.HasValue || (DateTime.Now - Configuration.Current.LastUserInteraction.Value).TotalSeconds > 3)
            {
                Configuration.Current.LastUserInteraction = DateTime.Now;
            }
        }

        public void OnDeviceScreenLocked()
        {
            if (lockWhenTheDeviceIsLockedByUser)
            {
                LockApplication();
            }
            else if (ScreenControl.GlobalInstance.IsRegisteredForScreenEvents)
            {
                ScreenControl.GlobalInstance.UnRegisterForSystemScreenEvents();
            }
        }



        public void SuppressLocker()
        {
            System.Threading.Interlocked.Increment(ref lockerSuppressedCount);
        }

        public void ResumeLocker()
        {
            System.Threading.Interlocked.Decrement(ref lockerSuppressedCount);
        }




        // This might be called from multiple sources at once, e.g. the periodic timer kicks in while the app is just locked by the OS
        // => Guard with appLocked flag so that we do not try to show log in screen multiple times at once and avoid exceptions etc.
        void LockApplication()
        {
            if (appLocked)
                return; // Can only be locked once
            // Suppression is checked only here; a lock that is already showing is not removed by
            // SuppressLocker.
            if (lockerSuppressedCount != 0)
                return; // Suppressed count has been set => Do not lock

            // Without a logged-in user there is nothing to re-authenticate, so no lock happens.
            if (ApplicationController.Instance.DBService?.UserId != null)
            {
                try
                {
                    var userLogin = Configuration.Current.GetUserLogin(ApplicationController.Instance.DBService.UserId);

                    // A PIN user opens the PIN section first; otherwise email login is expanded,
                    // plus external login for external users, who are shown their external user
                    // name.
                    var (pinUser, externalUserName, token) = Configuration.Current.GetPinUser(ApplicationController.Instance.DBService.UserId);
                    var pinLoginEnabled = pinUser != null;

                    // Create or show login screen
                    var loginVM = new LoginVM(ApplicationController.Instance.DBService, Platform.GlobalInstance.BeginInvokeOnMainThread, false)
                    {
                        AppLockViewMode = true,
                        SignUpAllowed = false,
                        PINLoginExpanded = pinLoginEnabled,
                        EmailLoginExpanded = !pinLoginEnabled,
                        IslandLoginExpanded = !pinLoginEnabled && userLogin?.ExternalUser == true,
                        UserName = userLogin?.ExternalUser == true ? externalUserName : userLogin?.UserIdentityName,
                        OrganizationId = userLogin?.OrganizationId
                    };

                    loginVM.LoginCompleted += LoginCompleted;
                    loginVM.ExternalLoginClicked += ExternalLoginClicked;

                    loginVM.ExternalLoginFinished += ExternalLoginFinished;
                    loginVM.LogoutClicked += LogoutClicked;
                    // Set before the screen is shown on the main thread, so a concurrent call made
                    // in the meantime already returns.
                    appLocked = true;


                    Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        viewLoader.ShowAppLockLoginScreen(loginVM);
                        // Marked active only after the screen is shown, on the main thread.
                        Configuration.Current.AppLockActive = true;
                    });

                }
                catch (Exception e)
                {
                    // A failure while building the lock screen is only written to the console, and
                    // the app stays unlocked unless the flag was already set.
                    Console.WriteLine(e.Message);
                }
            }
        }

        private void ExternalLoginFinished(object sender, EventArgs e)
        {
            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader?.RemoveExternalLoginPage();
            });
        }

        private void LogoutClicked(object sender, bool e)
        {

            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                //we want confirmation from the user only if the app is not locked.
                ApplicationController.Instance.Logout(ApplicationController.Instance.DBService, true, !appLocked, false).ConfigureAwait(false);
            });
        }

        private void ExternalLoginClicked(object sender, EventArgs e)
        {
            if (sender is LoginVM)
            {
                var vm = sender as LoginVM;
                // The external login page is bound to the same LoginVM that raised the click, so
                // its results come back through that model's events.
                var externalLoginPage = viewLoader.CreateExternalLoginPage();

                viewLoader.BindModel(externalLoginPage, vm);
                viewLoader.NavigateTo(externalLoginPage);
            }
        }


        private void LoginCompleted(object sender, LoginCompleteResult loginResult)
        {

            // Login record of the session that was locked; it is compared with the user who just
            // logged in.
            var userLogin = ApplicationController.Instance.DBService != null ?
                Configuration.Current.GetUserLogin(ApplicationController.Instance.DBService.UserId) :
                null;

            var vm = sender as LoginVM;
            if(vm != null)
            {
                if(userLogin != null)
                {
                    vm.OrganizationId = userLogin.OrganizationId;
                }

                // A non-null DBService in the result marks a successful login; otherwise the
                // screen stays locked.
                if (loginResult.DBService != null)
                {
                    Configuration.Current.LastUserInteraction = DateTime.Now;

                    // An external-user session may only be unlocked by the same user; anyone else
                    // gets a status message and the lock stays.
                    if (userLogin != null && userLogin.ExternalUser && userLogin.UserId != loginResult.DBService.UserId)
                    {
                        vm.Status = DorveRex.Core.AppResources.DifferentLoggedInUser;
                        return;
                    }

                    viewLoader.HideAppLockLoginScreen(false);
                    appLocked = false;
                    Configuration.Current.AppLockActive = false;
                    bool pinReminderNeeded = vm.EnablePINLoginReminder && vm.PINLoginReminderVisible;
                    // If a handler is subscribed, it gets the PIN-reminder decision; otherwise
                    // this class asks the user about PIN setup itself.
                    if (OnAppUnlocked != null)
                    {
                        OnAppUnlocked(pinReminderNeeded);
                    }
                    else if (pinReminderNeeded)
                    {
                        _ = new SetupPINDeviceController(viewLoader, loginResult.DBService).AskUserPinLoginSetup(true).ContinueWith(t =>
                        {
                            
                        });
                    }
                }
            }
        }

        void UnlockApplication(bool removeLockView)
        {
            // Does nothing if no lock is active; the flag is cleared on the main thread after the
            // view is optionally hidden.
            if (appLocked)
            {
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    if (removeLockView)
                    {
                        viewLoader?.HideAppLockLoginScreen(true);
                    }

                    appLocked = false;
                });

            }
        }


    }
}
