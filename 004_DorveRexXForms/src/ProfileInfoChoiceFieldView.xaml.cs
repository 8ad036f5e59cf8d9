/*
 * Lets the user pick one value from a comma-separated list of radio buttons and shows the current
 * value in a label. Setting Choices rebuilds the buttons. Checking a button writes SelectedValue
 * back and sets Modified. Every SelectedValue change refreshes the label. Buttons are built only
 * when the BindingContext at that moment has an IsReadOnly property that is false, so the context
 * and SelectedValue should be in place before Choices is set.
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
    public partial class ProfileInfoChoiceFieldView : Grid
    {
        /// <summary>
        /// All options come as one string, e.g. "Yes,No" gives two buttons, and each change
        /// rebuilds them.
        /// </summary>
        public static BindableProperty ChoicesProperty =
            BindableProperty.Create("Choices", typeof(string), typeof(ProfileInfoChoiceFieldView), default(string), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                OnChoicesChanged(bindable, (string)oldValue, (string)newValue);
            });

        public string Choices
        {
            get { return (string)GetValue(ChoicesProperty); }
            set { SetValue(ChoicesProperty, value); }
        }

        /// <summary>
        /// Two-way binding lets a checked button push its text back to the bound source.
        /// </summary>
        public static BindableProperty SelectedValueProperty =
            BindableProperty.Create("SelectedValue", typeof(string), typeof(ProfileInfoChoiceFieldView), default(string), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                OnValueChanged(bindable, (string)oldValue, (string)newValue);
            });

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// Set true on any checked-state change, and nothing here sets it back to false.
        /// </summary>
        public static BindableProperty ModifiedProperty =
               BindableProperty.Create("Modified", typeof(bool), typeof(ProfileInfoChoiceFieldView), false, BindingMode.TwoWay);

        public bool Modified
        {
            get { return (bool)GetValue(ModifiedProperty); }
            set { SetValue(ModifiedProperty, value); }
        }

        public ProfileInfoChoiceFieldView()
        {
            InitializeComponent();
        }

        static void OnValueChanged(BindableObject bindable,
            string oldValue, string newValue)
        {
            var view = bindable as ProfileInfoChoiceFieldView;
            if (view != null)
            {
                // A null or whitespace value shows the empty-selection placeholder instead.
                view.PickerLabel.Text = string.IsNullOrWhiteSpace(newValue) ? AppResourcesDisplay.PickerEmptySelection : newValue;
            }
        }

        static void OnChoicesChanged(BindableObject bindable,
            string oldValue, string newValue)
        {
            var view = bindable as ProfileInfoChoiceFieldView;
            // A null or empty list returns early and leaves the existing buttons untouched.
            if (view != null && !string.IsNullOrEmpty(newValue))
            {
                if (!view.IsReadonly())
                {
                    // Split does not trim, so "Yes, No" yields " No", which matches only a
                    // SelectedValue that has the same leading space.
                    var choices = newValue.Split(',').ToArray();

                    view.radioButtonsView.Children.Clear();

                    foreach (var choice in choices)
                    {
                        var radioButton = new RadioButton()
                        {
                            Content = choice,
                            IsChecked = choice == view.SelectedValue,
                            TextColor = FormsParams.AppPrimaryTextColor,
                            FontSize = FontParams.RadioButtonFontsSize
                        };
                        radioButton.CheckedChanged += (s, e) =>
                        {
                            view.Modified = true;
                            // The previously checked button also fires when it unchecks, so only
                            // the newly checked one writes its value.
                            if (e.Value)
                            {
                                view.SelectedValue = (s as RadioButton).Content?.ToString();
                            }
                        };

                        view.radioButtonsView.Children.Add(radioButton);
                    }
                }
            }
        }

        bool IsReadonly()
        {
            PropertyInfo isReadOnlyPropertyInfo = BindingContext?.GetType()?.GetRuntimeProperty("IsReadOnly");
            // If there is no binding context or it has no such property, the view counts as
            // read-only and no buttons are built.
            return (isReadOnlyPropertyInfo == null) ? true : (bool)isReadOnlyPropertyInfo.GetValue(BindingContext);
        }
    }
}
