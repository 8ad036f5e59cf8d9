/*
 * Backs a searchable string picker: it keeps a full list and a search text, and computes the
 * filtered view on every read. Changing either one also raises change notice for the filtered
 * view, so bound lists refresh. The commands pass cancel and item picks on to the OnCancelled and
 * OnItemSelected events.
 */
using Cyvimex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace DorveRex.Core
{
    public class ItemListSearchVM : System.ComponentModel.INotifyPropertyChanged
    {
        public event Action OnCancelled;
        public event Action<string> OnItemSelected;
        public string PageTitle { get; set; }
        string searchString;
        List<string> itemsList;

        /// <summary>
        /// Chains to the parameterless constructor first, so the commands exist before the title is
        /// set.
        /// </summary>
        public ItemListSearchVM(string pageTitle) : this()
        {
            PageTitle = pageTitle;
        }

        public string SearchString { get => searchString; set { searchString = value; NotifyPropertyChanged(nameof(SearchString)); NotifyPropertyChanged(nameof(FilteredItemsList)); } }
        public List<string> ItemsList { get => itemsList; set { itemsList = value; NotifyPropertyChanged(nameof(ItemsList)); NotifyPropertyChanged(nameof(FilteredItemsList)); } }
        /// <summary>
        /// An empty or null search returns the ItemsList instance itself. Otherwise both sides are
        /// lowercased, so searching "ab" over "Abc" and "xyz" gives a new list holding only "Abc".
        /// </summary>
        public List<string> FilteredItemsList => string.IsNullOrEmpty(SearchString) ? ItemsList : ItemsList.Where(i => i.ToLower().Contains(SearchString.ToLower())).ToList();

        public ICommand CancelCommand { get; set; }
        public ICommand ItemSelectedCommand { get; set; }
        public ICommand SearchCommand { get; set; }


        public ItemListSearchVM()
        {
            CancelCommand = new Command(o => OnCancelled?.Invoke(), o => true);
            ItemSelectedCommand = new Command(o => OnItemSelected?.Invoke((string)o), o => true);
            SearchCommand = new Command(o => NotifyPropertyChanged(nameof(FilteredItemsList)), o => true);
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler != null)
            { handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
        }
    }
}
