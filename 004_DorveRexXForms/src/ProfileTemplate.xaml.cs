/*
 * Drives a list cell's arrow, expand action and selection colour from whatever object is bound to
 * it, reading its members by reflection instead of through a known type. The bound object is
 * expected to expose Expanded, Colapsed and SelectionColor properties and an Expand(bool) method.
 * The arrow is set when the context changes, and again on each expand click before Expand is
 * called.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class ProfileTemplate : ViewCell
    {
        public ProfileTemplate()
        {
            InitializeComponent();

            // Only phones on iOS get the smaller licence font; tablets and other platforms keep
            // the XAML size.
            if ((Device.RuntimePlatform == "iOS") && !DeviceDisplay.GlobalInstance.isTablet())
            {
                LicenceLabel.FontSize = Device.GetNamedSize(NamedSize.Small, LicenceLabel);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var props = GetExpandproperties();

            if (props.Expanded.HasValue && props.Colapsed.HasValue)
            {
                // Colapsed true gives 270 degrees; false gives 0.
                UpArrowImage.Rotation = props.Colapsed == true ? 270 : 0;
            }

            if (BindingContext is INotifyPropertyChanged propchange)
            {
                propchange.PropertyChanged += (s, ea) =>
                {
                    // The colour is re-read on any property change, not only SelectionColor;
                    // non-Color values are ignored.
                    var prop1 = BindingContext.GetType().GetRuntimeProperty("SelectionColor");
                    var newObj = prop1.GetValue(BindingContext);
                    if (newObj is Color newColor)
                    {
                        SelectionGrid.BackgroundColor = newColor;
                    }
                };
            }
        }

        private void OnExpandClicked(object sender, EventArgs e)
        {
            if (BindingContext != null)
            {
                var m1 = BindingContext.GetType().GetRuntimeMethod("Expand", new[] {typeof(bool)});

                var props = GetExpandproperties();

                if (props.Expanded.HasValue && props.Colapsed.HasValue)
                {
                    // The arrow is set to the opposite of the current state: Colapsed false gives
                    // 270, ahead of the model change.
                    UpArrowImage.Rotation = props.Colapsed == false ? 270 : 0;
                    m1.Invoke(BindingContext, new object[] {props.Colapsed.Value});
                }
            }
        }

        private (bool? Expanded, bool? Colapsed) GetExpandproperties()
        {
            if (BindingContext != null)
            {
                var p1 = BindingContext.GetType().GetRuntimeProperty("Expanded");
                // A missing property yields null, but a non-bool value throws on the cast.
                var expanded = (bool?) p1?.GetValue(BindingContext);
                var p2 = BindingContext.GetType().GetRuntimeProperty("Colapsed");
                var colapsed = (bool?) p2?.GetValue(BindingContext);
                return (expanded, colapsed);
            }
            else
            {
                return (null, null);
            }
        }
    }
}
