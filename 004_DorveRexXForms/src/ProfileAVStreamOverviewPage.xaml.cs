/*
 * Shows a grid of thumbnails for the AVStreams collection of whatever object is the page's binding
 * context, at most three per row. The context is read by reflection, so any type with an AVStreams
 * property holding an IEnumerable<object> works, whatever its declared interface. The grid is
 * rebuilt when the binding context is set and again each time that context reports an AVStreams
 * change. Each thumbnail is bound to its own item.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using System.ComponentModel;
using System.Reflection;
using UsingResxLocalization;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileAVStreamOverviewPage : NotifyContentPage
    {
        static readonly int maxCarersInRow = 3;

        bool reduceSingleRowSize = false;

        public ProfileAVStreamOverviewPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            reduceSingleRowSize = DeviceDisplay.Create().isTablet();

            CalendarBtn.Source = ImageSource.FromResource(
                "DorveRex.XForms.Images.ModulesButtonDisplay.png");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so a context that can refresh itself gets the chance to
            // reload before the user sees it.
            if (BindingContext is IModelRefresher modelRefresher)
                modelRefresher.RefreshModel();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                if (BindingContext is INotifyPropertyChanged npc)
                {
                    // Other property notifications are ignored; only AVStreams rebuilds the grid.
                    npc.PropertyChanged += (sender, ev) =>
                        {
                            if (ev.PropertyName == "AVStreams")
                                AVStreamsChanged();
                        };
                }

                // Builds the grid once right away, so a new context is shown without waiting for a
                // change notification.
                AVStreamsChanged();
            }
        }

        void AVStreamsChanged()
        {
            if (BindingContext != null &&
                BindingContext.GetType()
                    .GetRuntimeProperty("AVStreams") != null)
            {
                var propertyInfo =
                    BindingContext.GetType()
                        .GetRuntimeProperty("AVStreams");

                // A null value or one that is not an IEnumerable<object> leaves the current grid
                // as it is.
                if (propertyInfo.GetValue(BindingContext) is IEnumerable<object>
                    avStreams)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            StreamsGrid.Children.Clear();
                            int row = 0;

                            int column = 0;

                            foreach (var avStream in avStreams)
                            {
                                createAndAddAVStreamView(avStream, row, column);

                                column += 1;
                                // Caps the grid at six thumbnails: items 1–3 fill row 0 and items
                                // 4–6 fill row 1. After the sixth item the row becomes 2 and the
                                // loop stops.
                                if (column == maxCarersInRow)
                                {
                                    row += 1;
                                    column = 0;
                                    if (row >= 2)
                                        break;
                                }
                            }
                        });
                }
            }
        }

        void createAndAddAVStreamView(object binding, int row, int column)
        {
            var carerView = new ProfileAVStreamThumbnail();

            var imagePropertyInfo = binding.GetType().GetRuntimeProperty("Image");
            if (imagePropertyInfo != null)
            {
                // Fills in a default picture by writing it back into the item itself, so the model
                // object is changed, not just the view.
                if (imagePropertyInfo.GetValue(binding) == null)
                {
                    imagePropertyInfo.SetValue(binding, ImageSource.FromResource(
                        "DorveRex.XForms.Images.ModulesAVStream.png"));
                }
            }

            carerView.BindingContext = binding;

            Grid.SetRow(carerView, row);
            Grid.SetColumn(carerView, column);

            StreamsGrid.Children.Add(carerView);
        }
    }
}
