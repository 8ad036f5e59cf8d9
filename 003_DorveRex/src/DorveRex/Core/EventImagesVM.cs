/*
 * Lists the event images of a profile's default single profile for a screen, adds one through an
 * image picker, and deletes one when no event still uses it. Initialize reads the image list and
 * then each image's data, builds one item per image and publishes the whole list on the main
 * thread. A delete and a picked image both end with Initialize, so the list is rebuilt from
 * storage after every change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// The images a profile's events can show: lists them, adds a photo from the camera or the
    /// gallery, and deletes an image that no event uses.
    /// </summary>
    public class EventImagesVM : INotifyPropertyChanged
    {
        public class EventImageItemVM
        {
            public Guid Id { get; set; }
            public object Image { get; set; }
            public bool DeleteVisible { get; set; }
            public ICommand DeleteCommand { get; set; }
        }

        readonly IDBSingleProfileService dbService;

        public EventHandler<ShowInfoDialogEventArgs> OnShowInfoDialog;

        internal EventImagesVM(IDBMultiProfileService dbService, Profile profile, ICommand moreToolbarCommand, ImagePicker imagePicker)
        {
            // All later reads and writes go to the profile's default single profile.
            this.dbService = dbService.SelectProfile(profile.DefaultSingleProfile);
            MoreToolbarCommand = moreToolbarCommand;
            // Pick only starts the picker; the picked stream arrives through the OnImagePicked
            // callback set below.
            AddPhotoCommand = new Command(async p => await imagePicker.Pick());
            imagePicker.OnImagePicked = ImagePicked;
        }

        public ICommand AddPhotoCommand { get; }
        public ICommand MoreToolbarCommand { get; }
        public ICommand CancelCommand { get; set; }

        public IEnumerable<EventImageItemVM> Images { get; private set; }

        /// <summary>
        /// Loads the images and their data; images without stored data are left out.
        /// </summary>
        public async Task Initialize()
        {
            // Checked once per load; an image gets a delete button only when the profile may
            // modify the calendar and the image itself is deletable.
            bool writeAccess = dbService.PermissionRepository.HasModifyPermission(dbService.ProfileId, ProfileAccessModules.Calendar);
            var items = new List<EventImageItemVM>();
            foreach (var image in await dbService.AsMultiProfile().GetEventImageListAsync(dbService.ProfileId))
            {
                Stream data = await dbService.GetEventImageDataAsync(image.Id);
                if (data == null)
                    continue;
                data.Position = 0;
                // The data is rewound and copied so the service stream can be disposed here; the
                // copy lives as long as the item.
                var copy = FileStorage.CopyStream(data);
                data.Dispose();
                items.Add(new EventImageItemVM
                {
                    Id = image.Id,
                    Image = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
                    {
                        // Each call rewinds the kept copy and returns a new copy of it, so the
                        // image source can ask for the data more than once without using up the
                        // kept stream.
                        copy.Position = 0;
                        return FileStorage.CopyStream(copy);
                    }),
                    DeleteVisible = writeAccess && image.Deletable,
                    DeleteCommand = new Command(async p => await Delete(image)),
                });
            }
            // The list is built off the main thread and swapped in whole on it, together with the
            // change notice for the bound view.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                Images = items;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Images)));
            });
        }

        /// <summary>
        /// An image that an event still shows is kept.
        /// </summary>
        async Task Delete(EventImageModel image)
        {
            // An image in conflict is not deleted; the user gets a failure dialog and the list is
            // not reloaded.
            if (await dbService.GetEventImageConflicts(image.Id))
            {
                ShowInfo(AppResources.Failed);
                return;
            }
            await dbService.DeleteEventImageAsync(image.Id);
            Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.PhotoDeleted);
            await Initialize();
        }

        async void ImagePicked(Stream image, AppPermissionType? missingPermission)
        {
            // A null stream means nothing was picked: a dialog appears only when a permission is
            // missing, otherwise the method returns quietly.
            if (image == null)
            {
                if (missingPermission != null)
                    ShowInfo(AppResources.NoPermission);
                return;
            }
            // This handler is async void, so store or reload errors are caught here and shown as a
            // dialog instead of escaping.
            try
            {
                await dbService.SetEventImageAsync(dbService.ProfileId, Guid.NewGuid(), image);
                await Initialize();
            }
            catch (Exception e)
            {
                ShowInfo(AppResources.Failed + ": " + e.Message);
            }
        }

        void ShowInfo(string message)
        {
            OnShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs { Title = AppResources.EventImage, Message = message, OkBtnText = AppResourcesDisplay._OK });
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
