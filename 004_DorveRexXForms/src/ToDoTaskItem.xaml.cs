/*
 * A to-do list cell exposes a bindable Done flag, and each change to it shows an embedded done
 * image or clears it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoTaskItem : ViewCell
    {
        /// <summary>
        /// Defaults to false, and the callback runs only when the value actually changes, so a cell
        /// that stays false never touches the image.
        /// </summary>
        public static readonly BindableProperty DoneProperty =
            BindableProperty.Create("Done", typeof(bool), typeof(ToDoTaskItem), false, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) => OnDoneChanged(bindable, (bool)oldvalue, (bool)newvalue));

        public bool Done
        {
            get => (bool)GetValue(DoneProperty);
            set => SetValue(DoneProperty, value);
        }

        public ToDoTaskItem() => InitializeComponent();

        static void OnDoneChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            if (bindable is ToDoTaskItem toDoTaskItem)
            {
                // Setting null removes the image when Done turns back to false, for example when a
                // cell is reused.
                toDoTaskItem.StatusImage.Source = newvalue ? ImageSource.FromResource("DorveRex.XForms.Images.eventDone.png") : null;
            }
        }

    }
}
