/*
 * Code-behind for a scrolling view whose layout comes entirely from its paired XAML markup.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DorveRex.XForms {
    public partial class GalleryInfoView : ScrollView {
        
        public GalleryInfoView() {
            // Builds the XAML-declared content; named elements stay unset until this call runs.
            this.InitializeComponent();
        }
    }
}
