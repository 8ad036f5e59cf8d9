/*
 * Wraps one reminder choice tied to a Preceding value; selecting it reports that value to the
 * handler passed at construction.
 */
using System;
using System.ComponentModel;

namespace DorveRex.Core
{
    public class ReminderOptionVM : INotifyPropertyChanged
    {
        bool _Selected;
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<Preceding> OnSelect;

        public ReminderOptionVM(Preceding preceding, Action<Preceding> onSelect)
        {
            Preceding = preceding;
            OnSelect += onSelect;
        }

        public string Text { get; set; }
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                // There is no equality check, so every set raises change notice. Only setting true
                // calls OnSelect, and it runs before that notice, so setting true twice reports
                // the choice twice.
                _Selected = value;
                if (value)
                    OnSelect?.Invoke(Preceding);
                NotifyPropertyChanged(nameof(Selected));
            }
        }
        public Preceding Preceding { get; private set; }

        protected void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
