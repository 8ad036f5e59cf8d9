/*
 * A string key-value store with plain and shared get/put pairs, plus a ClearAll that returns bool.
 */
namespace DorveRex.Core
{
    public interface ISettingsStorage
    {
        bool ClearAll();

        void PutValue(string key, string value);

        string GetValue(string key);

        string GetSharedValue(string key);

        void PutSharedValue(string key, string value);
    }
}
