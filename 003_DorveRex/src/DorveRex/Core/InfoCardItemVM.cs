/*
 * Extends an info card model with display state: an image, a warning icon shown for saved cards
 * whose file is not marked converted, and a command for that warning. Two static helpers classify
 * a card by its file extension or its media-link flags and map that class to an icon file name.
 */
using System;
using DorveRex.Core.LocalModel;
using System.ComponentModel;
namespace DorveRex.Core {
    public class InfoCardItemVM : InfoCardModel, INotifyPropertyChanged {
        private string _Image;
        public string Image {
            get { return _Image; }
            set {
                if (_Image != value) {
                    _Image = value;
                    NotifyPropertyChanged("Image");
                }
            }
        }
        /// <summary>
        /// True only for a card with a non-empty Id whose FileConverted is null or false; for
        /// example, FileConverted true hides the icon. No PropertyChanged is raised for this or
        /// WarningIconFile.
        /// </summary>
        public bool WarningIconVisible => Id != Guid.Empty && (!this.FileConverted.HasValue || (this.FileConverted.HasValue && !this.FileConverted.Value));
        public string WarningIconFile => WarningIconVisible ? "InfoCardWarning.png" : null;
        public InfoCardMimeType Mimetype { get; set; }     
        public Cyvimex.Command WarningCommand { get; set; }
        public InfoCardItemVM() : base() {
        }
        public InfoCardItemVM(InfoCardModel card) : this() {
            ModelHelper.CopySimpleProperties(card, this);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName = "") {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public static InfoCardMimeType GetCardMimeType(InfoCardModel card) {
            var type = InfoCardMimeType.Undefined;
            // A file name containing a dot takes precedence over the media flags. The extension
            // runs from the last dot and is lowercased, so 'Scan.Final.JPG' gives '.jpg' and
            // Image, while 'notes.txt' stays Undefined.
            if (!String.IsNullOrWhiteSpace(card.FileName) && card.FileName.Contains(".")) {
                string extension = card.FileName.Substring(card.FileName.LastIndexOf('.')).ToLower();
                switch (extension) {
                    case ".png":
                    case ".jpeg":
                    case ".jpg":
                        type = InfoCardMimeType.Image;
                        break;
                    case ".pdf":
                        type = InfoCardMimeType.Pdf;
                        break;
                    case ".doc":
                    case ".docx":
                        type = InfoCardMimeType.Word;
                        break;
                }
            } else if (card.ContainsMediaLink.HasValue && card.ContainsMediaLink.Value) {
                // Video link or audio link.
                type = card.Video ? InfoCardMimeType.VideoLink : InfoCardMimeType.AudioLink;
            }
            return type;
        }

        /// <summary>
        /// Undefined and any other unlisted type yield null, so callers must handle a missing icon.
        /// </summary>
        public static string GetImeageResourceForMimeType(InfoCardMimeType type) {
            string image = null;
            switch (type) {
                case InfoCardMimeType.AudioLink:
                    image = "AudioIcon.png";
                    break;
                case InfoCardMimeType.Image:
                    image = "IconPhotos.png";
                    break;
                case InfoCardMimeType.Pdf:
                    image = "PDFIcon.png";
                    break;
                case InfoCardMimeType.Word:
                    image = "WordIcon.png";
                    break;
                case InfoCardMimeType.VideoLink:
                    image = "VideoIcon.png";
                    break;
            }
            return image;
        }
    }
}
