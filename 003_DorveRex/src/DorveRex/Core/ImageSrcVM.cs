/*
 * Holds the bindable state and commands of one image entry. PropertyChanged is raised when Title,
 * Source, SelectionVisible, EditCommandsEnabled, Loading or DeleteEnabled change to a different
 * value. Every such notification also sets Modified to true, so Modified records that some
 * notified property has changed. Changing SelectionVisible runs ImageSelectedCommand with this
 * instance as its parameter, and turning edit commands on asks the delete, cancel and save
 * commands to refresh whether they can execute. The other properties are plain auto-properties
 * that raise nothing and leave Modified alone.
 */
using Cyvimex;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace DorveRex.Core
{
    public class ImageSrcVM : INotifyPropertyChanged
    {
        private string _Title;

        public string Title
        {
            get
            { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    NotifyPropertyChanged(nameof(Title));
                }
            }
        }

        private object _Source;

        public object Source
        {
            get
            { return _Source; }
            set
            {
                // Object inequality here compares references, so assigning a different instance
                // with equal contents still notifies and sets Modified, while assigning the same
                // instance again does nothing.
                if (_Source != value)
                {
                    _Source = value;
                    NotifyPropertyChanged(nameof(Source));
                }
            }
        }

        /// <summary>
        /// This class only ever sets it to true and never clears it; writing it directly raises no
        /// notification.
        /// </summary>
        public bool Modified { get; set; }

        public bool DeletedByUser { get; set; }

        public Guid Id { get; set; }

        public bool Readonly { get; set; }

        public bool Failed { get; set; }

        public long TimeStampUploaded { get; set; }

        public Guid ProfileId { get; set; }

        public System.IO.Stream OrigStream
        {
            get;
            set;
        }


        private bool _SelectionVisible;

        public bool SelectionVisible
        {
            get
            {
                return _SelectionVisible;
            }
            set
            {
                if (_SelectionVisible != value)
                {
                    _SelectionVisible = value;
                    NotifyPropertyChanged(nameof(SelectionVisible));

                    // Runs on both the true and false transitions, after listeners have seen the
                    // new value, and only when the command exists and CanExecute accepts this
                    // instance.
                    if (ImageSelectedCommand != null &&
                        ImageSelectedCommand.CanExecute(this))
                    {
                        ImageSelectedCommand.Execute(this);
                    }
                }
            }
        }

        private bool _EditCommandsEnabled;
        public bool EditCommandsEnabled
        {
            get
            {
                return _EditCommandsEnabled;
            }
            set
            {
                if (_EditCommandsEnabled != value)
                {
                    _EditCommandsEnabled = value;

                    // The refresh happens only when switching to true and all three commands are
                    // set; each must be a Command or the cast throws, and EditCommand is not
                    // refreshed here.
                    if (_EditCommandsEnabled
                        && DeleteCommand != null
                        && SaveImageCommand != null
                        && CancelCommand != null)
                    {
                        ((Command)DeleteCommand).CanActionInvalid();
                        ((Command)CancelCommand).CanActionInvalid();
                        ((Command)SaveImageCommand).CanActionInvalid();
                    }

                    NotifyPropertyChanged(nameof(EditCommandsEnabled));
                }
            }
        }

        private bool _Loading;

        public bool Loading
        {
            get
            {
                return _Loading;
            }
            set
            {
                if (_Loading != value)
                {
                    _Loading = value;
                    NotifyPropertyChanged(nameof(Loading));
                }
            }
        }

        private bool _DeleteEnabled;
        public bool DeleteEnabled
        {
            get
            {
                return _DeleteEnabled;
            }
            set
            {
                if (_DeleteEnabled != value)
                {
                    _DeleteEnabled = value;
                    NotifyPropertyChanged(nameof(DeleteEnabled));
                }
            }
        }

        public ICommand EditCommand
        {
            get;
            set;
        }

        public ICommand CancelCommand
        {
            get;
            set;
        }

        public ICommand SaveImageCommand
        {
            get;
            set;
        }

        public ICommand ImageSelectedCommand
        {
            get;
            set;
        }

        public ICommand DeleteCommand
        {
            get;
            set;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Set before the event is raised, so handlers already see Modified as true, even for
            // display-only changes such as Loading.
            Modified = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
