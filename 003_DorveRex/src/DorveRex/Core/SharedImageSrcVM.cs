/*
 * Carries a shared image's raw and thumbnail streams together with its title and upload timestamp;
 * only Source raises PropertyChanged, so bindings to Title or the streams never see later changes,
 * and no modified flag is kept.
 */
using Cyvimex;
using System.ComponentModel;

namespace DorveRex.Core
{
    public class SharedImageSrcVM : INotifyPropertyChanged
    {
        public System.IO.Stream RawData
        {
            get;
            set;
        } 
        
        public System.IO.Stream ThumbnailData
        {
            get;
            set;
        }

        private object _Source;

        public object Source
        {
            get
            { return _Source; }
            set
            {
                // Compares references, so a new instance always notifies and the same instance
                // never does.
                if (_Source != value)
                {
                    _Source = value;
                    NotifyPropertyChanged(nameof(Source));
                }
            }
        }

        public string Title
        {
            get;
            set;
        }

        public long TimeStampUploaded { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
