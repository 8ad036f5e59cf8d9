/*
 * Wraps one StreamItemVM for a player page. The constructor fixes audio or video mode and the
 * listening caption, and RefreshModel pushes the stream's HTML to the view. Both the close command
 * and a JavaScript "ended" media event raise CloseEvent, so the host can dismiss the page either
 * way.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.Types;

namespace DorveRex.Core
{
    class AVStreamVM : INotifyPropertyChanged, IModelRefresher
    {
        public EventHandler CloseEvent;
        protected StreamItemVM avStream;

        public AVStreamVM(StreamItemVM stream)
        {
            avStream = stream;
            // The caption is built only for audio streams; for video it stays null.
            AudioStreamInfo = (!stream.Video) ? string.Format(AppResourcesDisplay.YouAreNowListenning, stream.Name) : null;
            IsAudio = !stream.Video;

            CloseCommand = new Command((p) =>
            {
                CloseEvent?.Invoke(this, EventArgs.Empty);
            });
            // The command parameter must be a JsMediaEventData, otherwise the cast throws.
            JSMediaEventCommand = new Command(p => OnMediaEvent((JsMediaEventData)p));
        }

        public void RefreshModel()
        {
            HtmlSource = avStream.HtmlStream;
            NotifyPropertyChanged(nameof(HtmlSource), true);
            NotifyPropertyChanged("FirstSource", true);
        }

        void OnMediaEvent(JsMediaEventData ev)
        {
            // Only the exact lowercase name "ended" closes the player; every other media event is
            // ignored.
            if("ended" == ev.EventName)
            {
                CloseEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public string DefaultSource
        {
            get
            {
                // Video tries Mp4, then Ogg, then WebM, and audio tries Mp3, then Ogg, skipping
                // blank entries. The last choice is returned even when blank, so a video with no
                // Mp4 or Ogg yields WebM as it is.
                var res = avStream.Video ?
                    (!string.IsNullOrWhiteSpace(avStream.Mp4) ? avStream.Mp4 : (!string.IsNullOrWhiteSpace(avStream.Ogg) ? avStream.Ogg : avStream.WebM))
                    :
                    (!string.IsNullOrWhiteSpace(avStream.Mp3) ? avStream.Mp3 : avStream.Ogg);

                return res;
            }
        }
        public string AudioStreamInfo { get; set; }
        public bool IsAudio { get; set; }
        public ICommand PageLoaded { get; set; }
        public ICommand PageStarted { get; set; }
        public ICommand JSMediaEventCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public string HtmlSource { get; set; }
        protected void NotifyPropertyChanged(string propertyName, bool modelModified = true)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
