/*
 * Builds a scale question control that shows a comma-separated list of choices either as radio
 * buttons the user can pick from or as a read-only summary label. Setting Choices triggers the
 * rebuild. The rebuild reads IsReadOnly, MinValueLabel and MaxValueLabel from the binding context
 * by reflection, so the context must be set before Choices changes for those values to take
 * effect. Picking a radio button sets Modified and writes the chosen text into SelectedValue,
 * which binds two-way.
 */
using System;
using System.Linq;
using System.Reflection;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoLinearScaleView : Grid
    {
        /// <summary>
        /// Only this property has a change callback; SelectedValue and Modified are read when the
        /// choices are rebuilt, and changing them does not trigger a rebuild.
        /// </summary>
        public static BindableProperty ChoicesProperty = BindableProperty.Create(
            "Choices",
            typeof(string),
            typeof(ProfileInfoLinearScaleView),
            null,
            BindingMode.OneWay,
            null,
            (bindable, oldValue, newValue) => OnChoicesChanged(bindable, (string)oldValue, (string)newValue),
            null,
            null,
            null);

        public string Choices
        {
            get => (string)GetValue(ChoicesProperty);
            set => SetValue(ChoicesProperty, value);
        }

        public static BindableProperty SelectedValueProperty = BindableProperty.Create(
            "SelectedValue",
            typeof(string),
            typeof(ProfileInfoLinearScaleView),
            null,
            BindingMode.TwoWay,
            null,
            null,
            null,
            null,
            null);

        public string SelectedValue
        {
            get => (string)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public static BindableProperty ModifiedProperty = BindableProperty.Create(
            "Modified",
            typeof(bool),
            typeof(ProfileInfoLinearScaleView),
            false,
            BindingMode.TwoWay,
            null,
            null,
            null,
            null,
            null);

        public bool Modified
        {
            get => (bool)GetValue(ModifiedProperty);
            set => SetValue(ModifiedProperty, value);
        }


        public ProfileInfoLinearScaleView()
        {
            InitializeComponent();
        }

        private static void OnChoicesChanged(BindableObject bindable, string oldValue, string newValue)
        {
            var view = bindable as ProfileInfoLinearScaleView;

            // A null or empty Choices value leaves the current buttons and label as they are.
            if (view != null && !string.IsNullOrEmpty(newValue))
            {
                var isReadOnlyProperty = view.BindingContext?.GetType()?.GetRuntimeProperty("IsReadOnly");

                var minValueText = view.GetPropertyValue("MinValueLabel");
                var maxValueText = view.GetPropertyValue("MaxValueLabel");

                // The split does not trim, so "1, 2" gives "1" and " 2". Each piece is also the
                // text written back to SelectedValue, so spaces affect the equality check below.
                var choices = newValue.Split(',').ToArray();

                // Radio buttons are built only when the context has an IsReadOnly property and its
                // value is false. A missing property falls through to the read-only label. The
                // cast assumes the property is a bool.
                if (isReadOnlyProperty != null && !(bool)isReadOnlyProperty.GetValue(view.BindingContext))
                {
                    // Clearing first stops repeated Choices changes from stacking duplicate
                    // buttons.
                    view.radioButtonsView.Children.Clear();

                    if (!string.IsNullOrEmpty(minValueText))
                        view.radioButtonsView.Children.Add(new StyledLabel { 
                            Text = minValueText, 
                            Margin = new Thickness(0, 4, 0, 4)
                        });

                    foreach (var choice in choices)
                    {
                        // IsChecked is set before the handler is attached, so the initial
                        // selection does not mark the view as Modified.
                        var radio = new RadioButton
                        {
                            Content = choice,
                            IsChecked = choice == view.SelectedValue,
                            TextColor = FormsParams.AppPrimaryTextColor,
                            FontSize = FontParams.RadioButtonFontsSize
                        };

                        // The event fires for both the button being unchecked and the one being
                        // checked. Either event sets Modified, but only the checked one updates
                        // SelectedValue.
                        radio.CheckedChanged += (s, e) =>
                        {
                            view.Modified = true;

                            if (e.Value)
                                view.SelectedValue = ((RadioButton)s).Content?.ToString();
                        };

                        view.radioButtonsView.Children.Add(radio);
                    }

                    if (!string.IsNullOrEmpty(maxValueText))
                        view.radioButtonsView.Children.Add(new StyledLabel { 
                            Text = maxValueText, 
                            Margin = new Thickness(0, 4, 0, 0)
                        });
                }
                else
                {
                    // For choices "1,2,3,4,5" with labels "Low" and "High", the first line reads
                    // "Low 1-5 High". SelectedValue is read only at this moment, so later changes
                    // to it do not refresh the text.
                    view.PickedLabel.Text = $"{minValueText} {choices.FirstOrDefault()}-{choices.LastOrDefault()} {maxValueText}{Environment.NewLine}" +
                                               $"{string.Format(AppResources.SelectedColon, view.SelectedValue)}";
                }
            }
        }

        /// <summary>
        /// Returns null when there is no binding context or no property with that name. The cast
        /// requires the property to hold a string.
        /// </summary>
        private string GetPropertyValue(string propertyName)
        {
            var prop = this.BindingContext?.GetType()?.GetRuntimeProperty(propertyName);

            return prop == null ? null : (string)prop.GetValue(this.BindingContext);
        }
    }
}
