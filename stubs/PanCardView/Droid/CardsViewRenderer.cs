// Stand-in for PanCardView.Droid.CardsViewRenderer: the Android host calls Preserve() at start so
// the renderer is kept; nothing is drawn here, so it only notes the call.
using System.Diagnostics;

namespace PanCardView.Droid
{
    public static class CardsViewRenderer
    {
        public static void Preserve() => Trace.WriteLine("CardsViewRenderer.Preserve()");
    }
}
