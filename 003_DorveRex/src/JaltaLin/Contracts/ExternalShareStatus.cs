/*
 * Five share states. Accepted is zero, so the default reads as Accepted.
 */
namespace JaltaLin.Contracts
{
    public enum ExternalShareStatus
    {
        Accepted,
        Expired, 
        Pending,
        Rejected,
        Revoked
    }
}
