/*
 * Keeps a polled set of online video contacts and reports this device's presence through
 * IDBUserService. Login or ListenToProfilesContacts starts a loop: MonitorContactTime sends one
 * request, and its continuation calls ScheduleNextPing, which arms a Timer that calls
 * MonitorContactTime again. The monitoring flag and the pingTimer slot are shared by these
 * callbacks and Logout. Subscribers are notified on the main thread when connectivity changes or
 * the online set differs from the previous poll.
 */
using System;
using System.Threading.Tasks;
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;
using System.Linq;
using System.Collections.Generic;
using Cyvimex.Common.Video;
using System.Diagnostics;
using DorveRex.Core.Interfaces;

namespace DorveRex.Core
{
	public class VideoContactListener
	{
		private static VideoContactListener _Instance;

		/// <summary>
		/// Created lazily on first access. The constructor subscribes to network changes, so
		/// IsCreated lets callers check for an instance without creating one.
		/// </summary>
		public static VideoContactListener Instance { 
			get {
				if ( _Instance == null ) {
					_Instance = new VideoContactListener();
				}
				return _Instance;
			}
		}

		public static bool IsCreated {
			get {
				return _Instance != null;
			}
		}

		private IDBUserService dbService;

		public Guid? ProfileId { get; private set; }

		private List<string> onlineContacts = new List<string>();

		public event EventHandler OnlineListChanged;

		public event EventHandler ProfileOnlineChanged;

		private string profileVideoAccountToListen;

		/// <summary>
		/// Holds the pending ping timer. Every replacement goes through Interlocked.Exchange and
		/// stops the timer it displaced.
		/// </summary>
		private volatile Timer pingTimer = null;

		private volatile bool monitoring = false;

		private readonly int refreshSecondsWhenActive = 30;

		private readonly int refreshSecondswhenSleeping = 90;

		private VideoContactListener()
		{
			Dependentor.NetworkControl.GlobalInstance.ConnectedChanged += GlobalInstance_ConnectedChanged;
		}

		private void GlobalInstance_ConnectedChanged(object sender, EventArgs e)
		{
			if (OnlineListChanged != null) {
				Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => OnlineListChanged.Invoke(this, EventArgs.Empty));
			}

			if (ProfileOnlineChanged != null) {
				Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => ProfileOnlineChanged.Invoke(this, EventArgs.Empty));
			}
		}

		public void Login(IDBUserService dbService)
		{
			this.dbService = dbService;

			if (Configuration.Current.DisplayMDM) {
				Trace.WriteLine("Delay StartMonitoringContactTime");
				// With DisplayMDM the first ping starts after a random delay of 1 to 9 times 1500
				// ms, i.e. 1.5 s to 13.5 s.
				Task.Delay(new Random().Next(1, 10) * 1500).ContinueWith(t => {
					Trace.WriteLine("StartMonitoringContactTime executing...");
					StartMonitoringContactTime();
				});	
			} else {
				StartMonitoringContactTime();
			}
		}

		private void StartMonitoringContactTime()
		{
			var existing = System.Threading.Interlocked.Exchange(ref pingTimer, null);
			existing?.StopTimer();

			monitoring = true;
			MonitorContactTime();
		}

		public async Task Logout()
		{
			// The flag is cleared first so continuations still in flight return from
			// ScheduleNextPing instead of arming a new timer. The offline post and the ProfileId
			// reset happen only when a timer was pending.
			monitoring = false;
			var existingPingTimer = System.Threading.Interlocked.Exchange(ref pingTimer, null);
			if (existingPingTimer != null) {
				existingPingTimer.StopTimer();
				if (dbService != null && dbService.IsLoggedIn()) {
					try {
						await dbService.PostVideoOffline();
					} catch (Exception e) {
						System.Diagnostics.Trace.WriteLine("VideoContactListener.Logout exception: " + e.Message + "\n" + e.StackTrace);
					} finally {
						ProfileId = null;
					}
				}
			}
		}

		private void ScheduleNextPing()
		{
			if (!monitoring) {
				return;
			}
			var newPingTimer = new Timer();
			// Waits 30 s while the app is active and 90 s otherwise; activity is read once per
			// scheduling.
			newPingTimer.StartTimer(
				TimeSpan.FromSeconds(Dependentor.Platform.GlobalInstance.IsAppActive ? refreshSecondsWhenActive : refreshSecondswhenSleeping),
				() => {
					MonitorContactTime();
					return false;
				});

			var existing = System.Threading.Interlocked.Exchange(ref pingTimer, newPingTimer);
			existing?.StopTimer();
		}

		private void MonitorContactTime(bool once = false)
		{
			bool pingScheduled = false;
			// When offline or before Login, no request is sent, but the loop still reschedules
			// below.
			if (Dependentor.NetworkControl.GlobalInstance.Connected() && dbService != null) {

				Task<UserStatusContract> statusTask = null;

				if(!String.IsNullOrWhiteSpace(profileVideoAccountToListen)) {
					statusTask = dbService.GetProfileStatus(profileVideoAccountToListen, Dependentor.Platform.GlobalInstance.VideoPushNotificationPlatform());
				} else if (ProfileId.HasValue) {
					statusTask = dbService.PostDeviceOnlineStatus(ProfileId.Value, Dependentor.Platform.GlobalInstance.VideoPushNotificationPlatform(), Dependentor.Platform.GlobalInstance.IsAppActive);
				} else {
					pingScheduled = true;
					// With no profile to report, this posts plain online status. After success it
					// keeps polling only when VideoAlwaysOnline is off; after failure it
					// reschedules unless once is set.
					dbService.PostVideoOnline(Dependentor.Platform.GlobalInstance.VideoPushNotificationPlatform()).ContinueWith(t => {
						if (t.Status == TaskStatus.RanToCompletion) {

							if(!Configuration.Current.VideoAlwaysOnline) {
								ScheduleNextPing();
							}

						} else {
							if (!once) {
								ScheduleNextPing();
							}
							var checker = new ExceptionChecker();
							checker.CheckSocketException(t.Exception);
						}
					});
				}

				if(statusTask != null) {
					pingScheduled = true;

					statusTask.ContinueWith(t =>
					{
						try {
							if (t.Status == TaskStatus.RanToCompletion) {
								var prevOnline = this.onlineContacts;
								// The list is replaced rather than mutated, so the previous
								// reference stays a consistent snapshot. A change is detected by a
								// different count or by any account absent from the previous list.
								onlineContacts = t.Result.users.Where(u => u.Online).Select(u => u.VideoAccount).ToList();
								if (onlineContacts.Count != prevOnline.Count || onlineContacts.Any(oc => !prevOnline.Any(prev => prev == oc))) {
									if (OnlineListChanged != null) {
										Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => OnlineListChanged.Invoke(this, EventArgs.Empty));
									}
									if (ProfileOnlineChanged != null) {
										Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => ProfileOnlineChanged.Invoke(this, EventArgs.Empty));
									}
								}
							} else {
								var checker = new ExceptionChecker();
								checker.CheckSocketException(t.Exception);
							}
						} finally {
							// This runs in finally so an exception in the handler does not end the
							// polling loop.
							if (!once) {
								ScheduleNextPing();
							}
						}
					});
				}
			}

			if (!pingScheduled && !once) {
				ScheduleNextPing();
			}
		}

		public void ListenToProfilesContacts(Guid profileId, string profileVideoAccountToListen = null)
		{
			var hadProfileVideoAccountToListen = this.profileVideoAccountToListen != null;
			var hasProfileVideoAccountToListen = profileVideoAccountToListen != null;

			this.profileVideoAccountToListen = profileVideoAccountToListen;

			if (ProfileId != null) {
				// Compares only whether an account is set, not its value. The new account was
				// already stored above, so switching accounts for the same profile takes effect on
				// the next ping without a restart.
				if (ProfileId.Value == profileId && hasProfileVideoAccountToListen == hadProfileVideoAccountToListen) {
					return;
				}

				StopListening();
				// StopListening cleared the account, so it is stored again before monitoring
				// restarts.
				this.profileVideoAccountToListen = profileVideoAccountToListen;
			}

			ProfileId = profileId;
			StartMonitoringContactTime();
		}

		public void StopListening()
		{
			onlineContacts.Clear();
			ProfileId = null;
			profileVideoAccountToListen = null;
		}

		public bool IsProfileOnline()
		{
			if (profileVideoAccountToListen == null) {
				return false;
			}

			return IsOnline(profileVideoAccountToListen);
		}

		public bool IsOnline(string videoAccount)
		{
			return onlineContacts.Any(c => c == videoAccount);
		}

		public IEnumerable<string> GetOnlineContacts()
		{
			return onlineContacts.ToList();
		}
	}
}
