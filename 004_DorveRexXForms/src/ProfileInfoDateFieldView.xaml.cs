/*
 * Keeps a date picker and a two-way bound string in step. When the picker's Date or NullableDate
 * changes, the view sets Modified to true and writes the date into SelectedValue as a short-date
 * string. When SelectedValue is set from outside, the string is parsed and pushed into the
 * picker's NullableDate. Both properties bind two-way by default, so the owner can read the text
 * and the flag, and can also reset the flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoDateFieldView : Grid
    {
        public static BindableProperty ModifiedProperty =
            BindableProperty.Create("Modified",
                                    typeof(bool),
                                    typeof(ProfileInfoDateFieldView),
                                    false,
                                    BindingMode.TwoWay);

        /// <summary>
        /// The propertyChanged callback runs only when the stored string actually changes, and it
        /// forwards to OnValueChanged.
        /// </summary>
        public static BindableProperty SelectedValueProperty =
            BindableProperty.Create("SelectedValue",
                                    typeof(string),
                                    typeof(ProfileInfoDateFieldView),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: (bindable, oldValue, newValue) => {
                                        OnValueChanged(bindable, (string)oldValue, (string)newValue);
                                    });

        public string SelectedValue
        {
            get => ((string)GetValue(ProfileInfoDateFieldView.SelectedValueProperty));
            set => SetValue(ProfileInfoDateFieldView.SelectedValueProperty, value);
        }

        public bool Modified
        {
            get => ((bool)GetValue(ProfileInfoDateFieldView.ModifiedProperty));
            set => SetValue(ProfileInfoDateFieldView.ModifiedProperty, value);
        }

        public ProfileInfoDateFieldView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            datePicker.PropertyChanged += DatePicker_PropertyChanged;
        }

        private void DatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both branches mark the field as modified and publish the date using the current
            // culture's short date pattern ("d").
            if (e.PropertyName == DatePicker.DateProperty.PropertyName)
            {
                Modified = true;

                SelectedValue = datePicker.Date.ToString("d");
            }
            else if (e.PropertyName == NullableStyledDatePicker.NullableDateProperty.PropertyName)
            {
                Modified = true;

                // When NullableDate is cleared, SelectedValue becomes null.
                SelectedValue = datePicker.NullableDate?.ToString("d");
            }
        }

        /// <summary>
        /// If the text is null, empty or cannot be parsed, TryParse fails and the picker stays as
        /// it was. Parsing uses the current culture, the same one the "d" format writes with.
        /// </summary>
        private static void OnValueChanged(BindableObject bindable, string oldValue, string newValue) 
        {
            if (bindable is ProfileInfoDateFieldView view)
            {
                if (DateTime.TryParse(newValue, out DateTime result))
                    view.datePicker.NullableDate = result;
            }
        }
    }
}
