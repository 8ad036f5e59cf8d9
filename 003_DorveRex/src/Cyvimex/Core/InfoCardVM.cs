/*
 * Shows one info card either as a playable media link or as zoomable, pannable page images.
 * RefreshModel fetches the card, and its handler, posted to the main thread, either sets YouTube
 * or HTML media sources or starts fetching page data; that handler passes the stream to SetImage.
 * SetImage cuts the fragment given by currentZoom, xScroll and yScroll from the stream and
 * publishes it as Source. Gesture commands only change those values or currentPage and then call
 * GetImage. GetImage redraws from the kept ImageStream or, after a page change cleared it, fetches
 * the page again, holding PageBusy and disabling page navigation while loading.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using JaltaLin;
using JaltaLin.Contracts;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Types;
using DorveRex.Core.LocalModel;

namespace Cyvimex.Core
{
    public class InfoCardVM : ProfileModuleVM<SingleProfile, IDBSingleProfileService>
    {
        /// <summary>
        /// Invoked with true when a converted card carries a media link, and with false when page
        /// image data arrives, so the view can switch between player and image.
        /// </summary>
        public Action<bool> ShowingMediaPlayableInfoCard;
        private readonly Guid infoCardId;
        private InfoCardModel infoCard;
        private int currentPage = 0;
        /// <summary>
        /// Starts at 0. SetImage lifts it to 1 on the first draw, and the zoom commands keep it
        /// between 1 and MaximumZoom afterwards.
        /// </summary>
        private double currentZoom = 0;
        /// <summary>
        /// Stays 0 unless the card has more than one image file, which keeps the pages label
        /// hidden.
        /// </summary>
        private int pagesCount = 0;
        /// <summary>
        /// Scroll positions run as fractions from 0 to 1 of the part of the page lying outside the
        /// visible clip; 0.5 centres the clip.
        /// </summary>
        private float xScroll = 0.5f;
        private float yScroll = 0.5f;
        /// <summary>
        /// Gates the two page commands. It is cleared while a page loads and set again by SetImage
        /// for multi-page cards.
        /// </summary>
        private bool navigationEnabled;
        private string _Status;
        private bool _PageBusy;
        private object _Source;
        public InfoCardVM(Guid infoCardId, IDBSingleProfileService dbService) : base(dbService)
        {
            this.infoCardId = infoCardId;
            this.PageBusy = false;
            // Page commands can run only while navigationEnabled is set, so a page turn cannot
            // overlap a page load.
            this.NextPageCommand = new Command(p =>
            {
                this.NextPage();
            }, p => this.navigationEnabled);
            this.PreviousPageCommand = new Command(p =>
            {
                this.PreviousPage();
            }, p => this.navigationEnabled);
            this.ZoomInCommand = new Command(p =>
            {
                GesturesParams parm = (GesturesParams)p;
                // Pinch zoom multiplies the zoom by the scale, clamped to 1..MaximumZoom. The
                // scroll then moves by the pan as a fraction of the control, plus half the growth,
                // divided by the new zoom. Example: zoom 1, scale 2 and no pan give zoom 2 and
                // xScroll 0.5 - 0.5/2 = 0.25.
                if (this.currentZoom < this.MaximumZoom)
                {
                    this.currentZoom = this.Clamp(this.currentZoom * parm.Scale, 1.0, this.MaximumZoom);
                    this.xScroll -= (float)((parm.TranslationX / this.ControlWidth + (parm.Scale - 1) * 0.5) / this.currentZoom);
                    this.yScroll -= (float)((parm.TranslationY / this.ControlHeight + (parm.Scale - 1) * 0.5) / this.currentZoom);
                    this.xScroll = this.Clamp(this.xScroll, 0, 1);
                    this.yScroll = this.Clamp(this.yScroll, 0, 1);
                    this.GetImage();
                }
            });
            this.ZoomOutCommand = new Command(p =>
            {
                GesturesParams parm = (GesturesParams)p;
                // Runs when zoomed in, or when the pinch grows at zoom 1, and uses the same update
                // as ZoomInCommand. A shrinking pinch at zoom 1 does nothing.
                if (this.currentZoom > 1.0 || parm.Scale > 1.0)
                {
                    this.currentZoom = this.Clamp(this.currentZoom * parm.Scale, 1.0, this.MaximumZoom);
                    this.xScroll -= (float)((parm.TranslationX / this.ControlWidth + (parm.Scale - 1) * 0.5) / this.currentZoom);
                    this.yScroll -= (float)((parm.TranslationY / this.ControlHeight + (parm.Scale - 1) * 0.5) / this.currentZoom);
                    this.xScroll = this.Clamp(this.xScroll, 0, 1);
                    this.yScroll = this.Clamp(this.yScroll, 0, 1);
                    this.GetImage();
                }
            });
            this.RightCommand = new Command(p =>
            {
                GesturesParams parm = (GesturesParams)p;
                // Horizontal pan applies only when zoomed in; the translation becomes a scroll
                // fraction by dividing by control width and zoom. For example, a -100 pixel drag
                // on a 400 wide control at zoom 2 adds 0.125.
                if (this.currentZoom > 1.0 && this.xScroll < 1)
                {
                    this.xScroll += (float)(-parm.TranslationX / this.ControlWidth / this.currentZoom);
                    this.xScroll = this.Clamp(this.xScroll, 0, 1);
                    this.GetImage();
                }
            });
            this.LeftCommand = new Command(p =>
            {
                GesturesParams parm = (GesturesParams)p;
                if (this.currentZoom > 1.0 && this.xScroll > 0)
                {
                    this.xScroll -= (float)(parm.TranslationX / this.ControlWidth / this.currentZoom);
                    this.xScroll = this.Clamp(this.xScroll, 0, 1);
                    this.GetImage();
                }
            });
            this.DownCommand = new Command(p =>
            {
                GesturesParams parm = (GesturesParams)p;
                // At zoom 1 or below, including the initial 0, a vertical swipe turns the page
                // instead of panning.
                if (this.currentZoom <= 1.0)
                {
                    this.NextPage();
                }
                else if (this.yScroll < 1)
                {
                    this.yScroll += (float)(-parm.TranslationY / this.ControlHeight / this.currentZoom);
                    this.yScroll = this.Clamp(this.yScroll, 0, 1);
                    this.GetImage();
                }
            });
            this.UpCommand = new Command(p =>
            {
                GesturesParams parm = (GesturesParams)p;
                if (this.currentZoom <= 1.0)
                {
                    this.PreviousPage();
                }
                else if (this.yScroll > 0)
                {
                    this.yScroll -= (float)(parm.TranslationY / this.ControlHeight / this.currentZoom);
                    this.yScroll = this.Clamp(this.yScroll, 0, 1);
                    this.GetImage();
                }
            });
            this.DoubleTapCommand = new Command(p =>
            {
                // Double tap toggles the zoom. From 1 up to, but not including, 2 it zooms to 2
                // (or MaximumZoom if lower) and keeps the scroll. Any other zoom, including the
                // initial 0, resets to 1 and recentres.
                if (this.currentZoom >= 1.0 && this.currentZoom < 2.0)
                {
                    this.currentZoom = this.Clamp(2.0, 1.0, this.MaximumZoom);
                    this.GetImage();
                }
                else if (this.currentZoom != 1.0)
                {
                    this.currentZoom = 1.0;
                    this.xScroll = 0.5f;
                    this.yScroll = 0.5f;
                    this.GetImage();
                }
            });

            // The only media event acted on is the end of the stream, which raises
            // ReturnToCalendarScreen.
            this.JSMediaEventCommand = new Command(p=> 
            {
                OnMediaEvent((JsMediaEventData)p);
            });
            this.ImageStatus = AppResourcesDisplay.Loading;
            this.ImgStatusVisibility = true;
            this.MaximumZoom = 4.0;
        }
        /// <summary>
        /// Redraws the current page from the kept stream at the current zoom and scroll, but only
        /// when nothing is loading, the card is an image and the view is zoomed in. The returned
        /// task is not awaited.
        /// </summary>
        internal void RefreshImagePosition()
        {
            if(!this.PageBusy && this.isImage && this.ImageStream != null && this.currentZoom > 1.0)
            {
                this.SetImage(this.ImageStream).ContinueWith(t => { });
            }
        }

        /// <summary>
        /// PageBusy stays set until one of the completion handlers or SetImage clears it.
        /// </summary>
        public override void RefreshModel()
        {
            this.Status = AppResourcesDisplay.Loading;
            this.PageBusy = true;
            this.dbService.GetInfoCardAsync(this.infoCardId).ContinueWith(this.srvc_GetInfoCardCompleted);
        }
        private void srvc_GetInfoCardCompleted(Task<InfoCardModel> task)
        {
            // The service continuation may run off the UI thread, so every property change here is
            // posted to the main thread.
            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    this.Status = task.Exception?.Message;
                    this.ImgStatusVisibility = true;
                    this.ImageStatus = AppResourcesDisplay.NetworkError;
                    this.PageBusy = false;
                }
                else if (task.Result == null)
                {
                    // A missing card goes through the image handler with a null stream, which
                    // shows the not-found status and clears PageBusy.
                    this.srvc_GetImageCompleted(Task<Stream>.FromResult((Stream)null));
                }
                else
                {
                    this.infoCard = task.Result;
                    this.IsMediaLink = InfoCardModel.HasValidMediaLink(this.infoCard);
                    if (this.IsMediaLink.HasValue && this.IsMediaLink.Value)
                    {
                        if(!string.IsNullOrWhiteSpace(this.infoCard.YouTube))
                        {
                            this.Source = StreamSourceModel.CreateYouTubeURL(this.infoCard.YouTube);
                        }
                        else
                        {
                            this.HtmlSource = StreamSourceModel.CreateHtmlLink(this.infoCard.Video, this.infoCard.Mp4, this.infoCard.Mp3);    
                        }
                    }
                    else 
                    {
                        this.HtmlSource = null;
                    }
                    // When FileConverted is not true, the not-found status is shown even if a
                    // media source was set just above.
                    if (!this.infoCard.FileConverted.HasValue || !this.infoCard.FileConverted.Value)
                    {
                        this.srvc_GetImageCompleted(Task<Stream>.FromResult((Stream)null));
                    }
                    else if(!this.IsMediaLink.HasValue || !(this.IsMediaLink.Value))
                    {
                        if (this.infoCard.HasImageVersion)
                        {
                            // Cards with an image version load page 0. pagesCount is set only for
                            // more than one file, so single-image cards show no page label.
                            if(this.infoCard.ImageVersionFilesCount > 1)
                            {
                                this.pagesCount = this.infoCard.ImageVersionFilesCount;
                            }
                            this.dbService.GetInfoCardDataAsync(infoCardId, 0).ContinueWith(this.srvc_GetImageCompleted);
                        }
                        else
                        {
                            this.dbService.GetInfoCardDataAsync(this.infoCardId).ContinueWith(this.srvc_GetImageCompleted);
                        }
                    }
                    else
                    {
                        // Converted cards with a media link fetch no image data; the view is told
                        // that a playable card is shown.
                        this.ShowingMediaPlayableInfoCard?.Invoke(true);
                    }

                    this.NotifyPropertyChanged(nameof(this.Title), true);
                    this.NotifyPropertyChanged(nameof(this.IsMediaLink), true);
                    this.NotifyPropertyChanged(nameof(this.HtmlSource), true);
                    this.NotifyPropertyChanged(nameof(this.Source), true);
                }
                this.NotifyPropertyChanged(nameof(this.Pages), true);

                this.NotifyPropertyChanged(nameof(this.PagesLabelVisible), true);
            });
        }
        private void srvc_GetImageCompleted(Task<Stream> task)
        {
            Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
            {
                // A faulted or cancelled fetch shows the network error and puts the exception
                // message in Status. A null or zero-length stream shows the not-found message
                // instead.
                if (task.Status != TaskStatus.RanToCompletion || task.Result == null || task.Result.Length == 0)
                {
                    if (task.Status != TaskStatus.RanToCompletion)
                    {
                        this.Status = task.Exception?.Message;
                        this.ImageStatus = AppResourcesDisplay.NetworkError;
                    }
                    else if (task.Result == null || task.Result.Length == 0)
                    {
                        this.ImageStatus = AppResources.Error404Message;
                    }
                    this.ImgStatusVisibility = true;
                    this.NotifyPropertyChanged(nameof(this.ImageStatus), true);
                    this.NotifyPropertyChanged(nameof(this.ImgStatusVisibility), true);
                    this.PageBusy = false;
                }
                else
                {
                    this.ShowingMediaPlayableInfoCard?.Invoke(false);
                    await this.SetImage(task.Result);
                }
            });
        }

        #region
        private async Task SetImage(Stream stream) 
        {

            this.ImgStatusVisibility = false;
            // The stream is kept as ImageStream so later zooms and pans redraw without refetching.
            // Its position is reset because earlier reads may have moved it.
            stream.Position = 0;
            this.ImageStream = stream;
            try
            {
                // Until the view reports its size, an 800 by 600 target is assumed.
                float destWidth = ControlWidth > 0 ? ControlWidth : 800;
                float destHeight = ControlHeight > 0 ? ControlHeight : 600;

                Size size = await ImageUtility.GlobalInstance.GetImageSize(this.ImageStream);
                
                float ratioW = destWidth / (float)size.Width;
                float ratioH = destHeight / (float)size.Height;
                float lowerRatio = Math.Min(ratioW, ratioH);

                if (this.currentZoom < 1.0)
                {
                    this.currentZoom = 1;
                }

                // The clip is the control size converted to image pixels at the fit ratio, divided
                // by zoom and capped to the image. For a 1000×2000 image in a 400×400 control,
                // lowerRatio is 0.2. At zoom 1 the clip is 2000×2000, capped to 1000×2000 (the
                // whole image); at zoom 2 it is 1000×1000.
                int clipWidth = (int)((size.Width * ratioW / lowerRatio) / this.currentZoom);
                int clipHeight = (int)((size.Height * ratioH / lowerRatio) / this.currentZoom);
                if (clipWidth > size.Width)
                {
                    clipWidth = size.Width;
                }
                if (clipHeight > size.Height)
                {
                    clipHeight = size.Height;
                }

                // The offsets place the clip within the leftover range by the scroll fractions. In
                // the example at zoom 2, yScroll 0.5 gives yoffset 500, and xoffset is 0 because
                // nothing is left over horizontally.
                int scrollableX = (int)(size.Width - clipWidth);
                int scrollableY = (int)(size.Height - clipHeight);
                int xoffset = (int)(xScroll * scrollableX);
                int yoffset = (int)(yScroll * scrollableY);

                // Reset again because reading the image size advanced the stream.
                this.ImageStream.Position = 0;

                var imageFragmentStream = await ImageUtility.GlobalInstance.GetImageFragment(this.ImageStream, xoffset, yoffset, clipWidth, clipHeight, (int)destWidth);

                if (imageFragmentStream != null)
                {
                    // When the utility returns the kept stream itself, Source gets
                    // FileStorage.CopyStream of it instead of ImageStream.
                    var streamSource = imageFragmentStream != this.ImageStream ? imageFragmentStream : FileStorage.CopyStream(this.ImageStream);

                    streamSource.Position = 0;
                    this.Source = ImageUtility.GlobalInstance.ImageSourceFromStream(() => streamSource);
                }
            }
            catch (Exception e)
            {
                // Errors while cutting the fragment are caught and the previous Source stays; the
                // steps below still run, so PageBusy is cleared.
                string m = e.Message;
            }
            // Page commands are re-enabled only for multi-page cards, matching the disabling done
            // in GetImage.
            if(this.infoCard.ImageVersionFilesCount > 1)
            {
                this.SetNavigatioEnabled(true);
            }
            this.NotifyPropertyChanged(nameof(this.ImgStatusVisibility), true);
            this.PageBusy = false;
        }
        private void OnMediaEvent(JsMediaEventData ev)
        {
            if (ev.EventName == StreamItemVM.MediaStreamEndedEvent)
                ReturnToCalendarScreen?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Properties
        public string Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                if (this._Status != value)
                {
                    this._Status = value;
                    this.NotifyPropertyChanged("Status", true);
                }
            }
        }
        public bool PageBusy
        {
            get
            {
                return this._PageBusy;
            }
            set
            {
                if (this._PageBusy != value)
                {
                    this._PageBusy = value;
                    this.NotifyPropertyChanged(nameof(this.PageBusy), true);
                }
            }
        }
        public double MaximumZoom { get; set; }
        public bool ImgStatusVisibility { get; set; }
        public string ImageStatus { get; set; }
        public bool AllowZoom => true;
        public int ControlWidth { get; set; }
        public int ControlHeight { get; set; }
        public Guid Id { get; set; }
        public bool Failed { get; set; }
        public string Title => this.infoCard?.Title;
        public bool TopTittleVisibe => false;
        public bool BottomTittleVisibe => true;
        public Stream ImageStream { get; private set; }
        public bool? IsMediaLink { get; private set; }
        public string HtmlSource { get; private set; }
        public string UrlLink { get; private set; }
        /// <summary>
        /// Notifies only on a new reference; GetImage sets it to null to clear the old page before
        /// a fetch.
        /// </summary>
        public object Source
        {
            get
            {
                return this._Source;
            }
            set
            {
                if (this._Source != value)
                {
                    this._Source = value;
                    this.NotifyPropertyChanged(nameof(this.Source), true);
                }
            }
        }
        /// <summary>
        /// One-based display: currentPage 0 of 3 pages reads "1", the localised "of", then "3".
        /// </summary>
        public string Pages => (this.currentPage + 1) + " " + AppResources.of + " " + this.pagesCount;
        public bool PagesLabelVisible => this.pagesCount > 0;
        public ICommand NextPageCommand { get; set; }
        public ICommand PreviousPageCommand { get; set; }
        public ICommand ZoomInCommand { get; set; }
        public ICommand ZoomOutCommand { get; set; }
        public ICommand RightCommand { get; set; }
        public ICommand LeftCommand { get; set; }
        public ICommand UpCommand { get; set; }
        public ICommand DownCommand { get; set; }
        public ICommand DoubleTapCommand { get; set; }
        public ICommand JSMediaEventCommand {get;set;}
        #endregion
        private bool isImage
        {
            // A card counts as an image when an image version exists or its file name does not end
            // in .pdf, compared in lower case. Non-image cards get no page or zoom drawing.
            get { return this.infoCard.HasImageVersion || !this.infoCard.FileName.ToLower().EndsWith(".pdf"); }
        }

        private void GetImage()
        {
            if(this.isImage)
            {
                // Navigation is disabled and PageBusy set before drawing; SetImage clears PageBusy
                // and re-enables navigation for multi-page cards.
                this.SetNavigatioEnabled(false);
                this.PageBusy = true;
                // A kept stream means only zoom or scroll changed. A null stream means a page
                // change cleared it, so page currentPage is fetched.
                if (this.ImageStream != null)
                {
                    this.SetImage(this.ImageStream).ContinueWith(t => { });
                }
                else
                {
                    this.Source = null;
                    this.dbService.GetInfoCardDataAsync(this.infoCardId, this.currentPage).ContinueWith(this.srvc_GetImageCompleted);
                }
            }
            else
            {
                this.Source = null;
            }
            
            this.NotifyPropertyChanged(nameof(this.Pages), true);
        }
        private void NextPage()
        {
            // Stops at the last page, and with pagesCount 0 nothing happens. Clearing ImageStream
            // makes GetImage fetch the new page.
            if (this.isImage && this.currentPage < this.pagesCount - 1)
            {
                this.ImageStream = null;
                this.currentPage++;
                this.GetImage();
            }
        }
        private void PreviousPage()
        {
            if (this.isImage)
            {
                if (this.currentPage > 0)
                {
                    this.currentPage--;
                    if (this.pagesCount > 0)
                    {
                        this.ImageStream = null;
                        this.GetImage();
                    }
                }
            }
        }
        /// <summary>
        /// Updates the flag that the page commands check and makes both commands re-evaluate
        /// whether they can run.
        /// </summary>
        private void SetNavigatioEnabled(bool isEnabled)
        {
            this.navigationEnabled = isEnabled;
            ((Command)this.PreviousPageCommand).CanActionInvalid();
            ((Command)this.NextPageCommand).CanActionInvalid();
        }
        /// <summary>
        /// Returns min or max when val falls outside them, using CompareTo. It is used both for
        /// zoom as double and for scroll as float.
        /// </summary>
        private T Clamp<T>(T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }

}
