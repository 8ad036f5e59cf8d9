/*
 * Colors a label by a bindable Validated flag: it starts in the error red color, and each change
 * of the flag repaints it in the primary text color when true or red when false.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class ValidationLabel : Label
    {
        /// <summary>
        /// The default mode is two-way, so a binding can also push the flag back to its source.
        /// </summary>
        public static BindableProperty ValidatedProperty = BindableProperty.Create(nameof(Validated), typeof(bool), typeof(ValidationLabel), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnValidatedChanged(bindable, (bool)oldValue, (bool)newValue));

        public bool Validated
        {
            get => (bool)GetValue(ValidatedProperty);
            set => SetValue(ValidatedProperty, value);
        }

        public ValidationLabel()
        {
            TextColor = FormsParams.ErrorRedColor;
        }

        static void OnValidatedChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            if (bindable is ValidationLabel validLabel && oldvalue != newvalue)
            {
                validLabel.TextColor = newvalue ? FormsParams.AppPrimaryTextColor : FormsParams.ErrorRedColor;
            }
        }
    }
}
