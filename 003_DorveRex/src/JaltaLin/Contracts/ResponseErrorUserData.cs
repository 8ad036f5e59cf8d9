/*
 * Error codes explicitly numbered 0 to 23. IPasswordValidationRules.ValidatePassword returns them
 * as a nullable value.
 */
namespace JaltaLin.Contracts
{
    public enum ResponseErrorUserData
    {
        /// <summary>
        /// Undefined is zero, so a default value names no specific error.
        /// </summary>
        Undefined = 0,
        ErrorDataKeyName = 1,
        InvitedUserHasAlreadyLiteProfile = 2,
        CurrentUserHasAlreadyLiteProfile = 3,
        BadPromoCode = 4,
        ProfileIsBeingUsed = 5,
        OrganizationCarersCannotBeAddedOrRemovedManually = 6,
        AccountLocked = 7,
        WrongPassword = 8,
        ProfileHasOpenAttendance = 9,
        UnexpectedUserType = 10,
        AuthFailed = 11,
        /// <summary>
        /// The password-related codes are not adjacent: WrongPassword is 8, this one is 12 and
        /// PasswordIsNotValid is 13.
        /// </summary>
        WrongPasswordTooShort = 12,
        PasswordIsNotValid = 13,
        AuthFailedDifferentUser = 14,
        AuthFailedNoDeviceAccount = 15,
        ProfileDoesNotExist = 16,
        ItemDoesNotExist = 17,
        DeactivatedProfileWithTheSameSsnExists = 18,
        SsnMustBeUnique = 19,
        ThisUserIsCarerOfDeactivatedProfileWithSsn = 20,
        ThisUserIsCarerOfActiveProfileWithSsn = 21,
        EmailOfThisSSNUserAlreadyExists = 22,
        FailedToSend = 23
    };
}
