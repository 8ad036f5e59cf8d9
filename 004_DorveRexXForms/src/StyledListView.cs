/*
 * Extends ListView, built with the RecycleElement caching strategy, with bindable properties that
 * scroll to an item or group, report through a OneWayToSource binding whether the last item has
 * appeared, and carry an ItemSelectionColor value that this class only stores. ItemAppearing
 * recomputes the last item from ItemsSource on each call, and on iOS the separators are turned off
 * while ItemsSource is null or empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class StyledListView : ListView
    {
        public static readonly BindableProperty ItemSelectionColorProperty =
            BindableProperty.Create(nameof(ItemSelectionColor), typeof(Color), typeof(StyledListView), Color.Transparent);

        public Color ItemSelectionColor
        {
            get => (Color)GetValue(ItemSelectionColorProperty);
            set => SetValue(ItemSelectionColorProperty, value);
        }

        public static readonly BindableProperty ScrollToItemProperty =
            BindableProperty.Create(nameof(ScrollToItem), typeof(object), typeof(StyledListView), null, 
                                    propertyChanged: (bindable, oldValue, newValue) =>
                                    {
                                        ScrollToItemChanged(bindable, oldValue, newValue);
                                    });

        public object ScrollToItem
        {
            get => base.GetValue(ScrollToItemProperty);
            set => base.SetValue(ScrollToItemProperty, value);
        }

        public static readonly BindableProperty ScrollToGroupItemProperty =
            BindableProperty.Create(nameof(ScrollToGroupItem), typeof(object), typeof(StyledListView), null, 
                                    propertyChanged: (bindalbe, oldValue, newValue) =>
                                    {
                                        ScrollToGroupItemChanged(bindalbe, oldValue, newValue);
                                    });

        public object ScrollToGroupItem
        {
            get => base.GetValue(ScrollToGroupItemProperty);
            set => base.SetValue(ScrollToGroupItemProperty, value);
        }

        /// <summary>
        /// OneWayToSource means the control writes this value out to the bound source, and values
        /// set on the source side are not pulled back in.
        /// </summary>
        public static readonly BindableProperty ScrollReachedEndProperty =
            BindableProperty.Create(nameof(ScrollReachedEnd), typeof(bool), typeof(StyledListView), false, BindingMode.OneWayToSource);

        public bool ScrollReachedEnd
        {
            get => (bool)GetValue(ScrollReachedEndProperty);
            set => SetValue(ScrollReachedEndProperty, value);
        }

        public StyledListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            this.PropertyChanged += StyledListView_PropertyChangedhanged;
            this.ItemAppearing += StyledListView_ItemAppearing;
        }

        private void StyledListView_PropertyChangedhanged(object sender, PropertyChangedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (e.PropertyName == ItemsSourceProperty.PropertyName)
                {
                    // A fresh enumerator's first MoveNext tells whether ItemsSource holds at least
                    // one element without counting them; other platforms keep whatever
                    // SeparatorVisibility was set.
                    SeparatorVisibility = ((ItemsSource != null && ItemsSource.GetEnumerator().MoveNext() == true) ? SeparatorVisibility.Default : SeparatorVisibility.None);
                }
            }
        }

        private void StyledListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var lastItem = LastItem(ItemsSource);
            // Both sides are typed object, so == compares references; each appearing item
            // overwrites the flag, so it turns false again when a non-last item appears.
            ScrollReachedEnd = lastItem != null && lastItem == e.Item;
        }

        /// <summary>
        /// Descends through nested sequences to the final leaf, so grouped sources work: for [[a,
        /// b], [c, d]] the outer LastOrDefault gives [c, d], the inner gives d, and d is not a
        /// sequence so it is returned. An empty sequence yields null. A string is not an
        /// IEnumerable&lt;object&gt;, so it is returned whole.
        /// </summary>
        private static object LastItem(object obj)
        {
            var ienumerable = obj as IEnumerable<object>;
            if (ienumerable != null)
            {
                return LastItem(ienumerable.LastOrDefault());
            }
            return obj;
        }

        private static void ScrollToItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var listView = bindable as StyledListView;
            if (listView != null && listView.ItemsSource != null)
            {
                try
                {
                    // A null item is scrolled to with Start and any other item is centred; any
                    // exception from ScrollTo is discarded, so it does not escape the property
                    // setter.
                    if (newvalue == null)
                    {
                        listView.ScrollTo(newvalue, ScrollToPosition.Start, true);
                    }
                    else
                    {
                        listView.ScrollTo(newvalue, ScrollToPosition.Center, true);
                    }
                }
                catch (Exception) { }
            }
        }

        private static void ScrollToGroupItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var listView = bindable as StyledListView;
            // Runs only for grouped lists and a non-null target, which is scrolled to the Start
            // position.
            if (listView != null && listView.ItemsSource != null && listView.IsGroupingEnabled && newvalue != null)
            {
                try
                {
                    listView.ScrollTo(newvalue, ScrollToPosition.Start, true);
                }
                catch (Exception) { }
            }
        }
    }
}
