// Stand-in for PanCardView.CardsView: the app imports the namespace but places no cards view, so
// this is a plain Xamarin.Forms view with nothing added.
namespace PanCardView
{
    public class CardsView : Xamarin.Forms.ContentView
    {
    }
}
