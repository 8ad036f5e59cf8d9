/*
 * A scrollable form that, on iOS only, scrolls its remarks grid into view without animation
 * whenever the remarks editor gains focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommLogEntry : ScrollView
    {
        public CommLogEntry()
        {
            // Must run first, because it creates the XAML-named RemarksEditor and RemarksGrid that
            // the handler below uses.
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS) 
                RemarksEditor.Focused += (sender, e) =>
                {
                    // Passing ScrollX keeps the horizontal offset unchanged while moving
                    // vertically to the grid's top edge.
                    if (e.IsFocused) ScrollToAsync(ScrollX, RemarksGrid.Y, false);
                }; 
        }
    }
}
