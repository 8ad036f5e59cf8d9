/*
 * Key-based encrypted storage. Named keys are generated, checked and deleted, and entries are
 * encrypted under a key alias and later decrypted.
 */
namespace DorveRex.Core
{
    public interface ISecureStorage
    {
        bool DeleteKey(string keyAlias);
        bool DeleteEntry(string entryKey);
        bool GenerateKey(string keyAlias);
        bool KeyExists(string keyAlias);
        bool EncryptAndStore(string keyAlias, string entryKey, string data);
        /// <summary>
        /// encryptedData may be omitted, and it defaults to null.
        /// </summary>
        string Decrypt(string keyAlias, string entryKey, string encryptedData = default(string));
        bool EntryExists(string entryKey);
        bool IsSecureStorageSupported();
    }
}
