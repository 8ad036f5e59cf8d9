/*
 * Event data for a media pick, carrying an error text, a media path, a media stream and a request
 * ID.
 */
using System;
using System.IO;

namespace DorveRex.Core {
    public class MediaPickerArgs : EventArgs {
        #region Constructors

        public MediaPickerArgs () {
        }
        #endregion

        #region Computed Properties
        public string Error {
            get;
            set;
        }

        public string MediaPath {
            get;
            set;
        }

        /// <summary>
        /// The stream is held as given; this class never disposes it.
        /// </summary>
        public Stream MediaStream {
            get;
            set;
        }

        public int RequestID {
            get;
            set;
        }
        #endregion
    }
}
