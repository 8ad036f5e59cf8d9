/*
 * Gallery photo editor for a single profile that reuses the base editing flow and only swaps in
 * the profile-specific edit page.
 */
using Cyvimex;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    internal class ProfileGalleryEditImageVC : GalleryEditImageVC
    {
        public ProfileGalleryEditImageVC(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {
        }

        protected override object CreatePage()
        {
            return viewLoader.CreateProfileEditGalleryPhotoPage();
        }
    }
}
