/*
 * Loads a profile's event images for a picker. The constructor starts an asynchronous fetch of
 * image metadata, and its continuation builds the list on the UI thread: a default entry first,
 * then one entry per fetched image. LoadImages then fetches each image's bytes in turn and assigns
 * them to RawImgData, which raises notifications so bound views redraw. Selecting an entry stores
 * it in SelItem and raises EventImageSelected. PageBusy is true from construction until loading
 * ends or the fetch fails to complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;
using DorveRex.Core;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace Cyvimex
{
    public class EventImageListVM : INotifyPropertyChanged
    {
        public class EventImageVM : INotifyPropertyChanged
        {
            public Guid ProfileID { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            public Object DefaultImage { get; set; }
            public Object ImageData
            {
                get
                {
                    // A set DefaultImage wins. Otherwise the image is built from a fresh copy of
                    // RawImgData, so each read gets its own stream and the stored one is left
                    // intact.
                    return DefaultImage ?? ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
                    {
                        if (RawImgData != null)
                        {
                            // Rewinds before copying so the whole stream is copied, then rewinds
                            // again so the next read of ImageData also starts at the beginning.
                            RawImgData.Position = 0;
                            var copy = FileStorage.CopyStream(RawImgData);
                            RawImgData.Position = 0;
                            return copy;
                        }
                        else return null;
                    });
                }
            }
            private Stream _RawImgData;
            public Stream RawImgData
            {
                get => _RawImgData;
                set
                {
                    // Assigning the same stream instance raises nothing. A new one notifies both
                    // RawImgData and ImageData, since ImageData is computed from it.
                    if (_RawImgData != value)
                    {
                        _RawImgData = value;
                        NotifyPropertyChanged(nameof(RawImgData));
                        NotifyPropertyChanged(nameof(ImageData));
                    }
                }
            }
            public Boolean Loading { get; set; }

            private void NotifyPropertyChanged(String propertyName = "")
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            public Guid ID { get; set; }
            public ICommand ImageSelectedCommand { get; set; }
        }

        public EventHandler<EventArgs> EventImageSelected;
        public EventHandler<EventArgs> EventImagesLoaded;
        private Action<Action> uiThreadRunner;
        private readonly IDBSingleProfileService dbService;

        public event PropertyChangedEventHandler PropertyChanged;

        public EventImageListVM(Action<Action> uiThreadRunner, IDBSingleProfileService dbService)
        {
            this.dbService = dbService;
            this.uiThreadRunner = uiThreadRunner;
            // Set before the fetch starts so the view shows busy until GetImageListCompleted or
            // LoadImages clears it.
            PageBusy = true;

            dbService.AsMultiProfile().GetEventImageListAsync(this.dbService.ProfileId)
                .ContinueWith(GetImageListCompleted);

        }

        public IEnumerable<EventImageVM> EventImages { get; set; }

        public EventImageVM SelItem { get; set; }

        private Boolean _PageBusy;
        public Boolean PageBusy
        {
            get
            {
                return _PageBusy;
            }
            set
            {
                if (_PageBusy != value)
                {
                    _PageBusy = value;
                    NotifyPropertyChanged("PageBusy");
                }
            }
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void GetImageListCompleted(Task<IEnumerable<EventImageModel>> task)
        {
            // The continuation may run off the UI thread, so list building and notifications go
            // through uiThreadRunner.
            uiThreadRunner(() =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    List<EventImageVM> imageList = null;
                    try
                    {
                        // The first entry has ID Guid.Empty and a DefaultImage, so LoadImages
                        // skips it and it shows the bundled default event image.
                        imageList = new List<EventImageVM>
                        {
                            new EventImageVM()
                            {
                                DefaultImage = ImageUtility.GlobalInstance.ImageSourceFromResourceFile(Constants.DefaultGeneralEventImage),
                                Loading = true,
                                ID = Guid.Empty,
                                ImageSelectedCommand = new Command((p) =>
                                {
                                    SelItem = (EventImageVM)p;
                                    EventImageSelected?.Invoke(this, EventArgs.Empty);
                                },(p)=>{ return true; })
                            }
                        };
                        // Each fetched model becomes an entry tagged with this service's
                        // ProfileId. LoadImages later uses that ID to select the profile that owns
                        // the image data.
                        imageList.AddRange(task.Result.Select(el => new EventImageVM
                        {
                         
                            Loading = true,
                            ProfileID = this.dbService.ProfileId,
                            ID = el.Id,
                            ImageSelectedCommand = new Command((p) =>
                            {
                                SelItem = (EventImageVM)p;
                                EventImageSelected?.Invoke(this, EventArgs.Empty);
                            }, (p) => { return true; })
                        }).ToList());
                        EventImages = imageList;
                        NotifyPropertyChanged("EventImages");
                    }
                    catch(System.Exception)
                    {
                        PageBusy = false;
                    }
                    // Not awaited, so byte loading carries on in the background after this
                    // callback returns.
                    LoadImages(imageList).ConfigureAwait(false);
                }
                else
                {
                    PageBusy = false;
                }
            });
        }

        private async Task LoadImages(List<EventImageVM> images)
        {
            try
            {
                foreach (var item in images)
                {
                    if (item.ID != Guid.Empty)
                    {
                        // Entries load in list order, one awaited call at a time. A null result
                        // leaves the entry with Loading still true and no image.
                        System.IO.Stream data = await (dbService as IDBUserService).SelectProfile(item.ProfileID)
                            .GetEventImageDataAsync(item.ID);
                        if (data != null)
                        {
                            item.Loading = false;
                            data.Position = 0;
                            // Copies the returned stream so the original can be disposed at once
                            // while the entry keeps its own rewound copy.
                            item.RawImgData = FileStorage.CopyStream(data);
                            item.RawImgData.Position = 0;
                            data.Dispose();
                            data = null;
                        }
                    }
                }
                // Raised only when the loop finishes without an exception.
                EventImagesLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on success or failure, so PageBusy returns to false on the main thread once
                // the loop ends.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    PageBusy = false;
                });
            }
        }

    }
}
