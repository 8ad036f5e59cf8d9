/*
 * Wraps a profile's game record as a bindable list item, copying the model's values in and turning
 * the game's Code into something a web view can show. A Code that is a URL is embedded as an
 * iframe in a generated HTML page with a loading spinner and full-cover styling; any other Code is
 * used as raw HTML. Selection changes are reported both through the OnSelectedChanged delegate and
 * through PropertyChanged.
 */
using DorveRex.Core.LocalModel;
using System;
using JaltaLin.Contracts;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.AppCenter.Analytics;

namespace DorveRex.Core
{
    public class GameItemVM : GameModel, INotifyPropertyChanged
    {
        // This should be used instead of HtmlSource if the Code property is a URL.
        public string Source { get; set; }

        // This should be used instead of Source if the Code property is not a URL (is raw data).
        public string HtmlSource { get; set; }

        private bool _Selected;
        public bool Selected
        {
            get => _Selected;
            set
            {
                if (value != _Selected)
                {
                    _Selected = value;
                    // The OnSelectedChanged callback runs before PropertyChanged, so its handler
                    // already sees the new value while bound views have not yet been told.
                    OnSelectedChanged?.Invoke(this, _Selected);
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        private object _Image;
        public object Image
        {
            get => _Image;
            set
            {
                // For object this is a reference comparison, so assigning an equal but distinct
                // instance still raises a notification.
                if (_Image != value)
                {
                    _Image = value;
                    if (PropertyChanged != null)
                    {
                        NotifyPropertyChanged("Image");
                    }
                }
            }
        }

        public EventHandler<bool> OnSelectedChanged;

        public ICommand GameTappedCommand { get; set; }

        public GameItemVM()
            : base()
        { }

        public GameItemVM(ProfileGameModel game)
        {
            ModelHelper.CopySimpleProperties(game, this);
            ModelHelper.CopySimpleProperties(game.Game, this);

            this.HtmlSource = this.GameCodeStartsWithHttp(game.Game.Code) ? null : game.Game.Code;
            this.Source = this.GameCodeStartsWithHttp(game.Game.Code) ? game.Game.Code : null;
            if (this.Source != null)
            {
                // It's a video. We do things a little differently.
                this.HtmlSource = $@"
                <html>
                    <style>{css}
                    </style>
                    <meta name='viewport' content='width=device-width, initial-scale=1, minimum-scale=1.0'>
                    <body>
                        <div style='position: fixed; top: 0; right: 0; bottom: 0; left: 0; overflow: hidden; z-index: -100;'>
                        <div id ='loading' style='position:fixed;left:50%;top:50%;transform: translate(-50%, -50%);'>
                            <div class='lds-default'><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>
                        </div>
                        <iframe frameborder='0' allow='encrypted-media' autoplay='1' allowfullscreen class='playable'
                           + src='{this.Source}'>
                        <iframe></div>
                    <body>
                    </body>
                </html>
            ";
                // Clearing Source means every object built by this constructor ends with Source
                // null and the content to display in HtmlSource.
                this.Source = null;
            }
        }

        private bool GameCodeStartsWithHttp(string code) => !string.IsNullOrWhiteSpace(code) && code.Trim().StartsWith("http");

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) { handler(this, new PropertyChangedEventArgs(propertyName)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Inserted into the generated page's style block; it centres the iframe and stretches it
        /// to at least the full viewport.
        /// </summary>
        static readonly string css =
@"
.playable {
  position: absolute; top: 50%; left: 50%; width: auto; height: auto; min-width: 100%; min-height: 100%; transform: translate(-50%, -50%);
            -webkit-transform: translate(-50%, -50%); -moz-transform: translate(-50%, -50%); -ms-transform: translate(-50%, -50%);
}
";
    }
}
