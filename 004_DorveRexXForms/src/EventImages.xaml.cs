/*
 * Rebuilds a wrap-around grid of image tiles each time Images is assigned. Each item becomes a
 * square Grid holding an Image bound to the item's "Image" property, plus a delete button when the
 * item reports a true DeleteVisible.
 */
using DorveRex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Reflection;
using Xamarin.Essentials;

namespace DorveRex.XForms
{
    public partial class EventImages : StackLayout
    {
        public readonly static BindableProperty ToolbarItemsProperty = BindableProperty.Create("ToolbarItems", typeof(IList<ToolbarItem>), typeof(EventImages), null, BindingMode.OneWay);

        public IList<ToolbarItem> ToolbarItems
        {
            get { return (IList<ToolbarItem>)GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }

        public readonly static BindableProperty ImagesProperty = BindableProperty.Create("Images", typeof(IEnumerable<Object>), typeof(EventImages), null, BindingMode.Default,
            null, (bindable, oldValue, newValue) => OnImagesPropertyChanged(bindable, (IEnumerable<object>)oldValue, (IEnumerable<object>)newValue));
        public IEnumerable<object> Images
        {
            get { return (IEnumerable<object>)GetValue(ImagesProperty); }
            set { SetValue(ImagesProperty, value); }
        }

        public EventImages()
        {
            // Each instance starts with its own empty list, so ToolbarItems is not null unless a
            // caller replaces it.
            ToolbarItems = new List<ToolbarItem>();
            InitializeComponent();
        }

        static void OnImagesPropertyChanged(BindableObject bindable, IEnumerable<object> oldValue, IEnumerable<object> newValue)
        {
            var eImages = bindable as EventImages;
            if (eImages != null)
            {
                // The old tiles are cleared on every change, so assigning null or an empty
                // sequence leaves the layout empty.
                eImages.flexLayout.Children.Clear();
                if (newValue != null && (newValue.Count() > 0))
                {
                    // Large screens split the control's own width into thirds. Otherwise, pixel
                    // width over density gives device-independent units. For example, 1080 px at
                    // density 3 gives 360 / 3 - 4 = 116 per tile.
                    double imageSize = Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen ? eImages.Width / 3 : DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 3 - 4;

                    try
                    {
                        foreach (var val in newValue)
                        {
                            Grid mainGrid = new Grid { WidthRequest = imageSize, HeightRequest = imageSize, ColumnSpacing = 2, RowSpacing = 6,
                                BindingContext = val};
                            Image genImage = new Image { BindingContext = val, HeightRequest = imageSize, VerticalOptions = Xamarin.Forms.LayoutOptions.Start };
                            // The path "Image" resolves against val, because val is this Image's
                            // BindingContext.
                            genImage.SetBinding(Image.SourceProperty, "Image");
                            mainGrid.Children.Add(genImage);
                            StyledButton deleteButton = new StyledButton { Text = AppResources.Delete, VerticalOptions = Xamarin.Forms.LayoutOptions.End, HorizontalOptions = LayoutOptions.Center };
                            // DeleteVisible is read by reflection, so items lacking it simply get
                            // no delete button.
                            System.Reflection.PropertyInfo prop = val.GetType().GetRuntimeProperty("DeleteVisible");
                            if (prop != null && (Boolean)prop.GetValue(val))
                            {
                               // The button's command binds to the item's DeleteCommand through
                               // the BindingContext it inherits from mainGrid.
                               deleteButton.SetBinding(Xamarin.Forms.Button.CommandProperty, "DeleteCommand");
                               mainGrid.Children.Add(deleteButton);  
                            }
                            // If any item throws, the empty catch ends the loop quietly, and tiles
                            // added before it stay in place.
                            eImages.flexLayout.Children.Add(mainGrid);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }
    }
}
