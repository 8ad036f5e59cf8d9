using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace DorveRex.Core
{
    /// <summary>
    /// Choice of how many days before an event reminders are shown: one option per Preceding
    /// value, exactly one selected (None at first).
    /// </summary>
    public class ReminderVM : INotifyPropertyChanged
    {
        public IList<ReminderOptionVM> RemindersOptions { get; }

        public ICommand DoneCommand { get; set; }

        public ReminderVM()
        {
            RemindersOptions = Enum.GetValues(typeof(Preceding)).Cast<Preceding>()
                .Select(p => new ReminderOptionVM(p, OptionSelected) { Text = OptionText(p) })
                .ToList();
            SelectItem(Preceding.None);
        }

        public int RemindersCount { get; private set; }

        string _NumberOfAssignedSharedProfies;
        /// <summary>
        /// Warning that the event is shown on other display profiles too; null hides it.
        /// </summary>
        public string NumberOfAssignedSharedProfies
        {
            get { return _NumberOfAssignedSharedProfies; }
            set
            {
                _NumberOfAssignedSharedProfies = value;
                NotifyPropertyChanged(nameof(NumberOfAssignedSharedProfies));
            }
        }

        public void SelectItem(Preceding preceding)
        {
            RemindersOptions.First(o => o.Preceding == preceding).Selected = true;
        }

        /// <summary>
        /// The text of the selected option.
        /// </summary>
        public string GenerateLabel()
        {
            return OptionText((Preceding)RemindersCount);
        }

        void OptionSelected(Preceding preceding)
        {
            foreach (var option in RemindersOptions.Where(o => o.Preceding != preceding && o.Selected))
                option.Selected = false;
            RemindersCount = (int)preceding;
            NotifyPropertyChanged(nameof(RemindersCount));
        }

        static string OptionText(Preceding preceding)
        {
            var days = (int)preceding;
            return days == 0 ? AppResources.None : days + " " + (days == 1 ? AppResources.day : AppResources.days);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
