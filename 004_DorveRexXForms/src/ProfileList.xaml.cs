/*
 * Links a profile list to any view model by looking up properties by name through reflection. When
 * the binding context changes, it sets the selection color. When a profile is tapped, it runs the
 * view model's command with the tapped item and then clears the selection.
 */
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileList : Grid
    {
        public ProfileList()
        {
            InitializeComponent();

            // Live configuration hides the test label; otherwise the label keeps its XAML
            // visibility.
            if (DorveRex.Core.Configuration.Current.Live)
            {
                TestLabel.IsVisible = false;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context without this property is left unchanged.
            var prop = BindingContext?.GetType().GetRuntimeProperty("ListSelectionColor");

            if (prop != null)
            {
                prop.SetValue(BindingContext, FormsParams.ListViewItemSelectionColor);
            }
        }

        public void OnProfileTapped(object sender, ItemTappedEventArgs e)
        {
            var vm = this.BindingContext;
            if (vm != null)
            {
                var command = vm?.GetType().GetRuntimeProperty("ProfileSelectedCommand");

                if (command != null)
                {
                    var profileSelectedCommand = (System.Windows.Input.ICommand)command.GetValue(vm);

                    // CanExecute is checked first, so a disabled command ignores the tap.
                    if (profileSelectedCommand.CanExecute(e.Item))
                    {
                        profileSelectedCommand.Execute(e.Item);
                    }
                }
            }
            // Ignore selection, use Tap only.
            ProfList.SelectedItem = null;
        }
    }
}
