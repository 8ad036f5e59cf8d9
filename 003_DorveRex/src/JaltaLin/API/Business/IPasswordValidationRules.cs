/*
 * Exposes the required password length and validates a password, returning a nullable error code.
 */
using JaltaLin.Contracts;

namespace JaltaLin.API.Business
{
    public interface IPasswordValidationRules
    {
        int RequiredPasswordLength { get; }
        ResponseErrorUserData? ValidatePassword(string password);
    }
}
