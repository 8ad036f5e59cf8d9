/*
 * Label text decorations. None is zero, so plain text is the default.
 */
namespace DorveRex.Core.Types
{
    public enum LabelTextDecoration
    {
        None,
        UnderLine,
        StrikeThrough
    }
}
