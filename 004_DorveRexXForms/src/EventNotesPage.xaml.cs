/*
 * On iOS, this compiled-XAML page scrolls the remarks grid to the top of the view when its remarks
 * editor gains focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class EventNotesPage : ContentPage
  {
    public EventNotesPage ()
    {
      InitializeComponent ();
      if (Device.RuntimePlatform == "iOS") {
        RemarksEditor.Focused += (sender, e) => {
          // Keeps the horizontal offset and jumps without animation to the grid's top edge.
          if (e.IsFocused) ScrollView.ScrollToAsync (ScrollView.ScrollX, RemarksGrid.Y, false);
        };
      }
    }
  }
}
