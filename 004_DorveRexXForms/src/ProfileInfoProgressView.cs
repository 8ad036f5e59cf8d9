/*
 * Handles list-item taps by finding an EditQuestionnaireCommand property on the binding context
 * through reflection, running it with the tapped item, then clearing the list's selection.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;
using Xamarin.Essentials;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoProgressView : AbsoluteLayout
    {
        public ProfileInfoProgressView()
        {
            InitializeComponent();
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            if (BindingContext != null)
            {
                // The lookup is by name at runtime, so any binding context type works, and the
                // command step is skipped when the property is absent.
                System.Reflection.PropertyInfo propertyInfo = BindingContext.GetType().GetRuntimeProperty("EditQuestionnaireCommand");
                if (propertyInfo != null)
                {
                    ICommand cmdEditQuestionnaire = (ICommand)propertyInfo.GetValue(BindingContext);
                    if (cmdEditQuestionnaire.CanExecute(e.Item))
                    {
                        cmdEditQuestionnaire.Execute(e.Item);
                    }
                }
            }

            if (sender is ListView listView)
            {
                // Clearing the selection lets the same row be tapped again, even when no command
                // ran.
                listView.SelectedItem = null;
            }
        }
    }
}
