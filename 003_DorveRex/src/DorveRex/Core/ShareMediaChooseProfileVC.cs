/*
 * Handles images shared from another app. InitializeScreen opens a profile list page. Picking a
 * profile opens a share page loaded with the shared streams and backed by a service bound to that
 * profile. Pressing OK on the share page returns to the profile list page kept in the page field.
 * ActionData must be set before a profile is picked; with no "images" entry, the share page opens
 * empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Images shared into the app from another app: the user picks a profile, then the images are
    /// added to that profile's gallery.
    /// </summary>
    public class ShareMediaChooseProfileVC
    {
        readonly IViewLoader viewLoader;
        readonly IDBUserService dbService;
        object page;

        public ShareMediaChooseProfileVC(IViewLoader viewLoader, IDBUserService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        /// <summary>
        /// The shared action's data; "images" holds the shared image streams.
        /// </summary>
        public Dictionary<string, object> ActionData { get; set; }

        public Task InitializeScreen()
        {
            var model = new ProfilesVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, false);
            model.ProfileSelected += Model_ProfileSelected;
            page = viewLoader.CreateShareMediaChooseProfilePage();
            viewLoader.BindModel(page, model);
            return viewLoader.NavigateTo(page);
        }

        void Model_ProfileSelected(object sender, ProfileEventArgs e)
        {
            // Ignores picks while a navigation is in progress, so a double tap cannot push two
            // share pages.
            if (viewLoader.Navigating || e.Profile == null)
                return;
            var profile = e.Profile.DefaultSingleProfile;
            // An "images" value that is not a stream sequence becomes null and is treated as no
            // images.
            var streams = ActionData != null && ActionData.TryGetValue("images", out var images) ? images as IEnumerable<Stream> : null;
            // Whole seconds since the Unix epoch in UTC, one stamp shared by every image in this
            // batch.
            var timeStamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

            var model = new ShareImagesVM(dbService.SelectProfile(profile));
            model.Images = (streams ?? Enumerable.Empty<Stream>()).Select(s => new SharedImageSrcVM { RawData = s, TimeStampUploaded = timeStamp }).ToList();
            model.Initialize(profile.PhotosLimit, profile.Name);
            model.OKPressed += (s, args) =>
            {
                // Returns to the profile list page created in InitializeScreen.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(page, true));
            };
            var sharePage = viewLoader.CreateShareImagesPage();
            viewLoader.BindModel(sharePage, model);
            viewLoader.NavigateTo(sharePage);
        }
    }
}
