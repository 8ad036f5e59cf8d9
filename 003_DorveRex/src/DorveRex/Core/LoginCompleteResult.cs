/*
 * Pairs a user database service with an external authentication token string, so both travel
 * together as one result object.
 */
namespace DorveRex.Core
{
    public class LoginCompleteResult
    {
        public IDBUserService DBService { get; set; }

        public string ExternalAuthToken { get; set; }
    }
}
