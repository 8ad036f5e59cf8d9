/*
 * DontDisplay is zero and so the default. The four units are 1 to 4.
 */
namespace JaltaLin.Contracts
{
    public enum WindUnits
    {
        DontDisplay = 0,
        Kmph = 1,
        Mps = 2,
        Kts = 3,
        Mph = 4
    }
}
