/*
 * Connects Firebase Cloud Messaging to the app's push-notification pipeline. OnCreate sets up the
 * application dependencies, registers one provider and three callbacks (video, native
 * notification, device-settings commands) with the global register, and installs factories for
 * secure storage and the platform object. Each incoming message is wrapped and handed to that
 * provider. OnNewToken refreshes the stored push registration once for each saved login. OnDestroy
 * unregisters the same instances held in the fields.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using DorveRex.Core;
using DorveRex.Core.Business;
using DorveRex.Core.Business.DeviceConnectionSignals;
using DorveRex.Droid.Utils;
using Firebase.Messaging;

namespace DorveRex.Droid
{
	[Service(Exported = true)]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class CyvimexFirebaseMessagingReceiver : FirebaseMessagingService
	{
		// Set in OnCreate and used by OnMessageReceived and OnDestroy; the same instance must be
		// unregistered as was registered.
		PushNotificationProvider pushProvider;
		IEnumerable<IPushNotificationCallback> registeredCallbacks;

		public override void OnCreate()
		{
			base.OnCreate();
            AndroidDependenciesUtils.SetApplicationDependencies(this.ApplicationContext);

			pushProvider = new PushNotificationProvider();
			Dependentor.PushNotificationRegister.GlobalInstance.RegisterNotificationProvider(pushProvider);

			registeredCallbacks = new IPushNotificationCallback[] {
				new VideoPushNotificationCallback(this.ApplicationContext),
				new ShowNativeNotificationPushNotificationCallback(this.ApplicationContext),
				new CommandsCallback(new DeviceSettingsCommandExecutor(DeviceBatteryStatus.CreateInstance()))
			};
			Dependentor.PushNotificationRegister.GlobalInstance.RegisterCallbacks(registeredCallbacks);

            // The factories are lambdas, so each Create call builds a fresh instance bound to the
            // application context.
            Dependentor.SecureStorage.Create = () =>
            {
                var ss = new SecureStorage();
                ss.Initialize(this.ApplicationContext);
                return ss;
            };

            Dependentor.Platform.Create = () =>
            {
                return new Platform();
            };
		}

		public override void OnMessageReceived(RemoteMessage message)
		{
			pushProvider.Receive(new AndroidPushNotification(message));
		}

		public override void OnNewToken(string newToken)
		{
			base.OnNewToken(newToken);

            // Nothing is sent unless a registration already exists and the token is non-null.
            if (Configuration.Current.PNRegistration != null
                && newToken != null)
            {
                // One request is sent per login; each successful task overwrites PNRegistration,
                // so the last to finish wins, while faulted or canceled tasks leave it as it was.
                foreach (var login in Configuration.Current.GetUserLogins())
                {
                    new Core.DBWrappper.WebAPIService().AutoAuthenticateAsync(login)
                        .PNGetRegistration(newToken, PushNotificationService.GOOGLE_FCM_PLATFORM_ID, Configuration.Current.PNRegistration)
                            .ContinueWith(t => {
                                if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                                {
                                    Configuration.Current.PNRegistration = t.Result;
                                }
                            });
                }
            }
		}

		public override void OnDestroy()
		{
			// Callbacks are removed before the provider, the reverse of the order used in
			// OnCreate.
			Dependentor.PushNotificationRegister.GlobalInstance.UnregisterCallbacks(registeredCallbacks);
			Dependentor.PushNotificationRegister.GlobalInstance.UnregisterNotificationProvider(pushProvider);
			base.OnDestroy();
		}
	}
}
