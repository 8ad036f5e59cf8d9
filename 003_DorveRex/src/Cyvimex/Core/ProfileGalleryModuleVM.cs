/*
 * Runs a photo slideshow for a profile or organization gallery. It loads each picture's stream,
 * resizes it to the screen's pixel size and publishes it as the current image, while a one-second
 * timer and the Next/Previous commands move through the list. RefreshModel starts the chain, and
 * the profile callback fetches the image list. That happens at once, or on the next timer tick
 * when a slideshow was already running. The list's completion handler trims the list to
 * PhotosLimit and hands it to ResetImageSequence, which builds the current slot and prefetches one
 * neighbour on each side. The timer, the commands and the loaders share
 * slideShowRestartInProgress, navigationEnabled and isTimerRunning, which pause navigation while a
 * refresh replaces the list.
 */
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Input;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;

namespace Cyvimex.Core
{
    public class ProfileGalleryModuleVM : ProfileModuleVM<Profile, IDBMultiProfileService>
    {
        /// <summary>
        /// One rotating slot (current, next or previous). Only Source and the two title flags raise
        /// change events from their setters, so Title and IsLoading changes are announced by
        /// explicit NotifyPropertyChanged calls in GetImage, ResetImageSequence and the list
        /// handler.
        /// </summary>
        public class ImageSrc : INotifyPropertyChanged
        {
            public Guid Id { get; set; }
            public bool Failed { get; set; }

            public string Title { get; set; }

            public bool IsLoading { get; set; }

            /// <summary>
            /// Copied from the gallery entry and awaited once by GetImage; a null stream marks the
            /// slot Failed.
            /// </summary>
            public Func<Task<Stream>> GetData;

            /// <summary>
            /// Raw title from the gallery entry; GetImage copies it into Title only after Source is
            /// set, and the title-visibility flags are computed from it.
            /// </summary>
            public string title;

            private object _Source;
            public object Source
            {
                get { return _Source; }
                set
                {
                    if (_Source != value)
                    {
                        _Source = value;
                        NotifyPropertyChanged("Source");
                    }
                }
            }

            private bool _TopTittleVisibe;
            public bool TopTittleVisibe
            {
                get
                {
                    return _TopTittleVisibe;
                }
                set
                {
                    if (_TopTittleVisibe!=value)
                    {
                        _TopTittleVisibe = value;
                        NotifyPropertyChanged("TopTittleVisibe");
                    }
                }
            }
            private bool _BottomTittleVisibe;
            public bool BottomTittleVisibe
            {
                get
                {
                    return _BottomTittleVisibe;
                }
                set
                {
                    if (_BottomTittleVisibe!=value)
                    {
                        _BottomTittleVisibe = value;
                        NotifyPropertyChanged("BottomTittleVisibe");
                    }
                }
            }
            /// <summary>
            /// Null until the picture is on screen; NextImage will not advance while it is null,
            /// and timer-driven advances measure elapsed time from it.
            /// </summary>
            public DateTime? DisplayedAtTime { get; set; }

            public void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Navigation starts disabled because navigationEnabled defaults to false;
        /// ResetImageSequence enables it once images arrive. The timer is created here but only
        /// started by ResetImageSequence.
        /// </summary>
        public ProfileGalleryModuleVM(Profile profile, IDBMultiProfileService dbService, bool organizationGallery) : base(dbService)
        {
            this.organizationGallery = organizationGallery;
            Profile = profile;
            // Holds the constructor's profile until srvc_GetProfileCompleted replaces it with the
            // refreshed one.
            this.profileModel = profile;

            PageBusy = false;

            // Passing false makes a manual advance skip the half-interval timing check that timer
            // ticks apply.
            NextCommand = new Command(p => { NextImage(false); }, p => navigationEnabled);
            PreviousCommand = new Command(p => { PreviousImage(); }, p => navigationEnabled);
            
            ImageStatus = AppResourcesDisplay.NoPhotosInGallery;
            // Written through the backing field, so no change event is raised during construction.
            _ImgStatusVisibility = false;


            this.transitionTimer = new Timer();
        }
        ScreenSaverVM _ScreenSaver;
        public ScreenSaverVM ScreenSaver
        {
            get
            {
                return _ScreenSaver;
            }
            set
            {
                _ScreenSaver = value;
                NotifyPropertyChanged("ScreenSaver", false);
            }
        }
        /// <summary>
        /// Shows the loading state and reloads the profile. ContinueWith without options runs
        /// srvc_GetProfileCompleted after success, failure or cancellation alike, so the chain
        /// always reaches the image fetch path; PageBusy is cleared by the list handler.
        /// </summary>
        public override void RefreshModel()
        {
            Status = AppResourcesDisplay.Loading;
            PageBusy = true;
            Profile.RefreshProfile(dbService).ContinueWith(srvc_GetProfileCompleted);
        }

        public override void OnBackToCalendar()
        {
            // The slideshow timer is stopped before leaving, so no further ticks advance images.
            StopTimer();
            base.OnBackToCalendar();
        }

        /// <summary>
        /// Loads one slot: it awaits the stream, then resizes it on the main thread and sets Source
        /// and Title. The Id captured before the await is compared afterwards, so a stream is used
        /// only if the slot still wants the same picture; streams are also dropped while a restart
        /// is pending.
        /// </summary>
        private async Task GetImage(ImageSrc image)
        {
            try
            {
                var imgId = image.Id;
                var stream = await image.GetData();
                if (stream != null && imgId == image.Id && !slideShowRestartInProgress)
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
                    {
                        int width = (int)Dependentor.DeviceDisplay.GlobalInstance.GetPixelWidth();
                        int height = (int)Dependentor.DeviceDisplay.GlobalInstance.GetPixelHeight();

                        var resizedStream = await Dependentor.ImageUtility.Create().ResizeImageAsStream(stream, width, height, false);
                        // The resize may return the stream it was given; the original is disposed
                        // only when a separate resized stream replaced it.
                        if (stream != resizedStream)
                        {
                            stream.Dispose(); 
                        }

                        // Every call of this factory rewinds the resized stream and returns a
                        // fresh copy, so the resized stream itself stays reusable.
                        object imgSource = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
                        {
                            resizedStream.Position = 0;
                            var copy = FileStorage.CopyStream(resizedStream);
                            return copy;
                        });
                        image.Source = imgSource;
                        image.Title = image.title;

                        image.NotifyPropertyChanged("Title");
                    });

                    // Set right after scheduling the main-thread work, before the resize has
                    // actually run.
                    image.Failed = false;

                    // If the prefetched next slot has arrived while the shown one had failed,
                    // advance immediately instead of waiting for the timer.
                    if ( nextImage == image && CurrentImage.Failed)
                    {
                        NextImage(false);
                    }
                }
                else
                {
                    // Reached for a null stream, for a slot whose Id changed during the await, or
                    // during a slideshow restart.
                    image.Failed = true;
                    image.Source = null;
                }
            }
            catch (Exception)
            {
                image.Failed = true;

                // The finally block still runs after this return, so IsLoading is cleared and a
                // failed current image is skipped.
                return;
            }
            finally
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    image.IsLoading = false;
                    image.NotifyPropertyChanged("IsLoading");
                });

                // When the loaded slot is the one on screen, its display clock starts now, which
                // NextImage requires; a failed current image is skipped at once.
                if (image == CurrentImage)
                {
                    CurrentImage.DisplayedAtTime = DateTime.Now;
                    if (image.Failed)
                    {
                        NextImage(false);
                    }
                }
            }

        }

        /// <summary>
        /// Common shape for both service result types, so one generic handler and one list type
        /// serve both galleries.
        /// </summary>
        class GalleryImage
        {
            public Guid Id { get; set; }

            public string Title { get; set; }

            public Func<Task<Stream>> GetData { get; set; }
        }

        private void srvc_GetGalleryImagesCompleted(Task<IEnumerable<GalleryImageModel>> task)
        {
            // The result is read only on success; on failure null is passed, which the generic
            // handler never enumerates because it checks the status first.
            this.srvc_GetGalleryImagesCompleted(task, task.Status == TaskStatus.RanToCompletion ? task.Result : null, i => new GalleryImage
            {
                Id = i.Id,
                Title = i.Title,
                GetData = i.GetData
            });
        }

        private void srvc_GetGalleryImagesCompleted(Task<IEnumerable<OrganizationGalleryImageModel>> task)
        {
            // An organization image is kept only if FileConverted has a value and is true. If both
            // AvailableFrom and AvailableTo are set, today's date must lie between them inclusive,
            // comparing dates only. For example, with To two days after From the image shows on
            // those three days and not the next; with either end missing there is no date limit. A
            // failed or null result yields an empty sequence.
            var availableImages = task.Status == TaskStatus.RanToCompletion && task.Result != null ? task.Result.Where(t => t.FileConverted.HasValue ? t.FileConverted.Value && (t.AvailableFrom.HasValue && t.AvailableTo.HasValue ? t.AvailableFrom.Value.Date <= DateTime.Now.Date && t.AvailableTo.Value.Date >= DateTime.Now.Date : true) : false) : Enumerable.Empty<OrganizationGalleryImageModel>();

            this.srvc_GetGalleryImagesCompleted(task, availableImages, i => new GalleryImage
            {
                Id = i.Id,
                Title = i.Title,
                GetData = i.GetData
            });
        }

        private void srvc_GetGalleryImagesCompleted<T>(Task t, IEnumerable<T> availableImages, Func<T, GalleryImage> toImage)
        {
            if (t.Status != TaskStatus.RanToCompletion)
            {
                // Exception is null for a cancelled task, which leaves Status null.
                Status = t.Exception?.Message;
                ImgStatusVisibility = true;
                ImageStatus = AppResourcesDisplay.NetworkError;
            }
            else
            {
                int imgIndex = 0;
                
                // A PhotosLimit of 0, or no profile, means all images. For example, 12 images with
                // PhotosLimit 5 keeps the first 5. availableImages is enumerated again below, so
                // the organization filter query runs more than once.
                int count = profileModel == null || profileModel.PhotosLimit == 0 ? availableImages.Count() : profileModel.PhotosLimit;
                var imagesToDisplay = availableImages.Take(count).Select(toImage).ToList();

                // Keeps showing the same picture after a refresh: its index in the new list is
                // reused, and FindIndex's -1 for a removed picture becomes index 0 in
                // ResetImageSequence.
                if (Images != null && CurrentImage != null)
                {
                    imgIndex = imagesToDisplay.FindIndex(img => img.Id == CurrentImage.Id);
                }

                Images = imagesToDisplay;
                // Cleared before ResetImageSequence so GetImage accepts streams again and
                // TimerElapsed resumes counting.
                slideShowRestartInProgress = false;

                if (availableImages.Count() < 1)
                {
                    ImgStatusVisibility = true;
                    if (CurrentImage != null)
                    {
                        CurrentImage.IsLoading = false;
                        CurrentImage.NotifyPropertyChanged("IsLoading");
                    }
                }

                ResetImageSequence(imgIndex);
            }

            // Cleared for both success and failure.
            PageBusy = false;
        }

        public bool AllowZoom
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Auto-property with no change event; every writer raises
        /// NotifyPropertyChanged("CurrentImage") itself when the view must follow.
        /// </summary>
        public ImageSrc CurrentImage
        {
            get;
            set;
        }

        private string _Status;
        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        private bool _PageBusy;
        public bool PageBusy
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

        private bool _ImgStatusVisibility;
        public bool ImgStatusVisibility
        {
            get
            {
                return _ImgStatusVisibility;
            }
            set
            {
                if (_ImgStatusVisibility != value)
                {
                    _ImgStatusVisibility = value;
                    NotifyPropertyChanged("ImgStatusVisibility");
                }
            }
        }

        /// <summary>
        /// Plain auto-property, so later changes are not announced to the view.
        /// </summary>
        public string ImageStatus { get; set; }

        /// <summary>
        /// Three-state caption position: true means below (also when there is no profile), false
        /// means above, and null means neither. ShowPhotoTitleBelow wins when both flags are set.
        /// </summary>
        public bool? IsPhotoTittleAtBottom
        {
            get
            {
                if (this.profileModel == null || this.profileModel.ShowPhotoTitleBelow)
                {
                    return true;
                }
                else
                {
                    return this.profileModel.ShowPhotoTitleAbove ? (bool?)false : null;
                }
            }
        }

        public ICommand NextCommand { get; set; }
        public ICommand PreviousCommand { get; set; }

        /// <summary>
        /// Acts only when current and next slots exist and the current one has loaded and has a
        /// display time. A timer call also needs next loaded and the current shown for half the
        /// interval. That threshold is the interval value times 1000 / 2 in milliseconds, so a
        /// value of 5 requires 2500 ms despite the variable's name.
        /// </summary>
        async private void NextImage(bool onTimerChange)
        {
            if (CurrentImage != null &&
                nextImage != null &&
                !CurrentImage.IsLoading &&
                CurrentImage.DisplayedAtTime != null)
            {
                secondsCounter = 0;
                int seconds = (int)profileModel.PhotoGalleryTransitionInterval * 1000 / 2;
                if (!onTimerChange || (!nextImage.IsLoading && (DateTime.Now - CurrentImage.DisplayedAtTime.Value).TotalMilliseconds >= seconds))
                {
                    // When current and next are the same slot, nothing rotates; TimerElapsed
                    // handles that case by restarting the sequence.
                    if (CurrentImage.Id != nextImage.Id)
                    {
                        previousImage = CurrentImage;
                        CurrentImage = nextImage;
                        CurrentImage.BottomTittleVisibe = profileModel == null || profileModel.ShowPhotoTitleBelow && !String.IsNullOrEmpty(CurrentImage.title);
                        CurrentImage.TopTittleVisibe = profileModel != null && profileModel.ShowPhotoTitleAbove && !String.IsNullOrEmpty(CurrentImage.title);
                        // A next slot still loading gets a null time; GetImage sets it when the
                        // load ends, because the slot is then CurrentImage.
                        CurrentImage.DisplayedAtTime = CurrentImage.IsLoading ? (DateTime?)null : DateTime.Now;

                        NotifyPropertyChanged("CurrentImage");
                        // Position is found by Id, and the new next slot is the following entry,
                        // wrapping to 0; with 4 images, showing index 3 prefetches index 0.
                        int imgIterator = Images.FindIndex(img => img.Id == CurrentImage.Id);
                        if (imgIterator != -1)
                        {
                            imgIterator++;
                            if (imgIterator >= Images.Count)
                            {
                                imgIterator = 0;
                            }
                            nextImage = new ImageSrc
                            {
                                Id = Images[imgIterator].Id,
                                GetData = Images[imgIterator].GetData,
                                title = Images[imgIterator].Title,
                                IsLoading = true
                            };
                            await GetImage(nextImage);
                        }
                    }
                    // Forces a full collection after each advance that passed the timing check, so
                    // the slot dropped from the rotation can be reclaimed promptly.
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Mirror of NextImage without a timing rule. The current slot becomes next, previous
        /// becomes current, and the entry before it is loaded into a new previous slot.
        /// </summary>
        async private void PreviousImage()
        {
            if (!CurrentImage.IsLoading)
            {
                secondsCounter = 0;
                if (CurrentImage != null && CurrentImage.Id != previousImage.Id)
                {
                    // Next is replaced only when it holds a different picture, as after
                    // ResetImageSequence at the last index where next is the current slot itself.
                    if (nextImage.Id != CurrentImage.Id)
                    {
                        nextImage = CurrentImage;
                    }

                    CurrentImage = previousImage;
                    CurrentImage.BottomTittleVisibe = profileModel == null || profileModel.ShowPhotoTitleBelow && !String.IsNullOrEmpty(CurrentImage.title);
                    CurrentImage.TopTittleVisibe = profileModel != null && profileModel.ShowPhotoTitleAbove && !String.IsNullOrEmpty(CurrentImage.title);
                    CurrentImage.DisplayedAtTime = CurrentImage.IsLoading ? (DateTime?)null : DateTime.Now;

                    NotifyPropertyChanged("CurrentImage");

                    int imgIterator = Images.FindIndex(img => img.Id == CurrentImage.Id);
                    if (imgIterator != -1)
                    {
                        // Wraps backwards: with 4 images, moving to index 0 prefetches index 3 as
                        // the new previous.
                        imgIterator--;
                        if (imgIterator < 0)
                        {
                            imgIterator = Images.Count - 1;
                        }
                        previousImage = new ImageSrc
                        {
                            Id = Images[imgIterator].Id,
                            title = Images[imgIterator].Title,
                            IsLoading = true,
                            GetData = Images[imgIterator].GetData
                        };
                        await GetImage(previousImage);
                    }
                }
                GC.Collect();
            }
        }
        /// <summary>
        /// Runs on the main thread. If a slideshow with images is running, it flags a restart and
        /// disables navigation, and the image fetch is left to the next TimerElapsed tick, which
        /// sees the flag and reloads the list.
        /// </summary>
        private void srvc_GetProfileCompleted(Task<Profile> task)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => 
            {
                if (Images != null && Images.Count > 0 && isTimerRunning)
                {
                    slideShowRestartInProgress = true;
                    SetNavigatioEnabled(false);
                }
                // On failure the previous profileModel is kept, and the image fetch still
                // proceeds.
                if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
                {
                    profileModel = task.Result;

                    // A zero interval gets the Medium_5S default, written through the profile's
                    // ProfileModel.
                    if (profileModel.PhotoGalleryTransitionInterval == 0)
                    {
                        profileModel.ProfileModel.PhotoGalleryTransitionInterval = JaltaLin.Contracts.ProfileContract.PhotoTransitionInterval.Medium_5S;
                    }
                    NotifyPropertyChanged("IsPhotoTittleAtBottom");
                }
                else
                {
                    var ex = task.Exception;
                }

                // This check runs on the main thread after the flag has been set above.
                if (!slideShowRestartInProgress)
                {
                    GetImages();
                }
            });
        }

        private void GetImages()
        {
            // The overloaded completion handler is chosen by the task's result type.
            if (organizationGallery)
            {
                dbService.GetOrganizationGalleryImagesAsync().ContinueWith(srvc_GetGalleryImagesCompleted);
            }
            else
            {
                dbService.GetGalleryImagesAsync().ContinueWith(srvc_GetGalleryImagesCompleted);
            }
        }

        bool isTimerRunning;
        /// <summary>
        /// Called each second by the transition timer. Once the counter reaches the interval value
        /// (5 ticks for a value of 5), it tries to advance. When current and next are the same
        /// slot, as at the list's end, it restarts from index 0, and with no slots it marks the
        /// timer stopped. During a restart it marks the timer stopped and reloads the list.
        /// isTimerRunning is returned to the timer.
        /// </summary>
        bool TimerElapsed()
        {
            if (!slideShowRestartInProgress)
            {
                secondsCounter++;
                if (navigationEnabled && isTimerRunning)
                {
                    if (secondsCounter >= (int)profileModel.PhotoGalleryTransitionInterval)
                    {
                        // The counter is reset even when NextImage(true) then declines because the
                        // next slot is not ready or the half-interval has not passed.
                        secondsCounter = 0;
                        if (this.CurrentImage != null && this.nextImage != null)
                        {
                            if (this.CurrentImage.Id != nextImage.Id)
                            {
                                NextImage(true);
                            }
                            else
                            {
                                ResetImageSequence(0);
                            }
                        }
                        else
                        {
                            isTimerRunning = false;
                        }

                    }
                }
            }
            else
            {
                isTimerRunning = false;
                GetImages();
            }

            return isTimerRunning;
        }

        /// <summary>
        /// Rebuilds all three slots around index, treating an out-of-range index such as
        /// FindIndex's -1 as 0. Old Sources are cleared first. Next and previous are prepared only
        /// after the current load finishes, and navigation is enabled on the main thread without
        /// waiting.
        /// </summary>
        private void ResetImageSequence(int index)
        {
            var imgIndex = index < 0 || index >= this.Images.Count ? 0 : index;

            if (this.CurrentImage != null)
            {
                this.CurrentImage.Source = null;
            }

            if (this.previousImage != null)
            {
                this.previousImage.Source = null;
            }

            if (this.nextImage != null)
            {
                this.nextImage.Source = null;
            }

            if (this.Images.Count > 0)
            {
                this.CurrentImage = new ImageSrc
                {
                    Id = this.Images[imgIndex].Id,
                    title = this.Images[imgIndex].Title,
                    BottomTittleVisibe = (profileModel == null || profileModel.ShowPhotoTitleBelow && !String.IsNullOrEmpty(this.Images[imgIndex].Title)),
                    TopTittleVisibe = (profileModel != null && profileModel.ShowPhotoTitleAbove && !String.IsNullOrEmpty(this.Images[imgIndex].Title)),
                    IsLoading = true,
                    DisplayedAtTime = null,
                    GetData = this.Images[imgIndex].GetData
                };
                // ContinueWith without options runs this after the current load whatever its
                // outcome, so neighbours and the timer are set up even if it failed.
                GetImage(this.CurrentImage).ContinueWith(
                    r =>
                    {
                        this.CurrentImage.DisplayedAtTime = DateTime.Now;
                        NotifyPropertyChanged("CurrentImage");
                        // Next does not wrap here: at the last index next is the current slot
                        // itself, which makes TimerElapsed call ResetImageSequence(0). For
                        // example, with 3 images starting at index 2, the next tick restarts at
                        // index 0.
                        if (this.Images.Count > imgIndex + 1)
                        {
                            nextImage = new ImageSrc
                            {
                                Id = this.Images[imgIndex + 1].Id,
                                title = this.Images[imgIndex + 1].Title,
                                BottomTittleVisibe = (profileModel == null || profileModel.ShowPhotoTitleBelow && !String.IsNullOrEmpty(this.Images[imgIndex + 1].Title)),
                                TopTittleVisibe = (profileModel != null && profileModel.ShowPhotoTitleAbove && !String.IsNullOrEmpty(this.Images[imgIndex + 1].Title)),
                                IsLoading = true,
                                GetData = this.Images[imgIndex + 1].GetData
                            };
                            GetImage(nextImage).ContinueWith(git => { });
                        }
                        else
                        {
                            nextImage = this.CurrentImage;
                        }

                        if (this.Images.Count > 1)
                        {
                            // Previous wraps: with 3 images and index 0, previous is index 2; a
                            // single image reuses the current slot.
                            var imgEnd = imgIndex;
                            imgEnd--;
                            if (imgEnd < 0)
                            {
                                imgEnd = (this.Images.Count - 1);
                            }
                            previousImage = new ImageSrc
                            {
                                Id = this.Images[imgEnd].Id,
                                title = this.Images[imgEnd].Title,
                                BottomTittleVisibe = (profileModel == null || profileModel.ShowPhotoTitleBelow && !String.IsNullOrEmpty(this.Images[imgEnd].Title)),
                                TopTittleVisibe = (profileModel != null && profileModel.ShowPhotoTitleAbove && !String.IsNullOrEmpty(this.Images[imgEnd].Title)),
                                IsLoading = true,
                                GetData = this.Images[imgEnd].GetData
                            };
                            GetImage(previousImage).ContinueWith(git => { });
                        }
                        else
                        {
                            previousImage = this.CurrentImage;
                        }

                        secondsCounter = 0;

                        // A single image never starts the timer, and the isTimerRunning check
                        // avoids starting it twice.
                        if (this.Images.Count > 1 && !isTimerRunning)
                        {
                            StartTimer();
                        }
                    });
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    SetNavigatioEnabled(true);
                    ImgStatusVisibility = false;
                });
            }
            else
            {
                // Empty list: show the status text, disable navigation and clear the current slot
                // so the view shows no picture.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    ImgStatusVisibility = true;
                    SetNavigatioEnabled(false);
                    if (CurrentImage != null)
                    {
                        CurrentImage.IsLoading = false;
                        CurrentImage.NotifyPropertyChanged("IsLoading");
                        CurrentImage.Source = null;
                        CurrentImage.DisplayedAtTime = null;
                        CurrentImage = null;
                        this.NotifyPropertyChanged("CurrentImage");
                    }
                });
            }
        }

        protected void StartTimer()
        {
            // One-second ticks drive TimerElapsed, whose counter compares against the interval
            // value.
            transitionTimer.StartTimer(TimeSpan.FromSeconds(1), TimerElapsed);
            isTimerRunning = true;
        }

        public void StopTimer()
        {
            // Also stops the screensaver's timer, so ScreenSaver must be assigned before this is
            // called.
            transitionTimer.StopTimer();
            isTimerRunning = false;
            ScreenSaver.StopScreensaverTimer();
        }

        /// <summary>
        /// Both commands' can-execute predicates read navigationEnabled, so each is told to
        /// re-evaluate after the flag changes.
        /// </summary>
        void SetNavigatioEnabled(bool isEnabled)
        {
            navigationEnabled = isEnabled;
            ((Command)PreviousCommand).CanActionInvalid();
            ((Command)NextCommand).CanActionInvalid();
        }

        /// <summary>
        /// Neighbour slots that rotate with CurrentImage; each holds its own loaded Source.
        /// </summary>
        ImageSrc previousImage, nextImage;
        Profile profileModel;
        List<GalleryImage> Images;
        Timer transitionTimer;
        /// <summary>
        /// Ticks since the last advance; reset by NextImage, PreviousImage, ResetImageSequence and
        /// TimerElapsed.
        /// </summary>
        int secondsCounter;
        /// <summary>
        /// slideShowRestartInProgress is set by the profile callback and cleared when a new list is
        /// applied; organizationGallery selects which service call GetImages makes.
        /// </summary>
        bool navigationEnabled, slideShowRestartInProgress, organizationGallery;
    }
}
