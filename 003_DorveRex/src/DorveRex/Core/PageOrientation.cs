/*
 * Two orientations. Portrait is zero, so an unset value reads as Portrait.
 */
namespace DorveRex.Core
{
    public enum PageOrientation { Portrait, Landscape };
}
