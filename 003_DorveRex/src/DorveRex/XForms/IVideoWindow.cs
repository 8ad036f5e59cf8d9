/*
 * A video view with a settable handle and density, a read-only native size, and a subview that can
 * be set or unset.
 */
using Size = DorveRex.Core.Size;
namespace DorveRex.XForms
{
    public interface IVideoWindow
    {
        nint Handle { get; set; }
        float Density { get; set; }
        uint NativeWidth { get; }
        uint NativeHeight { get; }
        void SetSubView(object subView);
        void UnSetSubView();
    }
}
