/*
 * Foreground is zero and Background is one, so the default is Foreground.
 */
namespace JaltaLin.Contracts
{
    public enum ApplicationStates
    {
        Foreground,
        Background
    }
}
