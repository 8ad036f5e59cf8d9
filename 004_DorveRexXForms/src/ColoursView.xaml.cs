/*
 * Builds the view from its markup, then sets its grid span by screen size: 3 on compact screens,
 * otherwise 4.
 */
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class ColoursView : ContentView
    {
        /// <summary>
        /// construction
        /// </summary>
        public ColoursView()
        {
            // Must run first, because it creates verticalGrid from the markup.
            InitializeComponent();

            verticalGrid.Span = Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen ? 3 : 4;
        }
    }
}
