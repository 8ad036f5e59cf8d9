/*
 * Hosts a settings page whose toolbar and back button follow its binding context: a DeleteHidden
 * value bound by name from the context removes the delete toolbar item, and a back press goes to
 * the context's CancelCommand when it has one.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class ProfileSettingsTemplatePage : NotifyContentPage
    {
        public static readonly BindableProperty DeleteHiddenProperty = BindableProperty.Create("DeleteHidden", typeof(bool), typeof(ProfileSettingsTemplatePage), null, BindingMode.OneWay, propertyChanged: OnDeleteHiddenChanged);

        public bool DeleteHidden
        {
            get
            {
                return (bool)GetValue(DeleteHiddenProperty);
            }
            set
            {
                SetValue(DeleteHiddenProperty, value);
            }
        }

        private static void OnDeleteHiddenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ProfileSettingsTemplatePage)bindable;
            // Only a true value removes the button; a later false does not add it back, and a null
            // DeleteBtn is skipped.
            if (newValue is bool && (bool)newValue && control.DeleteBtn is object)
            {
                control.ToolbarItems.Remove(control.DeleteBtn);
            }
        }

        public ProfileSettingsTemplatePage(bool hasNavigationBar = true)
        {
            InitializeComponent();
            // Reads a property named DeleteHidden from whatever binding context is set.
            SetBinding(DeleteHiddenProperty, new Binding("DeleteHidden"));
            if (Device.RuntimePlatform == Device.iOS)
            {
                Resources = Application.Current.Resources;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is object && this.BindingContext.GetType().GetRuntimeProperty("CancelCommand") is object)
            {
                var command = this.BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                var cancelCommand = (ICommand)command.GetValue(this.BindingContext);
                if (cancelCommand.CanExecute(null))
                {
                    cancelCommand.Execute(null);
                }
                // Back is consumed whenever CancelCommand exists, even when it cannot execute, so
                // the command decides whether to leave.
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
