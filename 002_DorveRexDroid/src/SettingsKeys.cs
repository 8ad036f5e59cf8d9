/*
 * String constants only, with no logic. What storage matches is each constant's value, not its C#
 * name, so changing a value makes the entry stored under the old name unreachable through these
 * keys.
 */
namespace DorveRex.Droid
{
	/// <summary>
	/// Names of the stored settings that SettingsStorage_Android keeps when it clears; they are the
	/// names Configuration and SharedSettingsContentProvider store them under (an encrypted entry's
	/// IV is kept under its name plus "IVKey").
	/// </summary>
	public static class SettingsKeys
	{
		/// <summary>
		/// Apart from the two IV entries, each value is its constant's name without a trailing Key;
		/// UserPreferredLanguageKey, for example, stores under UserPreferredLanguage.
		/// </summary>
		public const string UserPreferredLanguageKey = "UserPreferredLanguage";
		public const string RunInTestModeKey = "RunInTestMode";
		public const string LastRunInTestValueKey = "LastRunInTestValue";
		public const string LockTheDisplayKey = "LockTheDisplay";
		/// <summary>
		/// TestIslandLogin and AppInstallationId have no Key suffix in their names, and their
		/// values equal their names exactly.
		/// </summary>
		public const string TestIslandLogin = "TestIslandLogin";
		public const string AppDisplayVersionCodeKey = "AppDisplayVersionCode";
		public const string ObsoleteDisplayVersionSinceKey = "ObsoleteDisplayVersionSince";
		public const string ObsoleteNotificationSentKey = "ObsoleteNotificationSent";
		public const string AppVersionCodeKey = "AppVersionCode";
		public const string ObsoleteVersionSinceKey = "ObsoleteVersionSince";
		public const string PermissionContactsAskedKey = "PermissionContactsAsked";
		public const string PermissionCameraAskedKey = "PermissionCameraAsked";
		public const string PermissionMicrophoneAskedKey = "PermissionMicrophoneAsked";
		public const string PermissionPhotoGalleryAskedKey = "PermissionPhotoGalleryAsked";
		public const string PermissionLocationAskedKey = "PermissionLocationAsked";
		public const string DeviceSecretKey = "DeviceSecret";
		/// <summary>
		/// This must remain DeviceSecretKey's value plus "IVKey", so the IV is found beside the
		/// entry it belongs to.
		/// </summary>
		public const string DeviceSecretIVKey = "DeviceSecretIVKey";
		public const string LocalDBEncryptedPassphraseKey = "LocalDBEncryptedPassphrase";
		/// <summary>
		/// The same pairing applies here: LocalDBEncryptedPassphraseKey's value plus "IVKey".
		/// </summary>
		public const string LocalDBEncryptedPassphraseIVKey = "LocalDBEncryptedPassphraseIVKey";
		public const string FirstUseKey = "FirstUse";
		public const string AppInstallationId = "AppInstallationId";
		public const string SystemMessageKey = "SystemMessage";
		public const string PINUsersKey = "PINUsers";
	}
}
