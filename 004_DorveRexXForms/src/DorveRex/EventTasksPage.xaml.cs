/*
 * Code-behind for a page whose back button and list highlighting work through reflection on bound
 * objects. A back press runs the binding context's CancelCommand if it has one. Tapping a row sets
 * that item's Background property, then clears the other items once an earlier tap has been
 * recorded. When the selection becomes null, every item is cleared and the stored index is reset.
 */
using System;
using System.Reflection;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventTasksPage : ContentPage
    {
        /// <summary>
        /// -1 means no tap is recorded, either before the first tap or after the selection is
        /// cleared.
        /// </summary>
        private int selectedItemIndex = -1;
        
        public EventTasksPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                var command = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                var value = (System.Windows.Input.ICommand)command.GetValue(BindingContext);
                if (value.CanExecute(null))
                {
                    value.Execute(null);                    
                }
                // Returning true stops the default back navigation even when CanExecute is false
                // and nothing runs.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }        

        void tasks_ItemTapped(object sender, ItemTappedEventArgs e)
        {
             var backgroundProperty = e.Item.GetType().GetRuntimeProperty("Background");
            if (backgroundProperty != null)
            {
                // The value is a System.Drawing.Color, so the item's Background property must
                // accept that type.
                backgroundProperty.SetValue(e.Item, System.Drawing.Color.FromArgb(239, 227, 219));
            }

            // On the first tap after a reset, the other items are not cleared; only the tapped
            // item changes.
            if (selectedItemIndex > -1)
            {
                if (sender is ListView listView)
                {
                    foreach (var item in listView.ItemsSource)
                    {
                        // The tapped item is skipped so that it keeps the highlight it just got.
                        if (!item.Equals(e.Item))
                        {
                            backgroundProperty = item.GetType().GetRuntimeProperty("Background");
                            if (backgroundProperty != null)
                            {
                                backgroundProperty.SetValue(item, System.Drawing.Color.Transparent);
                            }
                        }
                    }
                }
            }

            selectedItemIndex = e.ItemIndex;
        }

        void tasks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null SelectedItem means the selection was cleared rather than changed to another
            // item.
            if (e.SelectedItem == null)
            {
                if (sender is ListView listView)
                {
                    foreach (var item in listView.ItemsSource)
                    {
                        var backgroundProperty = item.GetType().GetRuntimeProperty("Background");
                        if (backgroundProperty != null)
                        {
                            backgroundProperty.SetValue(item, System.Drawing.Color.Transparent);
                        }
                    }
                }

                selectedItemIndex = -1;
            }
        }
    }
}
