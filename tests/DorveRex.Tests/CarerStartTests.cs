using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// The carer start (the host's --carer, DisplayOnly off) and the sign-up it leads to.
    /// </summary>
    public class CarerStartTests
    {
        [Fact]
        public async Task TheCarerStartShowsTheLoginPageWithEmailSignInAndSignUp()
        {
            // Walks up from the build output folder to the folder holding DorveRex.sln; the host's
            // path and working directory are built from it.
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DorveRex.sln"))) root = Path.GetDirectoryName(root);
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so the host can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // A new HOME for each run keeps the host's stored data apart from earlier runs; the
            // last assertion checks that the host put its data under it.
            var home = Path.Combine(Path.GetTempPath(), "dorverex-carer-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(root, "stubs", "AndroidHost", "bin", "Debug", "net10.0", "AndroidHost.dll")}\" {port} --carer")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = root
            };
            start.Environment["HOME"] = home;
            using var host = Process.Start(start);
            var output = new System.Text.StringBuilder();
            // Reads on a worker task until a line contains Privacy policy, which is not kept. If
            // the host closes its output first, ReadLine gives null and the loop ends too.
            var read = Task.Run(() =>
            {
                string line;
                while ((line = host.StandardOutput.ReadLine()) != null && !line.Contains("Privacy policy"))
                    output.AppendLine(line);
            });
            // True when the reader finished within 90 seconds, either at the closing line or at
            // the end of output.
            var shown = await Task.WhenAny(read, Task.Delay(TimeSpan.FromSeconds(90))) == read;
            // Closes the host's input. If the host has not exited within 30 seconds, it is killed
            // together with its child processes.
            host.StandardInput.Close();
            if (!host.WaitForExit(30000)) host.Kill(true);

            // The captured output is the failure message, so a timeout shows what the host
            // printed.
            Assert.True(shown, output.ToString());
            // The page text starts at the first "== " marker, for example "== LoginPage", and the
            // checks run from there.
            var page = output.ToString().Substring(output.ToString().IndexOf("== "));
            Assert.StartsWith("== LoginPage", page);
            Assert.Contains("[entry #EmailEntry]", page);
            Assert.Contains("[label] Sign up", page);
            // The carer build's data folder must be HOME/.local/share/app.carer under the
            // temporary home.
            Assert.Contains(Path.Combine(home, ".local", "share", "app.carer"), output.ToString());
        }

        [Fact]
        public void SignUpClosesItsConsentOnlyOnceAgreedAndRegistersFromTheWizardsLastStep()
        {
            // Reading Activity launches the shared app once, which stores the API path that the
            // sign-up posts to.
            _ = AppHost.Activity;
            var email = $"wizard-{Guid.NewGuid():N}@example.test";
            var signUp = new SignUpVC(null, new SynchronizedDataService(new WebAPIService(), new LocalDBService()));
            signUp.AboveEighteenYears = true;
            // With only the age box ticked, closing is refused and the consent view stays visible.
            // It closes once UserConsent is also true.
            signUp.CloseUserConsentViewCommand.Execute(null);
            Assert.True(signUp.UserConsentViewVisible);
            signUp.UserConsent = true;
            signUp.CloseUserConsentViewCommand.Execute(null);
            Assert.False(signUp.UserConsentViewVisible);

            // Choosing email sign-up sets RegisterViaEmail and leaves Status null, so no message
            // shows before the fields are filled.
            signUp.RegisterViaEmailCommand.Execute(null);
            Assert.True(signUp.RegisterViaEmail);
            Assert.Null(signUp.Status);
            signUp.Email = email;
            signUp.DisplayName = "Carer";
            signUp.Password = signUp.Password2 = AppRun.Password;
            signUp.SignUpCommand.Execute(null);
            // The sign-up finishes asynchronously. WaitFor polls StatucSuccess on the main thread
            // for up to 20 seconds.
            AppHost.WaitFor(() => signUp.StatucSuccess);
            Assert.Contains(AppHost.BackendOutput, l => l.Contains("Mail to " + email) && l.Contains("confirmRegistration"));
        }

        [Fact]
        public async Task MyDetailsSavesTheLanguagePickedOnTheBackendAndForTheNextStart()
        {
            // Gives a signed-in data service and the new address. The profile is created and
            // synced so that the settings load a full account.
            var (user, email) = await AppRun.SignUpCarer();
            await AppRun.CreateProfile(user, "Rose");
            await ((SynchronizedDataService)user).ForceSync();
            var settings = AppHost.OnMain(() => new SettingsVM(user));
            // RefreshModel loads asynchronously, so the test waits for the display name before it
            // reads the language.
            settings.RefreshModel();
            AppHost.WaitFor(() => settings.DisplayName == "Carer");
            Assert.Equal("English", settings.SelectedLanguageItem);
            AppHost.OnMain(() => settings.SelectedLanguageItem = "Dansk");
            Assert.True(settings.SaveCommand.CanExecute(null));
            settings.SaveCommand.Execute(null);
            // Picking "Dansk" is stored locally as the culture name da-DK.
            AppHost.WaitFor(() => Configuration.Current.UserPreferredLanguage == "da-DK");
            // The display tests after this one run in the device's language.
            Configuration.Current.UserPreferredLanguage = null;
            // A separate sign-in reads what the backend holds, where the language is the
            // two-letter code da.
            var web = (WebAPIService)await new WebAPIService().AuthenticateUserAsync(email, AppRun.Password, null, null);
            // The save reaches the backend only through a sync, so the test syncs up to 40 times
            // until da appears. The assertion after the loop catches a sync that never delivers
            // it.
            for (var i = 0; i < 40 && (await web.GetUserConfig()).PreferredLanguage != "da"; i++)
                await ((SynchronizedDataService)user).ForceSync();
            Assert.Equal("da", (await web.GetUserConfig()).PreferredLanguage);
            await user.Logout(false);
        }

        [Fact]
        public async Task MyDetailsShowAndSaveTheAccountOfACarerWithNoProfile()
        {
            var (user, email) = await AppRun.SignUpCarer();
            // My details read the local database once the first sync is done.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(Dependentor.FileSystem.GlobalInstance.GetDeviceStorageDirectory(), user.UserId.ToString("N") + ".db3")))
                for (var until = DateTime.UtcNow.AddSeconds(15); db.Table<DorveRex.Core.LocalModel.ConfigModel>().FirstOrDefault()?.LastSynced == null; await Task.Delay(50))
                {
                    // The database file is the user id as 32 hex digits plus .db3. Each pass
                    // forces a sync and waits 50 ms until LastSynced is set, and the test fails
                    // after 15 seconds.
                    Assert.True(DateTime.UtcNow < until, "the first sync did not finish");
                    await ((SynchronizedDataService)user).ForceSync();
                }
            var settings = AppHost.OnMain(() => new SettingsVM(user));
            settings.RefreshModel();
            // Waiting for both the name and the email shows that the account loads with no
            // profile.
            AppHost.WaitFor(() => settings.DisplayName == "Carer" && settings.Email == email);
            AppHost.OnMain(() => settings.DisplayName = "Carer Nopro");
            settings.SaveCommand.Execute(null);
            var web = (WebAPIService)await new WebAPIService().AuthenticateUserAsync(email, AppRun.Password, null, null);
            // Polls as for the language: up to 40 syncs until the backend shows the new name.
            for (var i = 0; i < 40 && (await web.GetUserConfig()).UserDisplayName != "Carer Nopro"; i++)
                await ((SynchronizedDataService)user).ForceSync();
            Assert.Equal("Carer Nopro", (await web.GetUserConfig()).UserDisplayName);
            await user.Logout(false);
        }

        [Fact]
        public async Task DeletingTheAccountWithAWrongPasswordSaysThePasswordIsIncorrect()
        {
            var (user, _) = await AppRun.SignUpCarer();
            var settings = AppHost.OnMain(() => new SettingsVM(user));
            string shown = null;
            // Keeps the message the view model shows, which WaitFor polls for.
            settings.ShowInfoDialog += (s, e) => shown = e.Message;
            settings.DeletePassword = "Wrong12!";
            // The password "Wrong12!" is refused, and the message must be the resource text for an
            // incorrect password.
            settings.ConfirmDeleteAccountCommand.Execute(null);
            AppHost.WaitFor(() => shown != null);
            Assert.Equal(AppResources.ThePasswordIsIncorrect, shown);
            await user.Logout(false);
        }

        [Fact]
        public async Task ChangePasswordIsOfferedAgainOnceTheRefusedOldPasswordIsRetyped()
        {
            var (user, _) = await AppRun.SignUpCarer();
            // The second argument runs each action it is given straight away on the calling
            // thread.
            var change = new Cyvimex.ChangePasswordVM(user, a => a(), new JaltaLin.API.Business.PasswordValidationRules());
            // A button takes its state from CanExecute when the command says it changed.
            var enabled = false;
            change.ChangePasswordCommand.CanExecuteChanged += (s, e) => enabled = change.ChangePasswordCommand.CanExecute(null);
            change.OldPassword = "Wrong12!";
            change.Password = change.Password2 = "Secret34!";
            change.ChangePasswordCommand.Execute(null);
            // Waits until the change is no longer pending and the status is invalid, meaning the
            // old password was turned down.
            AppHost.WaitFor(() => !change.Pending && !change.IsValidStatus);
            // Retyping the right old password must raise CanExecuteChanged with CanExecute true,
            // which enables the button again.
            change.OldPassword = AppRun.Password;
            Assert.True(enabled);
            await user.Logout(false);
        }

        [Fact]
        public async Task SigningOutKeepsThePINLoginThisDeviceWasSetUpFor()
        {
            _ = AppHost.Activity;
            // The carer build signs in with DisplayOnly off, so the login is stored as there.
            Configuration.Current.DisplayOnly = false;
            try
            {
                var (user, _) = await AppRun.SignUpCarer();
                var userId = user.UserId;
                // Sets PIN 1234 using the account password, marks this device for PIN login and
                // stores the user under the name Carer.
                await user.SetPIN(AppRun.Password, "1234");
                await user.SetupPINDevice();
                Configuration.Current.AddPINUser("Carer", user);
                // Logs out through the application controller on the main thread with both flags
                // false. The PIN login for this user id must survive that.
                await AppHost.OnMain(() => ApplicationController.Instance.Logout(user, false, false));
                Assert.True(Configuration.Current.CurrentUserHasPINLogin(userId));
            }
            finally
            {
                // Restores DisplayOnly to true, the value the other tests run with, even when an
                // assertion fails.
                Configuration.Current.DisplayOnly = true;
            }
        }
    }
}
