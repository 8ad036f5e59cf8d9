/*
 * Required authentication level per call party; Exempt and EmployeeVerification need no local
 * authentication step.
 */
namespace JaltaLin.Contracts
{
    public enum VideoAuthenticationLevels
    {
        Level4,
        FaceRecognition,
        EmployeeVerification,
        Exempt,
    }
}
