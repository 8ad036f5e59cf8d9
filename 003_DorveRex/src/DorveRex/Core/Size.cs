/*
 * A mutable value type holding integer width and height, both zero by default.
 */
namespace DorveRex.Core
{
    public struct Size
    {
        public int Width;
        public int Height;
    }
}
