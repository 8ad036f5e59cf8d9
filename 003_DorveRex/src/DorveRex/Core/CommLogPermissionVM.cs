/*
 * Holds one named permission entry for a list view. Selected and Enabled raise PropertyChanged
 * only when their value actually changes. Name and FontSize are plain properties that raise
 * nothing, so a bound view will not see later edits to them.
 */
using System;
using System.ComponentModel;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
namespace DorveRex.Core {
    public class CommLogPermissionVM : INotifyPropertyChanged {
        private bool _Selected;
        private bool _Enabled;
        public string Name { get; set; }
        public float FontSize { get; set; }
        public bool Selected {

            set {
                if (_Selected != value) {
                    _Selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
            get { return _Selected; }

        }
        public bool Enabled {
            get { return _Enabled; }
            set {
                if (_Enabled != value) {
                    _Enabled = value;
                    NotifyPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// Copies the event to a local first, so a handler removed between the null check and the
        /// call cannot cause a null dereference.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) { handler(this, new PropertyChangedEventArgs(propertyName)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
