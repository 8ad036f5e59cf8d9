/*
 * Runs the login flow. InitializeScreen builds a LoginVM, subscribes to its UI events and maps
 * each one to a navigation step through IViewLoader or to a call on ApplicationController. A
 * successful login and a verified sign-up are passed on to outside listeners as LoginCompleted and
 * OnSignupVerified, each carrying an IDBUserService. Work that may finish off the UI thread is
 * sent back through BeginInvokeOnMainThread before it touches the model or the views. Members that
 * forward to the model need InitializeScreen to have run first, because model stays null until
 * then.
 */
using Cyvimex;
using DorveRex.Core.Utility;
using System;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public class LoginVC
    {
        IViewLoader viewLoader;
        IDBGlobalService dbService;
        /// <summary>
        /// Kept from InitializeScreen so that SetDesktopViewByCode can later fill in its Code and
        /// DBGlobalService before handing it on.
        /// </summary>
        ProfileByCodeData profileSetupData;
        LoginVM model;
        public event EventHandler<IDBUserService> LoginCompleted;
        public event EventHandler<IDBUserService> OnSignupVerified;

        public LoginVC(IViewLoader viewLoader, IDBGlobalService dbService)
        {
            this.dbService = dbService;
            this.viewLoader = viewLoader;
        }

        /// <summary>
        /// Reads and writes straight through to the model, so it throws if InitializeScreen has not
        /// been called yet.
        /// </summary>
        public bool SignUpAllowed
        {
            get { return model.SignUpAllowed; }
            set { model.SignUpAllowed = value; }
        }

        public void InitializeScreen(ProfileByCodeData profileSetupData)
        {
            this.profileSetupData = profileSetupData;
            // The lambda lets the model schedule an action on the UI thread through the platform
            // dispatcher, and the AttachNextProfile flag is passed on to the model unchanged.
            this.model = new LoginVM(dbService, userVM =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(userVM);
            }, profileSetupData.AttachNextProfile);
            this.model.LoginCompleted += model_LoginCompleted;
            this.model.CreateProfileForDisplayClicked += CreateProfileForDisplay;
            this.model.SetDesktopViewByCodeClicked += SetDesktopViewByCode;
            this.model.SignUpClicked += model_SignUpClicked;
            this.model.ForgotPasswordClicked += Model_ForgotPasswordClicked;
            this.model.WebpageLinkClicked += Model_WebpageLinkClicked;
            this.model.ExternalLoginClicked += Model_ExternalLoginClicked;
            this.model.ExternalLoginFinished += Model_ExternalLoginFinished;
            this.model.ProfileByCodeClicked += Model_ProfileByCodeClicked;
            this.model.DiscardUserConsentClicked += DiscardUserConsentClicked;
            this.model.OtherLoginOptionsClicked += Model_OtherLoginOptionsClicked;
            this.model.RegisterInstructionsClicked += Model_RegisterInstructionsClicked;

            // When another profile is being added, the add-profile start page is shown and the
            // method returns early, so the first-use sign-up below is skipped.
            if(profileSetupData.AttachNextProfile)
            {
                var startPage = viewLoader.CreateAddProfileStartScreen();
                startPage.Appearing += Screen_Appearing;
                viewLoader.BindModel(startPage, this.model);
                viewLoader.NavigateTo(startPage);
                return;
            }

            var screen = viewLoader.CreateStartScreen(Configuration.Current.DisplayOnly, Configuration.Current.FirstUse);
            screen.Appearing += Screen_Appearing;
            viewLoader.BindModel(screen, this.model);

            // The sign-up screen opens by itself only when the device is not display-only and this
            // is the first use. It passes shouldDelay as true.
            if(!Configuration.Current.DisplayOnly)
            {
                if (Configuration.Current.FirstUse)
                    CreateSignUpScreen(true);
            }
        }

        void CreateSignUpScreen(bool shouldDelay = false)
        {
            var controller = new SignUpVC(viewLoader, this.dbService);
            var previousPage = (object)viewLoader.GetCurrentPage();
            var dataFieldProvided = Configuration.Current.FirstUse;
            controller.OnSignupVerified += SingUpVCOnSignupVerified;
            controller.OnExternalSignUpFailed += ExternalSignUpFailed;
            // Lets the sign-up controller return to the login screen by closing its own page.
            controller.ShowLoginScreen += () => viewLoader.DissmisCurrentPageAsync();
            // The first-use call from InitializeScreen waits 1000 ms before the sign-up screen
            // opens. The sign-up button waits 0 ms.
            var len = shouldDelay ? 1000 : 0;
            // The continuation runs on a thread-pool thread, so the controller's InitializeScreen
            // is sent back to the main thread.
            Task.Delay(len).ContinueWith(t =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    controller.InitializeScreen(Configuration.Current.FirstUse);
                });
            });
        }

        /// <summary>
        /// The error can arrive from a background thread, so the status text and the return to the
        /// login screen are both run on the main thread.
        /// </summary>
        void ExternalSignUpFailed(string error)
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                model.Status = error;
                viewLoader.NavigateToLoginScreen();
            });
        }

        /// <summary>
        /// Subscribers are told before the status is cleared. The outgoing event is raised on
        /// whichever thread the sign-up controller used.
        /// </summary>
        void SingUpVCOnSignupVerified(object sender, IDBUserService dbUserService)
        {
            OnSignupVerified?.Invoke(sender, dbUserService);
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                model.Status = string.Empty;
            });
        }

        void Model_RegisterInstructionsClicked(object sender, EventArgs e)
        {
            var registerInstructionsPage = viewLoader.CreateRegisterInstructionsPage();
            viewLoader.BindModel(registerInstructionsPage, this.model);
            viewLoader.NavigateTo(registerInstructionsPage);
        }

        void Model_OtherLoginOptionsClicked(object sender, EventArgs e)
        {
            var screen = viewLoader.CreateOtherLoginOptionsPage(false);
            viewLoader.BindModel(screen, this.model);
            viewLoader.NavigateTo(screen);
        }

        void DiscardUserConsentClicked(object sender, IDBUserService dbUserService)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // The task that Logout returns is not awaited, so this handler returns before the
                // logout completes.
                ApplicationController.Instance.Logout(dbUserService, true, true, false).ConfigureAwait(false);
            });
        }
        
        /// <summary>
        /// This and the next two methods only pass the auto-login state to the model.
        /// </summary>
        public void AutoLoginPending()
        {
            this.model.AutoLoginPending();
        }

        public void AutoLoginCompleded()
        {
            this.model.AutoLoginCompleded();
        }

        public void AutoLoginFailed(AggregateException e)
        {
            this.model.AutoLoginFailed(e);
        }

        void Model_ExternalLoginClicked(object sender, EventArgs e)
        {
            var screen = viewLoader.CreateExternalLoginPage();
            viewLoader.BindModel(screen, this.model);
            viewLoader.NavigateTo(screen);
        }

        /// <summary>
        /// Once the external login ends, control goes back to the login screen.
        /// </summary>
        void Model_ExternalLoginFinished(object sender, EventArgs e)
        {
            viewLoader.NavigateToLoginScreen();
        }

        void Model_ProfileByCodeClicked(object sender, EventArgs e)
        {
            var screen = viewLoader.CreateProfileByCodePage();
            viewLoader.BindModel(screen, this.model);
            viewLoader.NavigateTo(screen);
        }

        /// <summary>
        /// e is the link to open. The callback closes the page that shows it.
        /// </summary>
        void Model_WebpageLinkClicked(string e, string title)
        {
            WebUrlNavigator.NavigateToLink(e, viewLoader, title, () =>
            {
                viewLoader.DissmisCurrentPage();
            });
        }

        /// <summary>
        /// Runs each time a start screen appears. The model is refreshed only when the global
        /// service is also an IDBUserService that uses the device user and desktop view is off. In
        /// display-only mode the setup code is cleared and the text properties are rebuilt.
        /// </summary>
        void Screen_Appearing(object sender, EventArgs e)
        {
            var user = dbService as IDBUserService;
            if (user != null && user.UsingDeviceUser && !Configuration.Current.DesktopView)
            {
                this.model.RefreshModel();
            }
            if (Configuration.Current.DisplayOnly)
            {
                this.model.SetupDisplayCode = string.Empty;
                this.model.RefreshTextProperties();
            }
        }
        /// <summary>
        /// The string carried by the event is passed unchanged to the reset-password controller's
        /// InitializeScreen.
        /// </summary>
        void Model_ForgotPasswordClicked(object sender, string e)
        {
            var resetPasswordVC = new ResetPasswordVC(this.viewLoader);
            resetPasswordVC.InitializeScreen(e);
        }

        void model_SignUpClicked(object sender, EventArgs e)
        {
            CreateSignUpScreen();
        }

        /// <summary>
        /// A result with a null DBService is ignored. Otherwise the event is raised again with this
        /// controller as the sender.
        /// </summary>
        void model_LoginCompleted(object sender, LoginCompleteResult result)
        {
            if (result.DBService != null)
                LoginCompleted?.Invoke(this, result.DBService);
        }

        /// <summary>
        /// This is an async void event handler, so any exception it does not catch here would
        /// escape unobserved. Errors are caught and shown as an alert instead. The order is: set up
        /// the device user, load the default profile model, then bind the consent view to this
        /// model on the main thread. When consent approval completes, the model's consent context
        /// is cleared.
        /// </summary>
        async void CreateProfileForDisplay(object sender, IDBGlobalService dbService)
        {
            try
            {
                var dbUserService = await ApplicationController.Instance.SetupDeviceUser(dbService);

                var controller = new CreateProfileVC(this.viewLoader, dbUserService);
                controller.ProfileConsentApprovalCompleted += (object s, EventArgs e) =>
                {
                    this.model.ProfileConsentViewContext = null;
                };
                await controller.SetupDefaultProfileModel();
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    controller.SetConsetnViewBindingContext(this.model);
                });
            }
            catch (Exception ex)
            {
                this.viewLoader.ShowAlertDialog(AppResourcesDisplay.ErrorReadingData, ex.Message, AppResourcesDisplay._OK);
            }
        }

        /// <summary>
        /// This writes into the shared profileSetupData before the call, so the code and service
        /// stay stored in it after the call. On failure the loading indicator is hidden before the
        /// alert appears.
        /// </summary>
        async void SetDesktopViewByCode(object sender, (IDBGlobalService dbGlobalService, string registrationCode) e)
        {
            try
            {
                profileSetupData.Code = e.registrationCode;
                profileSetupData.DBGlobalService = e.dbGlobalService;
                await ApplicationController.Instance.SetDesktopViewByCode(profileSetupData);
            }
            catch(Exception ex)
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                this.viewLoader.ShowAlertDialog(AppResourcesDisplay.ErrorReadingData, ex.Message, AppResourcesDisplay._OK);
            }
        }

        /// <summary>
        /// Expands both the island and email login sections and leaves app-lock view mode. A full
        /// model refresh happens only when it is requested.
        /// </summary>
        public void ResetVM(bool refreshModel)
        {
            this.model.IslandLoginExpanded = true;
            this.model.EmailLoginExpanded = true;
            this.model.AppLockViewMode = false;
            if (refreshModel)
            {
                this.model.RefreshModel();
            }
        }

        /// <summary>
        /// Passes the end of the session to the model. The flag controls whether PIN users are
        /// updated.
        /// </summary>
        internal void SetSessionEnded(bool updatePinUsers)
        {
            this.model.SetSessionEnd(updatePinUsers);
        }
    }
}
