/*
 * Turns a profile stream source into a bindable list item that carries selection and image state
 * for the view. The constructor copies properties from the profile stream and then from its
 * StreamSource. It then picks how the stream will be shown: a YouTube value gives a Source URL,
 * and anything else gives an HTML snippet in HtmlStream, so only one of the two is set.
 */
using DorveRex.Core.LocalModel;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace DorveRex.Core
{
    public class StreamItemVM : StreamSourceModel, INotifyPropertyChanged
    {
        /// <summary>
        /// These strings match the standard HTML media element event names for playback end,
        /// metadata load and data load.
        /// </summary>
        public static readonly string MediaStreamEndedEvent = "ended";
        public static readonly string MediaStreamMetaDataLoadedEvent = "loadedmetadata";
        public static readonly string MediaStreamDataLoadedEvent = "loadeddata";

        public EventHandler<bool> OnSelectedChanged;

        public string HtmlStream { get; set; }

        public string Source { get; set; }

        bool _Selected = false;
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                // Only a real change fires OnSelectedChanged with the new value, and that call
                // runs before PropertyChanged.
                if (value != _Selected)
                {
                    _Selected = value;
                    OnSelectedChanged?.Invoke(this, _Selected);
                    NotifyPropertyChanged(nameof(Selected));
                }
            }
        }

        object _Image;
        public object Image
        {
            get { return _Image; }
            set
            {
                // This compares references, so assigning the same object again raises no notice.
                if (_Image != value)
                {
                    _Image = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Image)));
                }
            }
        }

        public ICommand StreamTappedCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public StreamItemVM() { }

        public StreamItemVM(ProfileStreamSourceModel stream)
        {
            ModelHelper.CopySimpleProperties(stream, this);
            ModelHelper.CopySimpleProperties(stream.StreamSource, this);


            if (!string.IsNullOrWhiteSpace(stream.StreamSource.YouTube))//means it is a youtube link
            {
                Source = CreateYouTubeURL(stream.StreamSource.YouTube);
            }
            else //means it is a standard link, hence must be in HTML form
            {
                HtmlStream = CreateHtmlLink(stream.StreamSource.Video, stream.StreamSource.Mp4, stream.StreamSource.Mp3);
            }

        }

        #region Notification Methods

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
