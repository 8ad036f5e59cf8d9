/*
 * Two login methods. LoginAndPassword is zero and the default.
 */
namespace JaltaLin.Contracts
{
    public enum AuthenticationType
    {
        LoginAndPassword,
        IslandIS
    }
}
