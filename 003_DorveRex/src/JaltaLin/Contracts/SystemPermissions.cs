/*
 * A single system permission, ReadOpenDashboard, with value zero.
 */
namespace JaltaLin.Contracts
{
    public enum SystemPermissions
    {
        ReadOpenDashboard
    };
}
