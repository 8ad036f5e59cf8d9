/*
 * Admin is explicitly zero and DashboardUser is one.
 */
namespace JaltaLin.Contracts
{
    public enum Roles
    {
        Admin = 0,
        DashboardUser
    };
}
