/*
 * Android is zero, so an unset platform reads as Android rather than Unknown.
 */
namespace JaltaLin.Contracts
{
    public enum OSPlatform
    {
        Android,
        iOS,
        Unknown
    }
}
