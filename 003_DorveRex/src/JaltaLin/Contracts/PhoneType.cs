/*
 * Mobile is zero and the default. Home and Work follow.
 */
namespace JaltaLin.Contracts
{
    public enum PhoneType
    {
        Mobile,
        Home,
        Work
    }
}
