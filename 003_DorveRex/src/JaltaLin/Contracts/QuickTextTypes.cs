/*
 * Explicit values 0 to 2. Journal is zero and the default.
 */
namespace JaltaLin.Contracts
{
    public enum QuickTextTypes
    {
        Journal = 0,
        Events = 1,
        CallCentre = 2
    }
}
