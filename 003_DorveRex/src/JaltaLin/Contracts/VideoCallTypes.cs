/*
 * General is explicitly zero, and the others follow as 1 to 3.
 */
namespace JaltaLin.Contracts
{
    public enum VideoCallTypes
    {
        General = 0,
        CallCentre,
        External,
        Private
    }
}
