using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Base of the edit screens: holds the data service, the save and cancel commands and the
    /// Modified flag. A property change made on the screen (isLocal) marks the model as modified.
    /// </summary>
    public abstract class EditViewModel<T> : INotifyPropertyChanged where T : IDBUserService
    {
        protected T dbService;

        /// <summary>
        /// Occurs once the model was stored.
        /// </summary>
        public event EventHandler SaveCompleted;

        public EventHandler<ShowInfoDialogEventArgs> ShowInfoDialog;

        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Set by the view controller, which closes the screen.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        public EditViewModel(T dbService)
        {
            this.dbService = dbService;
            SaveCommand = new Command(p => Save(), p => CanSave());
        }

        bool _Modified;
        public bool Modified
        {
            get { return _Modified; }
            set
            {
                if (_Modified != value)
                {
                    _Modified = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Modified)));
                }
            }
        }

        string _Status;
        public virtual string Status
        {
            get { return _Status; }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged(nameof(Status), false);
                }
            }
        }

        bool _PageBusy;
        public virtual bool PageBusy
        {
            get { return _PageBusy; }
            set
            {
                if (_PageBusy != value)
                {
                    _PageBusy = value;
                    NotifyPropertyChanged(nameof(PageBusy), false);
                }
            }
        }

        /// <summary>
        /// A model with nothing of its own to store only reports the save as done.
        /// </summary>
        protected virtual void Save()
        {
            OnSave();
        }

        protected virtual bool CanSave()
        {
            return Modified && !PageBusy;
        }

        /// <summary>
        /// Called by the derived model when the data service has stored the model.
        /// </summary>
        protected void OnSave()
        {
            Modified = false;
            SaveCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// isLocal: the change was made on this screen, so the model counts as modified.
        /// alsoFullUpdate: the save command's state is checked again as well.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "", bool isLocal = true, bool alsoFullUpdate = false)
        {
            if (isLocal)
                Modified = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (alsoFullUpdate)
                (SaveCommand as Command)?.CanActionInvalid();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
