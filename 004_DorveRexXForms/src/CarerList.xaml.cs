/*
 * Holds a per-instance list of toolbar items in a bindable property so a hosting page can read or
 * bind them. On compact screens it adds one icon-only item whose command is bound by name to
 * MoreToolbarCommand. It also declares Appearing, Disappearing and Closing events.
 */
using DorveRex.Core.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarerList : StackLayout
    {
        /// <summary>
        /// The default value is null, so the constructor gives each instance its own list.
        /// </summary>
        public static BindableProperty ToolbarItemsProperty =
            BindableProperty.Create(propertyName: "ToolbarItems"
                    , returnType: typeof(IList<ToolbarItem>)
                    , declaringType: typeof(CarerList)
                    , defaultValue: default(IList<ToolbarItem>)
                    , defaultBindingMode: BindingMode.OneWay);

        public CarerList()
        {
            // Set before InitializeComponent and the screen-size check so that ToolbarItems is not
            // null when the compact-screen item is added.
            ToolbarItems = new List<ToolbarItem>();
            InitializeComponent();

            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                var toolBarMore = new ToolbarItem
                {
                    Text = "",
                    IconImageSource = ImageSource.FromFile("toolbar_more"),
                    Order = ToolbarItemOrder.Primary
                };
                // Bound by property name, so the command comes from the item's binding context; no
                // command is assigned here directly.
                toolBarMore.SetBinding(MenuItem.CommandProperty, "MoreToolbarCommand");
                ToolbarItems.Add(toolBarMore);
            }
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler Closing;

        public IList<ToolbarItem> ToolbarItems
        {
            get => (IList<ToolbarItem>)GetValue(ToolbarItemsProperty);
            set => SetValue(ToolbarItemsProperty, value);
        }

    }
}
