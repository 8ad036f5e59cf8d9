/*
 * Error codes with explicit values 0 to 2, with Unknown at zero.
 */
namespace JaltaLin.Contracts
{
    public enum ExternalLoginErrorCodes
    {
        Unknown = 0,
        UserNotRegistered = 1,
        UserAlreadyExists = 2
    }
}
