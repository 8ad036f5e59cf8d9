/*
 * Eight reasons a secure storage operation can fail. Unknown comes first and is the zero default.
 */
namespace DorveRex.Core
{
    public enum SecureStorageExceptionReason
    {
        Unknown,
        DeviceHasSecureLockDisabled,
        KeyIsNoMoreValid,
        UserNotAuthenticated,
        CannotDeleteKeyStoreEntry,
        NoInitializationVectorFound,
        GenerateKeyFailed,
        KeyStoreException
    }
}
