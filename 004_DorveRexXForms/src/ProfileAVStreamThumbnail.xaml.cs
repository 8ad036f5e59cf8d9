/*
 * A Frame-based thumbnail view whose content comes from its compiled XAML markup.
 */
using PanCardView;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ProfileAVStreamThumbnail : Frame
	{
		public ProfileAVStreamThumbnail()
		{
			// Builds the markup-declared children, so any constructor code must come after this
			// call.
			InitializeComponent();
		}
	}
}
