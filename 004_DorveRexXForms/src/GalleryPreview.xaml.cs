/*
 * Serves as a StackLayout-based view that carries a bindable list of toolbar items and handles
 * list taps by running an edit command found on the tapped item itself. Items without such a
 * command are left alone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    //Displays photo counters, list of images and actions
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPreview : StackLayout
    {
        public GalleryPreview()
        {
            // The property's default is null, so each instance gets its own empty list here.
            ToolbarItems = new List<ToolbarItem>();
            InitializeComponent();
        }

        public IList<ToolbarItem> ToolbarItems
        {
            get { return (IList<ToolbarItem>) GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }
        public static BindableProperty ToolbarItemsProperty =
            BindableProperty.Create("ToolbarItems",
                typeof(IList<ToolbarItem>),
                typeof(GalleryPreview),
                null, BindingMode.OneWay);
        
        
        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
            if (item != null)
            {
                //Find a command in cell view-model item
                PropertyInfo commandProperty = item.GetType().GetRuntimeProperty("EditCommand");
                // The property is looked up by name on the item's runtime type, so any item class
                // exposing EditCommand works.
                if (commandProperty != null)
                {
                    ICommand cmd = (ICommand)commandProperty.GetValue(item);
                    // The tapped item is the parameter for both CanExecute and Execute.
                    if (cmd.CanExecute(e.Item))
                    {
                        cmd.Execute(e.Item);
                    }
                }
            }

            // Disable tap selection
            if (sender is ListView lv) lv.SelectedItem = null;
        }
    }
}
