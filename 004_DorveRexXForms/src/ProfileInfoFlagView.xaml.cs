/*
 * Shows a yes/no flag as a checkbox and a label, and exposes it as the string "true" or "false"
 * through two-way bindable properties. When the binding context is editable, checkbox changes set
 * Modified and SelectedValue, and the SelectedValue change callback then syncs the checkbox and
 * the label.
 */
namespace DorveRex.XForms
{
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Core;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoFlagView : Grid
    {
        public string SelectedValue
        {
            get => (string)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public bool Modified
        {
            get =>
                (bool)GetValue(ModifiedProperty);
            set =>
                SetValue(ModifiedProperty, value);
        }

        public ProfileInfoFlagView()
        {
            InitializeComponent();
            // Matches the empty default of SelectedValue, which reads as false.
            FlagValueLabel.Text = AppResources.No;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The handler is assigned, not added, so re-binding replaces it instead of stacking
            // it.
            if (!this.IsReadonly())
            {
                this.checkBoxView.OnCheckChanged = (s, value) =>
                {
                    if (s is CheckBoxView c)
                    {
                        this.Modified = true;
                        // This triggers OnValueChanged, which writes the same state back to the
                        // checkbox and sets the label.
                        this.SelectedValue = c.Checked ? "true" : "false";
                    }
                };
            }
        }

        public static BindableProperty ModifiedProperty =
            BindableProperty.Create(nameof(Modified), typeof(bool), typeof(ProfileInfoFlagView), false, BindingMode.TwoWay);

        public static BindableProperty SelectedValueProperty =
            BindableProperty.Create(nameof(SelectedValue), typeof(string), typeof(ProfileInfoDateFieldView), string.Empty, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    OnValueChanged(bindable, (string)oldValue, (string)newValue);
                });

        private static void OnValueChanged(BindableObject bindable, string oldValue, string newValue)
        {
            if (bindable is ProfileInfoFlagView v)
            {
                // The check ignores case, so "TRUE" counts as checked, while null, empty or "yes"
                // count as unchecked.
                bool val = !string.IsNullOrEmpty(newValue) && newValue.ToLower().Equals("true");
                v.checkBoxView.Checked = val;
                v.FlagValueLabel.Text = val ? AppResources.Yes : AppResources.No;
            }
        }

        private bool IsReadonly()
        {
            var prop = BindingContext?.GetType()?.GetRuntimeProperty("IsReadOnly");
            // A null context or a missing IsReadOnly property counts as read-only, and the cast
            // expects a bool.
            return prop == null || (bool)prop.GetValue(BindingContext);
        }
    }
}
