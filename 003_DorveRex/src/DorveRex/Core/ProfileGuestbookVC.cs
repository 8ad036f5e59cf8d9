using System;
using Cyvimex;

namespace DorveRex.Core
{
	/// <summary>
	/// The guestbook on the display profile's screen: the guestbook on the full-screen profile page
	/// with the modules bar. Given a visit (profile event schedule), its sign-in opens at once.
	/// </summary>
	public class ProfileGuestbookVC : GuestbookVC
	{
		readonly ProfileScreenModulesBarVM modulesBarSettings;
		readonly Guid? profileEventScheduleId;
		readonly Guid? eventScheduleId;

		public ProfileGuestbookVC(IDBMultiProfileService dbService, Action<object> loadScreen, IViewLoader viewLoader, ProfileScreenModulesBarVM modulesBarSettings,
			Guid? profileEventScheduleId, Guid? eventScheduleId) : base(dbService, loadScreen, viewLoader)
		{
			this.modulesBarSettings = modulesBarSettings;
			this.profileEventScheduleId = profileEventScheduleId;
			this.eventScheduleId = eventScheduleId;
		}

		protected override void LoadScreen(GuestbookDayVM currentModel)
		{
			mainPage = viewLoader.CreateProfileGuestbook();
			guestBookVM.ModulesBarSettings = modulesBarSettings;
			guestBookVM.ReturnToCalendarScreen += (s, e) => CloseGuestbook();
			viewLoader.BindModel(mainPage, guestBookVM);

			if (loadScreen != null)
			{
				loadScreen(mainPage);
				currentModel.RefreshModel();
				if (profileEventScheduleId.HasValue && profileEventScheduleId.Value != Guid.Empty)
				{
					SignInClicked(this, new GuestbookDayVM.GuestbookEntrySignEventArgs
					{
						ProfileId = guestBookVM.Profile.DefaultSingleProfile.Id,
						ProfileEventScheduleId = profileEventScheduleId.Value,
						EventScheduleId = eventScheduleId ?? Guid.Empty,
						Time = DateTime.Now
					});
				}
			}
		}
	}
}
