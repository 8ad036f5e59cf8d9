/*
 * Signs in and out through a user database service, updates the token for all users, and names the
 * push platform.
 */
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public interface IPushNotificationService
    {
        void SignIn(IDBUserService dbService);
        Task SignOut(IDBUserService dbService, bool removeProviderHandle = true);
        Task UpdateTokenForAllUsers(string token, string platform, bool voip = false);
        string GetPushPlatform();
    }
}
