using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Flags: values combine bitwise, e.g. IslandIS | Cyvimex is 3, and DoNotAllow is 0.
    /// </summary>
    [Flags]
    public enum ExtendedLoginSession
    {
        DoNotAllow = 0b0,
        IslandIS = 0b1,
        Cyvimex = 0b10
    }
}
