/*
 * Builds the page from its XAML, then pins the title entry to stretch across the bottom of its
 * absolute layout.
 */
namespace DorveRex.XForms
{
    using UsingResxLocalization;
    using Xamarin.Forms;

    public partial class EditGalleryPhotoPage
    {
        public EditGalleryPhotoPage()
        {
            this.InitializeComponent();
            AbsoluteLayout.SetLayoutFlags(this.TitleEntry, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            // X 0.5 centres the entry, Y 1 aligns it to the bottom, width 1 fills the layout, and
            // the height fits its content.
            AbsoluteLayout.SetLayoutBounds(this.TitleEntry, new Rectangle(0.5, 1, 1, AbsoluteLayout.AutoSize));
        }
    }
}
