/*
 * Observable collection of items labelled with a key, plus display fields for a group date and
 * font size.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorveRex.Core
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;

            foreach (var item in items)
            {
                // Adding through Items skips per-item change notifications while the group is
                // built.
                this.Items.Add(item);
            }
        }

        public K Key { get; private set; }
        public string GroupDate { get; set; }
        public float FontSize { get; set; }
    }
}
