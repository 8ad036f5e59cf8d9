/*
 * Values equal the named minutes: 5, 10 or 15. Zero is not a member.
 */
namespace JaltaLin.Contracts
{
    public enum DeviceLockTimeout
    {
        Minutes_5 = 5,
        Minutes_10 = 10,
        Minutes_15 = 15
    }
}
