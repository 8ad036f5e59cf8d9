/*
 * Maps a password-related server error to the localized message shown to the user.
 */
using JaltaLin.Contracts;

namespace DorveRex.Core.Utility
{
    public class PasswordValidationHelper
    {
        public static string GetPasswordValidationErrorMessage(ResponseErrorUserData error)
        {
            switch (error)
            {
                case ResponseErrorUserData.WrongPasswordTooShort:
                    return AppResources.Password8CharactersLong;
                case ResponseErrorUserData.PasswordIsNotValid:
                    return AppResources.PasswordIsNotValid;
                // Any value other than the two password errors, including unrelated ones, gets the
                // generic incorrect-password text.
                default:
                    return AppResources.ThePasswordIsIncorrect;
            }
        }
    }
}
