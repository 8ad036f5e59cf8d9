/*
 * Shows a bound collection of items as square image thumbnails in a flex layout. The constructor
 * works out the thumbnail size from the screen width and column count. Setting Images runs a
 * static handler that adds one Image per item, binding its Source to the item's ImageData and,
 * when the item has an ImageSelectedCommand property, a tap command that receives the item. On
 * appearing, a binding context that implements the refresher interface is asked to refresh its
 * model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class EventImageListPageCompact : ContentPage
    {
        // Using a BindableProperty as the backing store for Images.  This enables animation, styling, binding, etc...
        public static BindableProperty ImagesProperty =
            BindableProperty.Create(
                nameof(Images),
                typeof(IEnumerable<object>),
                typeof(EventImageListPageCompact),
                null,
                propertyChanged: (bindable, oldValue, newValue)=> OnImagesPropertyChanged(bindable, (IEnumerable<object>)oldValue, (IEnumerable<object>)newValue));

        public IEnumerable<object> Images
        {
            get => (IEnumerable<object>)GetValue(ImagesProperty);
            set => SetValue(ImagesProperty, value);
        }

        readonly int imageMargin = 2;

        /// <summary>
        /// Static, so every instance shares the size set by the most recently constructed page, and
        /// the static change handler can read it.
        /// </summary>
        private static double imageSize;

        public EventImageListPageCompact()
        {
            InitializeComponent();

            // three images per row on phone sized screens, four on bigger ones.
            int columns = DorveRex.Core.Configuration.Current.CurrentScreenSize == DorveRex.Core.Configuration.ScreenSize.CompactScreen ? 3 : 4;
            // Margin is subtracted from each column's width, not from the total: a 1080 px screen
            // at density 3 is 360 units, /3 columns = 120, minus 2*2 = 116.
            imageSize = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / columns - imageMargin * (columns - 1);

            if (Device.RuntimePlatform == "iOS")
            {
                Resources = Application.Current.Resources;
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is Core.IModelRefresher refresher)
            {
                refresher.RefreshModel();
            }
        }

        static void OnImagesPropertyChanged(BindableObject bindable, IEnumerable<object> oldValue, IEnumerable<object> newValue)
        {
            var page = bindable as EventImageListPageCompact;
            if (page == null)
            {
                return;
            }
            // Count() walks the sequence once here, and the loop below walks it again.
            if (newValue != null && newValue.Count() > 0)
            {
                try
                {
                    foreach (var imageData in newValue)
                    {
                        var image = new Image { BindingContext = imageData, WidthRequest = imageSize, HeightRequest = imageSize, Margin = new Thickness(2) };
                        image.SetBinding(Image.SourceProperty, new Binding("ImageData"));

                        // Looked up by name through reflection, so any item type with that
                        // property gets a tap handler.
                        var imgTap = imageData.GetType().GetRuntimeProperty("ImageSelectedCommand");
                        if (imgTap != null)
                        {
                            // If the property value isn't an ICommand, the cast throws into the
                            // catch below; images already added stay in the layout.
                            image.GestureRecognizers.Add(new TapGestureRecognizer { Command = (System.Windows.Input.ICommand)imgTap.GetValue(imageData), CommandParameter = imageData });

                        }
                        page.flexLayout.Children.Add(image);
                    }
                }
                catch (Exception)//possibly bad view source
                {
                    page.activityIndicator.IsVisible = false;
                    page.activityIndicator.IsRunning = false;
                }
            }
            else
            {
                page.activityIndicator.IsVisible = false;
                page.activityIndicator.IsRunning = false;
            }
        }
    }
}
