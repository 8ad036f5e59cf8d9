/*
 * Gives the spare grid height to whichever part of the popup is shown, toggling row sizes whenever
 * the status justification layout's visibility changes.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoTaskItemPopup : Frame
    {
        public ToDoTaskItemPopup()
        {
            InitializeComponent();

            // Subscribing after InitializeComponent matters, because the named layout exists only
            // once the XAML is loaded.
            StatusJustificationLayout.PropertyChanged += StatusJustificationLayout_PropertyChanged;
        }

        private void StatusJustificationLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsVisibleProperty.PropertyName)
            {
                // When visible, the justification row stretches (Star) and the task info row
                // shrinks to its content (Auto); hidden, the roles swap.
                StatusJustificationRow.Height = StatusJustificationLayout.IsVisible ? GridLength.Star : GridLength.Auto;
                TaskInfoRow.Height = StatusJustificationLayout.IsVisible ? GridLength.Auto : GridLength.Star;
            }
        }
    }
}
