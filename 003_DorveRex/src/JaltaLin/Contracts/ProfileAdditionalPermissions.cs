/*
 * Additional profile permissions valued 0 to 4, starting at an explicit zero.
 */
namespace JaltaLin.Contracts
{
    public enum ProfileAdditionalPermissions
    {
        SetupDevice = 0,
        DeleteProfile,
        ModifyEventStatus,
        SetupAuthentication,
        ModifyProfileAuthenticationLevel
    };
}
