/*
 * Bundles a user database service, an optional global service, a code string and an attach flag so
 * they can be passed together as one object.
 */
namespace DorveRex.Core
{
    public class ProfileByCodeData
    {
        public ProfileByCodeData(IDBUserService dbService)
        {
            DBService = dbService;
        }

        /// <summary>
        /// Can only be assigned through the constructor, unlike the global service, which callers
        /// may set later or leave null.
        /// </summary>
        public IDBUserService DBService { get; private set; }
        public IDBGlobalService DBGlobalService { get; set; }

        public string Code { get; set; }

        public bool AttachNextProfile { get; set; } 
    }
}
