using System;
using System.ComponentModel;

namespace DorveRex.Core.HelperModels
{
    /// <summary>
    /// One entry of a carer or position list. A null Id is the "no one" entry; separators are not
    /// selectable. Ticking the check box (UserSelected) is passed on to CarerSelected.
    /// </summary>
    public class CarerInfoVM : INotifyPropertyChanged
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsSeparator { get; set; }
        public bool IsOrganizationCarer { get; set; }
        public bool IsCarerPosition { get; set; }
        public bool SingleSelectionMode { get; set; }

        public EventHandler<CarerInfoVM> CarerSelected;

        bool _Selected;
        /// <summary>
        /// Setting this from code does not call CarerSelected.
        /// </summary>
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                if (_Selected != value)
                {
                    _Selected = value;
                    NotifyPropertyChanged(nameof(Selected));
                    NotifyPropertyChanged(nameof(UserSelected));
                }
            }
        }

        /// <summary>
        /// Bound to the check box. The owner decides the final selection in CarerSelected.
        /// </summary>
        public bool UserSelected
        {
            get { return Selected; }
            set
            {
                if (Selected != value)
                {
                    Selected = value;
                    CarerSelected?.Invoke(this, this);
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
