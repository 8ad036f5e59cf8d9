/*
 * Forwards each tapped list item to a QuestionnaireSelectedCommand property found by reflection on
 * the binding context, then clears the list's selection.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using System.Windows.Input;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoQuestionnaireListView : ContentView
    {
        public ProfileInfoQuestionnaireListView()
        {
            InitializeComponent();
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            if (this.BindingContext != null)
            {
                // The property is looked up by name at runtime, so any binding context type
                // exposing it works; otherwise the tap only clears selection.
                var command = this.BindingContext.GetType().GetRuntimeProperty("QuestionnaireSelectedCommand");
                if (command != null)
                {
                    var canExecute = (ICommand)command.GetValue(BindingContext);
                    {
                        // The tapped item is the command parameter for both checks.
                        if (canExecute.CanExecute(e.Item))
                        {
                            canExecute.Execute(e.Item);
                        }
                    }
                }
            }
            // Resetting SelectedItem removes the selection highlight after each tap.
            var lv = sender as ListView;
            if (lv != null)
                lv.SelectedItem = null;
        }
    }
}
