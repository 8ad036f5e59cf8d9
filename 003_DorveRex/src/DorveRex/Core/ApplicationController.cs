using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.DBWrappper;
using Xamarin.Essentials;
using System.Diagnostics;
using System.Net;
using Cyvimex;
using System.Threading;
using JaltaLin.Contracts;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;

namespace DorveRex.Core
{
	public class ApplicationController
	{
		//notify other parts if user is loged in or not.
		public EventHandler<Guid> OnUserLoggedIn;
		public EventHandler<Guid> OnUserLoggedOut;


		public static IViewLoader viewLoader;
		private static Actions startUpAction = Actions.Home;
		private Dictionary<string, object> startupData;

		private static IDBUserService loggedInDBService = null;
		private static IDBGlobalService loginDB = null;
		private static MultiUserService multiUserDeskopService = null;
		protected CancellationTokenSource popupCancellationToken;

		private static ApplicationController _Instance;
		private LoginVC loginVC;
		private Action<IDBUserService> actionOnLoginCompleted;
		private Action<IDBUserService, IEnumerable<string>> onAutoLoginCompleted;

		public IDBUserService DBService
		{
			get
			{
				return multiUserDeskopService ?? loggedInDBService;
			}
		}

		private bool loggedIn
		{
			get
			{
				return loggedInDBService != null;
			}
		}

		private ApplicationController()
		{

		}

		public static void Init(IViewLoader viewLoader)
		{
			ApplicationController.viewLoader = viewLoader;
			Task.Run(() =>
			{
				CheckErrors();
			});
			var localdb = new LocalDBService();
			var webapi = new DBWrappper.WebAPIService();
			loginDB = new SynchronizedDataService(webapi, localdb);

			loggedInDBService = null;
			multiUserDeskopService = null;
		}

		public static void CheckErrors()
		{
			var errors = Dependentor.ErrorReport.GlobalInstance;
			var lastError = errors.GetLastErrors();
			if(lastError != null)
			{
				DBWrappper.WebAPIService service = new DBWrappper.WebAPIService();
#pragma warning disable CS4014
				service.SendError(lastError).ContinueWith(t =>
				{
					lastError?.Dispose();
					if (t.Status != TaskStatus.RanToCompletion)
					{
						var exception = t.Exception.Message;
#if DEBUG
						Debug.WriteLine(exception);
#endif
					}
					else
					{
						errors.ClearErrors();
					}
				});
#pragma warning restore CS4014
			}
		}

		public static bool Initiated()
		{
			return viewLoader != null;
		}

		public static void Destroy()
		{
			viewLoader = null;
		}

		public static ApplicationController Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new ApplicationController();
				}
				return _Instance;
			}
		}

		public void LoginScreen()
		{
			loginVC = new LoginVC(viewLoader, loginDB);
			loginVC.InitializeScreen(new ProfileByCodeData(null));
			loginVC.LoginCompleted += (sender, service) => actionOnLoginCompleted(service);
			loginVC.OnSignupVerified += LoginVC_OnSignupVerified;
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				Dependentor.UserDialogs.GlobalInstance.ShowLoading(string.Empty);
			});
			loginVC.AutoLoginPending();

			new AutoLogin().Login(loginDB).
				ContinueWith(srvc_AutoLoginCompleted);

			if (Configuration.Current.LockTheDisplay)
			{
				Dependentor.ScreenControl.GlobalInstance.LockDevice(true, true).ConfigureAwait(false);
            }
		}

		public void ApplicationEnteredForeground()
		{
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				var userLogins = Configuration.Current.GetUserLogins();
				if (loggedInDBService != null && userLogins.Any(l => l.OnlySecureDeviceAllowed) && !Dependentor.Platform.GlobalInstance.IsDeviceSecure())
				{
					Logout(loggedInDBService, true, true, false)
						.ContinueWith(s =>
						{
							loginVC.AutoLoginFailed(new AggregateException(new AuthService.AuthenticationError(AuthService.AuthResult.DeviceNotSecure)));
						});
				}
			});
		}

		private void LoginVC_OnSignupVerified(object sender, IDBUserService e)
		{
			if(loggedInDBService == null)
			{
				loggedInDBService = e;
			}
		}

		private void srvc_AutoLoginCompleted(Task<AutoLogin.AutoLoginResult> result)
		{
			if (result.Status == TaskStatus.RanToCompletion)
			{
				loginVC.AutoLoginCompleded();
				if (result.Result != null)
				{
					if (Configuration.Current.DisplayOnly)
					{
						//for DisplayMode check if atleast one token is valid, if so -> DisplayMode Screen + show pop-up for invalid tokens
						var validTokenResult = result.Result.RefreshTokenInfos.FirstOrDefault(l => l.RefreshTokenValid);
						if (validTokenResult == null)
						{
							LogOutAllExpiredProfiles(result.Result);
							return;
						}
						else
						{
							LoggedIn(result.Result.DbService);
							var profilesRemoved = LogOutExpiredProfiles(result.Result, validTokenResult.ProfileId);
							ProceedAutoLoginCompleted(result.Result.DbService, profilesRemoved);
						}
					}
					else
					{
						LoggedIn(result.Result.DbService);
						ProceedAutoLoginCompleted(result.Result.DbService, null);
					}
				}
			}
			else
			{
				loginVC.AutoLoginFailed(result.Exception);
			}
		}

		private void ProceedAutoLoginCompleted(IDBUserService dbService, IEnumerable<string> profilesRemoved)
		{
			if (onAutoLoginCompleted != null)
			{
				onAutoLoginCompleted(dbService, profilesRemoved);
				onAutoLoginCompleted = null;
			}
		}

		private void LogOutAllExpiredProfiles(AutoLogin.AutoLoginResult result)
		{
			Task.Run(
					async () =>
					{
						loggedInDBService = result.DbService;
						await LogoutAll();
						Dependentor.UserDialogs.GlobalInstance.HideLoading();
						Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
						{

							viewLoader.ShowAlertDialog(
								string.Join(", ", result.RefreshTokenInfos.Where(p => !string.IsNullOrEmpty(p.DisplayName)).Select(p => p.DisplayName)),
								AppResourcesDisplay.ErrorRefreshTokenExpired,
								AppResourcesDisplay._OK);
						});
						return;
					});
		}

		private IEnumerable<string> LogOutExpiredProfiles(AutoLogin.AutoLoginResult result, Guid profileId)
		{
			// if some token are valid, valid Identities are set for DisplayMode, and Popup message for user with invalid token
			var invalidTokenIds = result.RefreshTokenInfos.Where(l => !l.RefreshTokenValid);

			if (invalidTokenIds.Any())
			{
				if (result.DbService is MultiUserService)
				{
					if(multiUserDeskopService == null)
					{
						multiUserDeskopService = (MultiUserService)result.DbService;
					}
					SetDefaultProfile(result.DbService.SelectProfile(profileId));

					var ret = new List<string>();
					foreach (AutoLogin.AutoLoginResult.RefreshTokenInfo invalidTokenResult in invalidTokenIds)
					{
						ret.Add(Task.Run(async () =>
						{
							await RemoveDisplayProfileInternal(result.DbService.SelectProfile(invalidTokenResult.ProfileId));
							return invalidTokenResult.DisplayName;
						}).Result);
					}
					 return ret;
				}
			}

			return null;
		}

		public async Task LogoutDeviceUser(IDBMultiProfileService multiDbService, bool deleteProfileWitAssignedCarers, bool forceWithoutUserPrompt = false)
		{
			if (Configuration.Current.DesktopView)
			{
				// notmal flow
				foreach (Guid profileId in multiDbService.ProfileID.Ids)
				{
					var dbService = multiDbService.SelectProfile(profileId);
					var carersCount = await dbService.CountCarersAsync(true);
					if (!forceWithoutUserPrompt)
					{
						var ok = false;

						var profile = await dbService.GetProfileAsync(dbService.ProfileId);
						if (profile != null && profile.InstitutionProfile)
						{
							ok = await viewLoader.ShowConfirmDialog(AppResources.StopUsingDisplayProfile, string.Empty,
								AppResourcesDisplay.Continue, AppResources.Cancel);
						}
						else if (!deleteProfileWitAssignedCarers && carersCount > 0)
						{
							ok = await viewLoader.ShowConfirmDialog(AppResources.StopUsingDisplayProfile, AppResources.YouWillNeedToLoginAsACarerToUse,
								AppResourcesDisplay.Continue, AppResources.Cancel);
						}
						else
						{
							var isPaymentSetup = profile != null && profile.IsPaymentSetup && !profile.InstitutionProfile;
							var storeName = isPaymentSetup
								? profile.GatewayType == GatewayTypes.Apple ? "iTunes"
								: profile.GatewayType == GatewayTypes.GooglePlay ? "Google Play"
								: profile.GatewayType == GatewayTypes.Paypal ? "PayPal"
								: string.Empty
								: string.Empty;
							var licenceWarningMsg = isPaymentSetup ?
								profile.GatewayType == GatewayTypes.Paypal ? AppResources.ThisIsAPayedLicenceAndWillBeCancelled :
								string.Format(AppResources.ThisIsAPayedLicenceYouShouldCancelYourPaymentFirst, storeName) : string.Empty;

							var dataLostWarningMsg = !deleteProfileWitAssignedCarers ? AppResources.TheCurrentDataWillBeLost :
								(carersCount > 0 ? AppResources.ThereAreOtherUsersCaringAboutThisDispalyProfile + Environment.NewLine + AppResources.AreYouSureYouWantToDeleteTheProfile
								: AppResources.AreYouSureYouWantToDeleteTheProfile);

							ok = await viewLoader.ShowConfirmDialog(deleteProfileWitAssignedCarers ? AppResources.DeleteDisplayProfile : AppResources.StopUsingDisplayProfile,
										licenceWarningMsg + (!string.IsNullOrEmpty(licenceWarningMsg) ? Environment.NewLine + Environment.NewLine : string.Empty) + dataLostWarningMsg,
										AppResourcesDisplay.Continue, AppResources.Cancel);
							if (ok && isPaymentSetup)
							{
								if (profile.GatewayType == GatewayTypes.Apple)
								{
									if (Dependentor.Platform.GlobalInstance.IsIOS)
									{
										Launcher.TryOpenAsync(new Uri("itms://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/manageSubscriptions")).
														ContinueWith(t =>
														{
														});
									}
								}
								else if(profile.GatewayType == GatewayTypes.GooglePlay)
								{
									if (!Dependentor.Platform.GlobalInstance.IsIOS && !Dependentor.Platform.GlobalInstance.IsWindows)
									{
										Launcher.TryOpenAsync(new Uri("https://play.google.com/store/account")).
													ContinueWith(t =>
													{
													});
									}
								}

								try
								{
									await dbService.CancelPayment();
								}
								catch (Exception) { }
							}
							if (ok && (carersCount < 1 || deleteProfileWitAssignedCarers))
							{
								try
								{
									await dbService.DeleteProfileAsync(false);
								}
								catch (Exception) { }
							}
						}
						if (!ok)
						{
							return;
						}
					}
					else
					{
						if (carersCount < 1)
						{
							try
							{
								await dbService.DeleteProfileAsync(false);
							}
							catch (Exception) { }
						}
					}
				}

				await ResetDesktopView(multiDbService);
			}
		}

		public async Task SwitchLockMode()
		{
			if (Configuration.Current.LockTheDisplay)
			{
				await Dependentor.ScreenControl.GlobalInstance.UnlockDeviceInteractive();
			}
			else
			{
				await Dependentor.ScreenControl.GlobalInstance.LockDeviceInteractive();
			}
		}

		public void DoAction(Actions action, Dictionary<string, object> data)
		{
			startUpAction = action;
			startupData = data;
			if(action == Actions.ShareImage)
			{
				loginVC.SignUpAllowed = false;
			}

			bool anonymousAction = action == Actions.ConfirmRegistration ||
				action == Actions.ConfirmResetPassword ||
				action == Actions.InvitedUser;
			if (anonymousAction)
			{
				if (!Configuration.Current.DesktopView)
				{
					CultureSettings.ChangeCurrentCultureInfo(Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo());
				}
				DoAnonymousActionNow(loginDB, action, data).ContinueWith(task =>
				{
					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
					{
						Dependentor.UserDialogs.GlobalInstance.HideLoading();
					});
				});
			}
			else if (loggedIn)
			{
				if (!Configuration.Current.DesktopView)
				{
					CultureSettings.ChangeCurrentCultureInfo(Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo());
				}
				if (Configuration.Current.AppLockActive && action == Actions.ShareImage)
				{
					ApplicationLocker.GetInstance().OnAppUnlocked -= ApplicationController_OnAppUnlocked;
					ApplicationLocker.GetInstance().OnAppUnlocked += ApplicationController_OnAppUnlocked;
				}
				else { 
					DoActionAndHideLoading(action, data);
				}
			}
			else
			{
				if(Configuration.Current.GetUserLogins().Any())
				{
					onAutoLoginCompleted = (userService, removedProfiles) =>
					{
						loggedInDBService = userService; 
						Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
						{
							if (userService is MultiUserService)
							{
								multiUserDeskopService = (MultiUserService)userService;
							}
							if (!Configuration.Current.DesktopView)
							{
								CultureSettings.ChangeCurrentCultureInfo(Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo());
							}
							var loadScreen =
								Configuration.Current.DesktopView
								? LoadProfileScreen(userService)
								: action == Actions.AnswerVideo
								? StartDefaultScreen(userService)
								: Task.Run(() => { });
#pragma warning disable CS4014
							loadScreen.ContinueWith(t => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
							{
								DoUserActionNow(userService, action, data).ContinueWith(task =>
								{
									Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
									{
										Dependentor.UserDialogs.GlobalInstance.HideLoading();

										if (removedProfiles?.Any() == true)
										{
											popupCancellationToken = new CancellationTokenSource();
											Task.Delay(60 * 1000).ContinueWith(r => AutoDismissPopup());
											Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResourcesDisplay.ErrorRefreshTokenExpiredProfileRemovedFromDevice,
												string.Join(", ", removedProfiles), AppResourcesDisplay._OK, popupCancellationToken.Token);
										}
									});
								});
								StartAppLocker(userService);
							}));
#pragma warning restore CS4014
						});
					};
				}
				else
				{
					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
					{
						Dependentor.UserDialogs.GlobalInstance.HideLoading();
					});
				}
			}
			actionOnLoginCompleted = (userService) =>
			{
				loggedInDBService = userService;
				if (!Configuration.Current.DesktopView)
				{
					if(userService.OrganizationUser)
					{
						Configuration.Current.UserLastLoginDateTime = DateTime.Now;
					}
					CultureSettings.ChangeCurrentCultureInfo(Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo());
				}
				if (action == Actions.ConfirmRegistration ||
					action == Actions.InvitedUser ||
					action == Actions.AnswerVideo ||
					action == Actions.ConfirmResetPassword)
				{
					//for registration user should go to the default page
					startUpAction = Actions.Home;
				}

				StartAppLocker(userService);
				DoUserActionNow(userService, startUpAction, data)
					.ContinueWith(t => LoggedIn(userService));
			};
		}

		private void AutoDismissPopup()
		{
			if (popupCancellationToken != null)
			{
				try
				{
					popupCancellationToken.Cancel();
					popupCancellationToken = null;
				}
				catch(Exception)
				{

				}
			}
		}

		private void ApplicationController_OnAppUnlocked(bool setupPinLogin)
		{
			ApplicationLocker.GetInstance().OnAppUnlocked -= ApplicationController_OnAppUnlocked;
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{ 
				DoActionAndHideLoading(startUpAction, startupData);
			});
		}

		private void DoActionAndHideLoading(Actions action, Dictionary<string, object> data)
		{
			DoUserActionNow(loggedInDBService, action, data).ContinueWith(task =>
			{
				Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
				{
					Dependentor.UserDialogs.GlobalInstance.HideLoading();
				});
			});
		}
		private async Task LoadProfileScreen(IDBUserService userService)
		{
			if (userService is IDBMultiProfileService profileService && profileService.ProfileID != null)
			{
				if (userService is IDBSynchronizable dbSync && 
					(userService.UsingDeviceUser || !Configuration.Current.DisplayOnly))
				{
					dbSync.StartSynchronization();
				}
				var controller = new ProfileScreenVC(viewLoader, profileService);
				await controller.InitializeDesktopScreen(Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread);
				Dependentor.ScreenControl.GlobalInstance.EnterScreenBrightnessControlMode();
				Dependentor.ScreenControl.GlobalInstance.FullScreen(true);
			    Dependentor.VideoService.GlobalInstance.EnterDesktopMode();
            }
		}

		public IDBUserService GetDBServiceForUser(Guid userId)
		{
			return multiUserDeskopService != null ? multiUserDeskopService.GetDBServiceForUser(userId) : loggedInDBService;
		}

		private Task DoAnonymousActionNow(IDBGlobalService dbService, Actions action, Dictionary<string, object> data)
		{
			Task task = null;
			switch (action)
			{
				case Actions.ConfirmRegistration:
					var signUpconfirmationVC = new SignUpConfirmationVC(viewLoader);
					task = signUpconfirmationVC.InitializeScreen(data["userId"].ToString(), data["token"].ToString());
					break;
				case Actions.ConfirmResetPassword:
					var ressetVC = new ResetPasswordVC(viewLoader);
					task = ressetVC.InitializeScreen(data["userId"]?.ToString(), data["token"]?.ToString());
					break;
				case Actions.InvitedUser:
					var signUpVC = new SignUpVC(viewLoader, dbService);
					task = signUpVC.InitializeScreen(data["email"].ToString(), data["token"].ToString());
					break;
			}
			return task;
		}

		private T GetFromData<T>(Dictionary<string, object> data, string key)
		{
			if (!data.ContainsKey(key))
			{
				return default;
			}
			return (T)data[key];
		}

		private Task DoUserActionNow(IDBUserService dbService, Actions action, Dictionary<string, object> data)
		{
			JaltaLin.Contracts.VideoSignalContract videoSignal;
			Task task = null;
			bool showDefaultScreen = false;
			switch (action)
			{
				case Actions.ShareImage:
					if (!Configuration.Current.AppLockActive)
					{
						var shareVC = new ShareMediaChooseProfileVC(viewLoader, dbService);
						shareVC.ActionData = data;
						task = shareVC.InitializeScreen();
					}

					break;
				case Actions.ShowNotificationData:
					task = ShowNotificationScreen(dbService, data);
					startUpAction = Actions.Home;
					break;
				case Actions.Home:
					if(!Configuration.Current.DesktopView)
                    {
						showDefaultScreen = true;
						break;
					}
					goto case Actions.None;

				case Actions.SelectProfile:
					if (!Configuration.Current.DesktopView)
					{
						var controller = new SelectProfileVC();
						task = controller.InitializeScreen(viewLoader, dbService, false, true);
					}
					break;

				case Actions.None:
					task = Task.Run(() => { });
					startUpAction = Actions.Home;
					break;
				case Actions.AnswerVideo:
					if ((data.ContainsKey(VideoController.VideoDataDictKey) && (videoSignal = data[VideoController.VideoDataDictKey] as JaltaLin.Contracts.VideoSignalContract) != null))
					{
						var eLogger = Utility.Logger.Current.CreateSubLogger(Utility.EventLogName.VideoLog, videoSignal.ConferenceId, videoSignal.FromUserVideoAccount);
						var userLogin = Configuration.Current.GetUserLogin(videoSignal.ToUserId);
						if (userLogin != null)
						{
							var autoAnswer = GetFromData<bool>(data, VideoController.AutoAnswerDictKey);
							var incomingCallParams = IncomingCallParams.FromVideoSignalContract(videoSignal, false, Dependentor.Platform.GlobalInstance.IsAppActive);
							IDBUserService toDbService = DorveRex.Core.DBWrappper.WebAPIService.AuthenticateWebAPIUser(videoSignal.ToUserId);
							VideoController.ReceiveCallFrom(toDbService, incomingCallParams, autoAnswer);
						}
						else
						{
							System.Diagnostics.Trace.WriteLine($"ApplicationController. AnswerVideo action, no such user in UserLogins: {videoSignal.ToUserId}");
							eLogger.LogWarning($"ApplicationController. AnswerVideo action, no such user in UserLogins: {videoSignal.ToUserId}");
						}
					}
					else
					{
						var eLogger = Utility.Logger.Current.CreateSubLogger(Utility.EventLogName.VideoLog, null, null);
						eLogger.LogError($"ApplicationController, could not handle AnswerVideo action, has video data: {data.ContainsKey(VideoController.VideoDataDictKey)}");
					}
					goto case Actions.None;
				case Actions.StartVideoCall:
					if (data.Any())
					{
						VideoController.StartCallTo(dbService, Guid.Parse(data["userId"].ToString()), data["toUserId"].ToString(), GetFromData<bool>(data, "fromUserVideoAccount"));
					}
					goto case Actions.None;
				default:
					showDefaultScreen = true;
					break;
			}
			if (showDefaultScreen)
			{
				var sync = dbService as IDBSynchronizable;
				if (sync != null && 
					(dbService.UsingDeviceUser || !Configuration.Current.DisplayOnly))
				{
					sync.StartSynchronization();
				}
				task = StartDefaultScreen(dbService);
			}
			return task ?? Task.Run(() => { });
		}

		private async Task StartDefaultScreen(IDBUserService dbService, Guid? profileId = null, NotificationContract notificationToShow = null)
		{
			if (Configuration.Current.DisplayOnly)
			{
				try
				{
					if (!dbService.UsingDeviceUser)
					{
						var controller = new SelectProfileVC();
						await controller.InitializeScreen(viewLoader, dbService, false, true);
					}
				}
				catch (Exception ex)
				{
					Dependentor.UserDialogs.GlobalInstance.HideLoading();
					viewLoader.ShowAlertDialog(
						AppResourcesDisplay.ErrorReadingData,
						ex.Message,
						AppResourcesDisplay._OK);
					//unable to read data
				}
			}
			else
			{
                if (Configuration.Current.CurrentScreenSize.Equals(Configuration.ScreenSize.CompactScreen))
                {
					if(dbService.OrganizationUser)
                    {
						var control = new ControlOverviewVCCompact(viewLoader, dbService);
						await control.InitializeScreen();
					}

					if (!(dbService.OrganizationUser && !profileId.HasValue) || notificationToShow != null)
					{
						var controller = new ProfilesVCCompact(viewLoader, dbService);
						await controller.InitializeScreen(profileId, notificationToShow);
					}
				}
                else
				{
					var controller = new ProfilesVCLarge(viewLoader, dbService);
					await controller.InitializeScreen(profileId, notificationToShow);
				}
				Dependentor.UserDialogs.GlobalInstance.HideLoading();

				var setupPINDeviceController = new SetupPINDeviceController(viewLoader, dbService);
				await setupPINDeviceController.AskUserPinLoginSetup(false);
			}
		}

		private async Task ShowNotificationScreen(IDBUserService dbService, Dictionary<string, object> data)
		{
			if (Configuration.Current.DesktopView || (dbService.OrganizationUser && Configuration.Current.AppLockActive))
			{
				return;
			}
			if (data.Any() && data["notification"] is JaltaLin.Contracts.NotificationContract notification)
			{
				// clear out navigation, maintain default list destination and push detail on top
				viewLoader.RemoveAllButCurrent();
				await StartDefaultScreen(dbService, notification.ProfileId, notification);
			}
		}

		public void LoggedIn(IDBUserService dbService)
		{
			if (dbService.UsingDeviceUser || !Configuration.Current.DisplayOnly)
			{
				Utility.Logger.CurrentUserId = dbService.UserId.ToString();
				Utility.Logger.CurrentVideoAccount = dbService.VideoAccounts?.FirstOrDefault();
				OnUserLoggedIn?.Invoke(this, dbService.UserId);
				VideoContactListener.Instance.Login(dbService);
				VideoController.Login();
				Dependentor.NotificationService.GlobalInstance.SignIn(dbService);

				Dependentor.AudioVolume.GlobalInstance.VolumeChanged(dbService);

			}
			if(dbService.UsingDeviceUser && Configuration.Current.DisplayOnly)
            {
                if(dbService.OrganizationUser)
                {
					Dependentor.ScreenControl.GlobalInstance.RegisterForScreenBrightnessEvent();
					DeviceBatteryStatus.CreateInstance().RegisterForSystemBatteryEvents(dbService);
				}
				MainThread.BeginInvokeOnMainThread(() =>
				{
					Dependentor.Location.GlobalInstance?.RegisterForGpsProviderChange();
				});

				MediaUtility.SendPermissionUpdate();
			}
		}

		public Task LogoutAll()
		{
			return Logout(loggedInDBService);
		}

		public async Task Logout(IDBUserService dbService, bool navigateToLogin = true, bool deleteLocalDBFile = true, bool sessionEnded = false)
		{
			IDisposable logoutGuard = GuardLogoutIfUsersAreNotLoggingOutYet();
			if (logoutGuard == null)
			{
				return;
			}
			using (logoutGuard)
			{
#pragma warning disable CS0168 // Variable is declared but never used
				Guid? orgUserId = dbService?.UserId;
				DorveRex.Core.Utility.Logger.Current.CreateSubLogger().LogInfo($"User logout, orgUserId: {orgUserId}, sessionEnded: {sessionEnded}, delDB: {deleteLocalDBFile}, navToLogin: {navigateToLogin}");
				try
				{
					if (Configuration.Current.DesktopView)
					{
						Configuration.Current.DesktopView = false;
						Dependentor.ScreenControl.GlobalInstance.LeaveScreenBrightnessControlMode();
						Dependentor.ScreenControl.GlobalInstance.FullScreen(false);
					}
					await VideoContactListener.Instance.Logout();
					VideoController.Logout();

					if (Configuration.Current.DisplayOnly && dbService is IDBMultiProfileService dbMulti)
					{
						await dbMulti.RemoveDeviceFromProfile();
					}
					if (deleteLocalDBFile)
					{
						Dependentor.FileSystem.GlobalInstance.ClearAllFilesInStorage();
					}

					StopAppLocker(!navigateToLogin);

					if (orgUserId.HasValue && orgUserId != Guid.Empty)
					{
						UserLogin userLogin = Configuration.Current.GetUserLogin(orgUserId.Value);
						if (userLogin != null && (!userLogin.ExtendedLoginSession || (userLogin.PinExpiresUtc != null && userLogin.PinExpiresUtc.Value <= DateTime.UtcNow)))
						{
							Configuration.Current.RemovePINUser(userLogin?.UserId.ToString());
						}
					}

					await Dependentor.NotificationService.GlobalInstance.SignOut(dbService);
					await dbService.Logout(deleteLocalDBFile);
					// The PIN users this device still has on the server stay, and the next start offers them.
					await new DBWrappper.WebAPIService().UpdatePINUsers();

					Configuration.Current.Clear();
					if (navigateToLogin)
					{
						viewLoader.NavigateToLoginScreen();
					}
					loginVC?.ResetVM(!navigateToLogin);
					loggedInDBService = null;
					Utility.Logger.CurrentUserId = null;
					Utility.Logger.CurrentVideoAccount = null;
					if (orgUserId != null)
						OnUserLoggedOut?.Invoke(this, orgUserId.Value);

					if (sessionEnded)
					{
						loginVC.SetSessionEnded(false);
					}

					Dependentor.ScreenControl.GlobalInstance.UnregisterForScreenBrightnessEvent();
					DeviceBatteryStatus.CreateInstance().UnregisterFromSystemBatteryEvents();
					if (Configuration.Current.DisplayOnly)
					{
						Dependentor.Location.GlobalInstance?.UnregisterFromGpsProviderChange();
					}
				}
				catch(Exception ex)
				{
					throw;
				}
			}
		}

#pragma warning restore CS0168 // Variable is declared but never used

		private async Task ResetDesktopView(IDBMultiProfileService dbService)
		{
			if (Configuration.Current.DesktopView)
            {
				Dependentor.ScreenControl.GlobalInstance.LeaveScreenBrightnessControlMode();
				Dependentor.ScreenControl.GlobalInstance.FullScreen(false);
				Dependentor.VideoService.GlobalInstance.ExitDesktopMode();

				var permissionAccessor = Dependentor.AppPermission.Create();
				Configuration.Current.PermissionCameraAsked = permissionAccessor.CheckPermission(new List<AppPermissionType>() { AppPermissionType.Camera }).Any(p => p.Granted != null);
				Configuration.Current.PermissionMicrophoneAsked = permissionAccessor.CheckPermission(new List<AppPermissionType>() { AppPermissionType.Microphone }).Any(p => p.Granted != null);
				Configuration.Current.PermissionLocationAsked = permissionAccessor.CheckPermission(new List<AppPermissionType>() { AppPermissionType.Location }).Any(p => p.Granted != null);

				if (!dbService.UsingDeviceUser)
				{
					Configuration.Current.DesktopView = false;
					await StartDefaultScreen(dbService, dbService.ProfileID?.SingleId, null);

					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(viewLoader.RemoveAllButCurrent);
				}
				else
				{
					if (VideoContactListener.Instance.ProfileId != null && Dependentor.NetworkControl.GlobalInstance.Connected())
					{
						await dbService.PostDeviceOnlineStatus(VideoContactListener.Instance.ProfileId.Value, Dependentor.Platform.GlobalInstance.VideoPushNotificationPlatform(),
																Dependentor.Platform.GlobalInstance.IsAppActive, true, false);
					}
					Configuration.Current.DesktopView = false;
					await Logout(dbService);
				}
			}
		}

		public void AddDisplayProfile(IDBUserService dbService)
		{
			loginVC = new LoginVC(viewLoader, loginDB);
			loginVC.InitializeScreen(new ProfileByCodeData(dbService) { AttachNextProfile = true });
			loginVC.LoginCompleted += async (sender, service) =>
			{
				var controller = new SelectProfileVC();
				await controller.InitializeScreen(viewLoader, service, true, false);
			};
        }

		public async Task SetDesktopView(IDBUserService dbService, Guid profileId, bool addNextProfile)
		{
			if (Configuration.Current.IsCurrentOwnProfile(profileId))
			{
				if (!Configuration.Current.DesktopView)
				{
					Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading);
					Configuration.Current.DesktopView = true;
					await LoadProfileScreen(dbService);
					Dependentor.UserDialogs.GlobalInstance.HideLoading();
					viewLoader.RemoveAllButCurrent();
				}
				return;
			}
			if (!dbService.IsLoggedIn())
				return;
            try
            {
				bool requesProfileAdditionalsOk = await dbService.PermissionRepository.HasPermissionAsync(profileId, ProfileAdditionalPermissions.SetupDevice);
				if (!requesProfileAdditionalsOk)
				{
					viewLoader.ShowAlertDialog(
						AppResources.NoPermission,
						AppResources.ThisUserHasNoPermissionToSetupTheDevice,
						AppResourcesDisplay._OK
					);
					return;
				}
			}
			catch (WebExceptionWithStatus webE)
			{
				if (webE.StatusCode == HttpStatusCode.Forbidden || webE.StatusCode == HttpStatusCode.Unauthorized)
				{
					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () => await Instance.Logout(dbService));
					return;
				}
			}

			if (!Dependentor.NetworkControl.GlobalInstance.Connected())
			{
				viewLoader.ShowAlertDialog(
					AppResources.YouAreOffline,
					AppResources.TheDeviceNeedsRegisteredOnline,
					AppResourcesDisplay._OK
				);
				return;
			}

			await RequestPermisions();

			Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading);

			if (dbService.UsingDeviceUser && !addNextProfile)
			{
				Configuration.Current.UpdateUserLoginProfile(dbService.UserId, profileId);
				LoggedInDDisplyaDeviceUser(dbService, profileId, addNextProfile);
				await OpenDisplayMode();
			}
			else
			{
				var deviceUserId = GenerateDeviceUserId();
				var regDev = dbService.RegisterDeviceForProfile(deviceUserId, profileId);
				try
				{
					await regDev;
					if (regDev.Status == TaskStatus.RanToCompletion)
					{
						await dbService.Logout();
					}
				}
				catch(Exception) { }
				db_DeviceRegisteredCallback(regDev, profileId, addNextProfile);
			}
		}

		public async Task SetDesktopViewByCode(ProfileByCodeData setupProfileData)
		{
			//step 0: find if we have internet
			if (!Dependentor.NetworkControl.GlobalInstance.Connected())
			{
				viewLoader.ShowAlertDialog(
					AppResources.YouAreOffline,
					AppResources.TheDeviceNeedsRegisteredOnline,
					AppResourcesDisplay._OK
				);
				return;
			}

			await RequestPermisions();
			Guid profileId = default;

			Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading);
			Task<System.Guid> task = null;
			IDBUserService userDbService;
			try
			{
				//step 1: find profile by code 
				if(setupProfileData.AttachNextProfile)
				{ 
					// for login without adding profile no profile retrieval is needed at this stage
					task = setupProfileData.DBService.GetMyProfile(setupProfileData.Code);
					profileId = await task;
					if(Configuration.Current.GetUserLoginByProfileId(profileId) != null)
					{
						Dependentor.UserDialogs.GlobalInstance.HideLoading();
						viewLoader.ShowAlertDialog(
						AppResources.AddDisplayProfile,
						AppResourcesDisplay.ThisProfileIsAlreadyRunning,
						AppResourcesDisplay._OK);
						Utility.Logger.Current.CreateSubLogger(Utility.EventLogName.Generic).LogError($"Cannot add next profile as it is already loaded, profile to add: {profileId}");
						return;
					}
				}
				var userDbServiceresult = await SetupDeviceUser(setupProfileData.DBGlobalService, setupProfileData.Code);
				userDbService = userDbServiceresult?.DbUserService;
				if (userDbService != null)
				{
					loggedInDBService = userDbService;
					if(profileId == default && userDbServiceresult.ProfileId.HasValue)
						profileId = userDbServiceresult.ProfileId.Value;
					Configuration.Current.UpdateUserLoginProfile(userDbService.UserId, profileId);
				}
				else
				{
					Dependentor.UserDialogs.GlobalInstance.HideLoading();
					return;
				}

			}
			catch (Exception)
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();

				var exception = task?.Exception?.InnerException;
				if (exception is WebExceptionWithStatus { StatusCode: HttpStatusCode.Forbidden })
				{
					viewLoader.ShowAlertDialog(AppResources.NoPermission, AppResources.TheDisplaySetupCodeIsIncorrect, AppResourcesDisplay._OK);

					return;
				}

				viewLoader.ShowAlertDialog(AppResourcesDisplay.NetworkError, AppResources.CouldNotAuthenticateTheDevice, AppResourcesDisplay._OK);
				return;
			}

			LoggedInDDisplyaDeviceUser(userDbService, profileId, setupProfileData.AttachNextProfile);
			await SetupAuthentication(userDbService, profileId);
		}

		private async Task SetupAuthentication(IDBUserService dbService, Guid profileId)
        {
			Action openDisplayAction = () =>
			{
				Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
				{
					Dependentor.UserDialogs.GlobalInstance.ShowLoading(null);
					await OpenDisplayMode();
				});
			};
			ProfileModel profile = null;
			if(Dependentor.VideoService.GlobalInstance.AuthenticationSupported)
            {
				try
				{
					profile = await dbService.GetProfileAsync(profileId);
				}
				catch { Trace.WriteLine("ApplicationController::SetupAuthentication() failed to get profile data"); }
            }
			// check the need for authenctication pic
			if(profile != null && profile.VideoCallNeedsAuthentication && !profile.HasAuthImage &&
				(profile.VideoAuthenticationLevel ?? profile.OrganizationVideoAuthenticationLevel) == VideoAuthenticationLevels.FaceRecognition)
            {
				// not OTG capable device will not be able to handle this
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
				bool setup = MediaPicker.IsCaptureSupported ? 
					await Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(
						string.Format(AppResourcesDisplay.PressSetupToAddPhoto, AppResourcesDisplay.Setup, AppResourcesDisplay.Continue),
						AppResourcesDisplay.Authentication, AppResourcesDisplay.Setup, AppResourcesDisplay.Continue) : false;
				if (setup)
				{
					var wizard = new ProfileVideoAuthImageWizardVC(dbService.SelectProfile(profileId), viewLoader);
					wizard.WizardFinished += () =>
					{
						Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
						{
							openDisplayAction();
						});
					};
					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => {
						wizard.GoToNextStep(new Dictionary<string, object>()
						{
							{ "profile", new SingleProfile(profile) }
						});
					});
				}
				else			// no setup, let them in, screen will intervene
				{
					openDisplayAction();
				}
			}
			else
			{
				openDisplayAction();
			}
		}

		private void SetDefaultProfile(IDBSingleProfileService profileServiceToSet)
		{
			multiUserDeskopService.SetFirstUserProfile(profileServiceToSet);
			Configuration.Current.SetDefaultUserLogin(profileServiceToSet.UserId);
			Utility.Logger.CurrentUserId = multiUserDeskopService.UserId.ToString();
			Utility.Logger.CurrentVideoAccount = multiUserDeskopService.VideoAccounts.First().ToString();
		}

		public async Task SetDefaultDisplayProfile(IDBSingleProfileService profileServiceToSet)
		{
			if (multiUserDeskopService == null || Configuration.Current.GetUserLogins().Count == 1) { return; }
			Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading); 
            SetDefaultProfile(profileServiceToSet);
            await LoadProfileScreen(multiUserDeskopService);
			Dependentor.UserDialogs.GlobalInstance.HideLoading();
			viewLoader.RemoveAllButCurrent();
		}

		public async Task RemoveDisplayProfile(IDBSingleProfileService profileServiceToRemove, bool deletedProfile = false)
		{
			IDisposable logoutGuard = GuardLogoutIfUsersAreNotLoggingOutYet();
			if (logoutGuard == null)
			{
				return;
			}
			using (logoutGuard)
			{
				try
				{
					Guid user = profileServiceToRemove.UserId;
					if (multiUserDeskopService == null) { return; }
					if (Configuration.Current.GetUserLogins().Count == 1)
					{
						// user is trying to log out last profile, we do a full log out here
						logoutGuard.Dispose();
						await LogoutAll();
						return;
					}
					if (!deletedProfile)
					{
						Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading);
					}

					await RemoveDisplayProfileInternal(profileServiceToRemove);
					OnUserLoggedOut?.Invoke(this, user);
					OnUserLoggedIn?.Invoke(this, multiUserDeskopService.UserId);
					await LoadProfileScreen(multiUserDeskopService);

					viewLoader.RemoveAllButCurrent();
				}
				catch(Exception ex)
				{
					Dependentor.Log("Synchronizer: RemoveProfile error: " + ex.Message, true);
				}
				finally
				{
					if (!deletedProfile)
					{
						Dependentor.UserDialogs.GlobalInstance.HideLoading();
					}
				}
			}
		}

		private async Task RemoveDisplayProfileInternal(IDBSingleProfileService profileServiceToRemove)
		{
			await Dependentor.NotificationService.GlobalInstance.SignOut(profileServiceToRemove, false);
			multiUserDeskopService.RemoveUserProfile(profileServiceToRemove);
			Configuration.Current.RemoveUserLogin(profileServiceToRemove.UserId);
			await profileServiceToRemove.Logout(true);
			Utility.Logger.CurrentUserId = multiUserDeskopService.UserId.ToString();
			Utility.Logger.CurrentVideoAccount = multiUserDeskopService.VideoAccounts.First().ToString();
		}

		private string GenerateDeviceUserId()
		{
			Guid deviceUserId;
			do
			{
				deviceUserId = Guid.NewGuid();
			}
			while (deviceUserId == APIConstants.AdhocWebAuthId || deviceUserId == APIConstants.MobileAppAuthId);

			return deviceUserId.ToString() + APIConstants.DeviceAccountSuffix;
		}

		public async Task<IDBUserService> SetupDeviceUser(IDBGlobalService dbService)
		{
			var ok = false;
			IDBUserService userDbService = null;
			try
			{
				Dependentor.UserDialogs.GlobalInstance.ShowLoading(string.Empty);
				var authOk = true;
				var deviceUserId = GenerateDeviceUserId();

				userDbService = await dbService.RegisterDevice(deviceUserId);

				authOk = userDbService != null;
				if (authOk)
				{
					LoggedIn(userDbService);

					Dependentor.UserDialogs.GlobalInstance.HideLoading();

					//restart app to work as a signed in device user
					await DoUserActionNow(userDbService, Actions.Home, new Dictionary<string, object>());

					viewLoader.RemoveAllButCurrent();
					ok = true;
				}
			}
			catch (Exception)
			{
				ok = false;
				viewLoader.ShowAlertDialog(AppResourcesDisplay.NetworkError, AppResources.CouldNotAuthenticateTheDevice, AppResourcesDisplay._OK);
			}

			if (!ok)
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();
				viewLoader.NavigateToLoginScreen();
			}

			return ok ? userDbService : null;
		}

		private async Task<DbUserServiceWithProfile> SetupDeviceUser(IDBGlobalService dbService, string code)
		{
			var ok = false;
			DbUserServiceWithProfile userDbServiceResult = null;
			try
			{
				var authOk = true;
				var deviceUserId = GenerateDeviceUserId();
				userDbServiceResult = await dbService.RegisterDeviceByCode(deviceUserId, code);
				authOk = userDbServiceResult?.DbUserService != null;
				ok = authOk;
			}
			catch (AuthService.AuthenticationError authe)
			{
				ok = false;
				viewLoader.ShowAlertDialog(AppResources.NoPermission,
					authe.Error == AuthService.AuthResult.DeviceRegisterCodeExpired ? AppResources.TheDisplaySetupCodeIsNoLongerValid 
					: authe.Error == AuthService.AuthResult.DeviceRegisterCodeNotFound ? AppResources.TheDisplaySetupCodeIsIncorrect
					: authe.Error == AuthService.AuthResult.WrongDevice ? AppResources.ThisDeviceIsNotAllowed
					: AppResources.CouldNotAuthenticateTheDevice, AppResourcesDisplay._OK);
			}
			catch (Exception)
			{
				ok = false;
				viewLoader.ShowAlertDialog(AppResourcesDisplay.NetworkError, AppResources.CouldNotAuthenticateTheDevice, AppResourcesDisplay._OK);
			}

			return ok ? userDbServiceResult : null;
		}

		private void db_DeviceRegisteredCallback(Task<IDBUserService> task, Guid profileId, bool addNextProfile)
		{
			string forbiddenMessage = AppResources.ThisUserHasNoPermissionToSetupTheDevice;
			if (task.Status == TaskStatus.RanToCompletion)
			{
				IDBSingleProfileService dbService = task.Result.SelectProfile(profileId);

				Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
				{
					LoggedInDDisplyaDeviceUser(dbService, profileId, addNextProfile);

					await OpenDisplayMode();

					loggedInDBService = task.Result;
				});
			}
			else
			{
				Dependentor.UserDialogs.GlobalInstance.HideLoading();

				var exception = task?.Exception?.InnerException;
				if (exception is WebExceptionWithStatus { StatusCode: HttpStatusCode.Forbidden })
				{
					viewLoader.ShowAlertDialog(AppResources.NoPermission, forbiddenMessage, AppResourcesDisplay._OK);
				}
				else
				{
					viewLoader.ShowAlertDialog(AppResourcesDisplay.NetworkError, AppResources.CouldNotAuthenticateTheDevice, AppResourcesDisplay._OK);
				}

			}
		}

		private void LoggedInDDisplyaDeviceUser(IDBUserService dbService, Guid profileId, bool addNextProfile)
		{
			if (addNextProfile && multiUserDeskopService != null)
			{
				multiUserDeskopService.AddUserProfile(dbService.SelectProfile(profileId));
			}
			else
			{
				multiUserDeskopService = new DorveRex.Core.DBWrappper.MultiUserService(dbService.SelectProfile(profileId));
			}
			Configuration.Current.DesktopView = true;
			LoggedIn(multiUserDeskopService);
		}

		private async Task OpenDisplayMode()
		{
			await LoadProfileScreen(multiUserDeskopService);
			Dependentor.UserDialogs.GlobalInstance.HideLoading();
			viewLoader.RemoveAllButCurrent();
		}
		
		public void RestartDisplayScreen(IDBMultiProfileService dbService)
		{
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
			{ 
				var controller = new ProfileScreenVC(viewLoader, dbService);
				await controller.InitializeDesktopScreen(Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread);
				viewLoader.RemoveAllButCurrent();
			});
		}

		private async Task RequestPermisions()
		{
			var permissionAccessor = Dependentor.AppPermission.Create();
			var permissionTypes = new List<AppPermissionType>() { AppPermissionType.Camera, AppPermissionType.Microphone};
			if(Configuration.Current.DisplayOnly)
			{
				permissionTypes.Add(AppPermissionType.Location);
			}
			var permList = permissionAccessor.CheckPermission(permissionTypes);
			var askForPerm = permList.Any(p => p.Granted == null || p.Granted == false);
			if (askForPerm && (!(Configuration.Current.PermissionCameraAsked && Configuration.Current.PermissionMicrophoneAsked) || !Configuration.Current.PermissionLocationAsked))
			{
				await permissionAccessor.RequestPermission(
					permList.Where(p => p.Granted == null || p.Granted == false).
					Select(p => p.PermissionType).ToList(),
					Configuration.Current.RunsOnTVDevice? null : AppResourcesDisplay.ToUseAllFeaturesDisplayScreen);
				Configuration.Current.PermissionCameraAsked = true;
				Configuration.Current.PermissionMicrophoneAsked = true;
				Configuration.Current.PermissionLocationAsked = true;
			}
		}

		public void StartAppLocker(IDBUserService dbService)
		{
			//start app locker
			if(!Configuration.Current.DisplayOnly && dbService != null)
			{
				if (dbService.OrganizationUser)
				{
					dbService.GetDeviceConfig().
					ContinueWith(t => {
						if(t.Status == TaskStatus.RanToCompletion && t.Result != null)
						{ 
							ApplicationLocker.GetInstance().SetLockTimeout(t.Result.AccessLockTimeout, t.Result.LockWhenTheDeviceIsLockedByUser, viewLoader);
						}
					});
				}
				else
				{
					ApplicationLocker.GetInstance().SetLockTimeout(DeviceLockTimeout.Minutes_15, false, viewLoader);
				}
			}
		}

		private void StopAppLocker(bool removeLockView)
		{
			if (!Configuration.Current.DisplayOnly)
			{
				ApplicationLocker.GetInstance().StopLockTimeout(removeLockView);
			}
		}

		private volatile int loggingOut = 0;

		//When instantiated it tries to change state to logging out, replies with null if already logging out.
		private IDisposable GuardLogoutIfUsersAreNotLoggingOutYet()
		{
			if (Interlocked.CompareExchange(ref loggingOut, 1, 0) == 0)
			{
				return new LogoutGuard(()=>
				{
					loggingOut = 0;
				});
			}
			return null;
		}

		private class LogoutGuard : IDisposable
		{
			private readonly Action action;

			public LogoutGuard(Action action)
			{
				this.action = action;
			}

			public void Dispose()
			{
				this.action();
			}
		}
		public enum Actions
		{
			Default,
			ShareImage,
			InvitedUser,
			ConfirmRegistration,
			AnswerVideo,
			ShowNotificationData,
			ConfirmResetPassword,
			Home,
			SelectProfile,
			StartVideoCall,	// called when call button is pressed on groups list
			None,			// used to just load teh data resources and never enter landing screen
		}
	}

}
