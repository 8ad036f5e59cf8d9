/*
 * Explicit values, with Internal at 1 placed between the two external kinds.
 */
namespace JaltaLin.Contracts
{
    public enum CommLogPermission
    {
        ExternalUsers = 0,
        Internal = 1,
        ExternalOrganizations = 2
    }
}
