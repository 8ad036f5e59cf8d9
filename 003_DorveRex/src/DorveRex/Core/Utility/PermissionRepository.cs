/*
 * Answers permission questions for a profile from a cache holding one profile's permission names
 * and two flags, its institution flag and its write-access flag. The cache is reloaded when a
 * check names a different profile id, or after ForceReload clears the cached id. Public View,
 * Modify, event and additional-permission checks build or take a permission name string and pass
 * it to the private blocking HasPermission or to HasPermissionAsync, once per Guid. For a
 * non-institution profile, or an explicit non-organization event, the flags decide the answer and
 * the loaded list is not consulted. Global and location permissions are parsed from the user's
 * global permission strings instead. The lock covers only the cached profile id; the list and
 * flags are assigned outside it.
 */
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using DorveRex.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using JaltaLin.Contracts;

namespace DorveRex.Core.Utility
{
    /// <summary>
    /// Thread safe. A repository caching permissions in context of the current profile and loads them when needed
    /// </summary>
    public class PermissionRepository : IPermissionRepository
    {
        /// <summary>
        /// Permission names of the cached profile, matched by exact string. Null until a load
        /// succeeds, in which case institution checks return false.
        /// </summary>
        IEnumerable<string> permissions;
        /// <summary>
        /// Id whose permissions and flags are cached. Null forces the next check to reload;
        /// RefreshPermissions sets it only after both of its loads succeed.
        /// </summary>
        Guid? profileId;
        IDBUserService dbService;

        //  Updated in response to profileId updates
        bool institutionProfile = false;
        /// <summary>
        /// Returned for write-type names (those starting with Modify, and in the async path also
        /// Delete) when the list is bypassed.
        /// </summary>
        bool privateWriteAccess = false;

        /// <summary>
        /// Guards reads and writes of the cached profile id, so the compare-and-reload decision
        /// sees a consistent value.
        /// </summary>
        readonly object lockObject;

        public PermissionRepository(IDBUserService dbService, LocalDBStateInfo dbState)
        {
            this.dbService = dbService;

            lockObject = new object();

            if (dbState != null)
            {
                // Clearing the cached id on logout makes the next check reload instead of
                // answering from the previous user's cached permissions.
                dbState.LoggedOut += (s, e) => ForceReload();
            }
        }

        public void ForceReload()
        {
            lock (lockObject)
            {
                profileId = null;
            }
        }

        /// <summary>
        /// Produces "{access}_{module}"; for a module named M, access "Modify" yields "Modify_M".
        /// That string is what the Modify prefix tests and the list lookup later see.
        /// </summary>
        string BuildPermissionName(ProfileAccessModules module, string access)
        {
            string p = module.ToString();
            return $"{access}_{p}";
        }

        #region Sync
        public Task<bool> HasViewPermissionAsync(ProfileID profileId, ProfileAccessModules module)
        {
            var p = BuildPermissionName(module, "View");
            return HasPermissionAsync(profileId, p);
        }

        public bool HasViewPermission(ProfileID profileId, ProfileAccessModules module)
        {
            var p = BuildPermissionName(module, "View");
            return HasPermission(profileId, p);
        }

        public bool HasViewPermission(Guid profileId, ProfileAccessModules module)
        {
            var p = BuildPermissionName(module, "View");
            return HasPermission(profileId, p);
        }
        
        public bool HasPermission(Guid profileId, ProfileAdditionalPermissions permission)
        {
            return HasPermission(profileId, permission.ToString());
        }

        /// <summary>
        /// Passing organizationEvent false bypasses the list even for institution profiles. Passing
        /// true uses the list for institution profiles, as a plain check does.
        /// </summary>
        public bool HasEventPermission(Guid profileId, bool organizationEvent, ProfileAdditionalPermissions permission)
        {
            return HasPermission(profileId, permission.ToString(), organizationEvent);
        }

        public Task<bool> HasEventPermissionAsync(Guid profileId, bool organizationEvent, ProfileAdditionalPermissions permission)
        {
            return HasPermissionAsync(profileId, permission.ToString(), organizationEvent);
        }

        public Task<bool> HasPermissionAsync(Guid profileId, ProfileAdditionalPermissions permission)
        {
            return HasPermissionAsync(profileId, permission.ToString());
        }


        /// <summary>
        /// Fetches the permission strings for dbService.UserId and parses each one
        /// case-insensitively, dropping names that match no enum member. Any exception is
        /// swallowed, so a failure yields whatever was parsed so far, often an empty list.
        /// </summary>
        public async Task<IEnumerable<GlobalPermissions>> CurrentUserGlobalPermissions()
        {
            var gp = new List<GlobalPermissions>();
            try
            {
                var permResult = await dbService.GetUserGlobalPermissions(dbService.UserId);
                if (permResult != null)
                {
                    if (permResult != null) {
                        foreach (var perm in permResult)
                        {
                            GlobalPermissions parseRes;
                            if (Enum.TryParse<GlobalPermissions>(perm, true, out parseRes))
                            {
                                gp.Add(parseRes);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }

            return gp;
        }

        /// <summary>
        /// Non-organization users get CreateProfile alone, with no server call. Organization users
        /// have the same global permission strings parsed as LocationPermissions, again dropping
        /// unknown names and swallowing errors.
        /// </summary>
        public async Task<IEnumerable<LocationPermissions>> CurrentUserLocationPermissions()
        {
            var lp = new List<LocationPermissions>();
            if (!dbService.OrganizationUser)
            {
                lp.Add(LocationPermissions.CreateProfile);
            }
            else
            {


                try
                {
                    var permResult = await dbService.GetUserGlobalPermissions(dbService.UserId);
                    if (permResult != null)
                    {
                        if (permResult != null)
                        {
                            foreach (var perm in permResult)
                            {
                                LocationPermissions parseRes;
                                if (Enum.TryParse<LocationPermissions>(perm, true, out parseRes))
                                {
                                    lp.Add(parseRes);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
            return lp;
        }

        public bool HasModifyPermission(ProfileID profileId, ProfileAccessModules module)
        {
            var p = BuildPermissionName(module, "Modify");
            return HasPermission(profileId, p);
        }

        public bool HasModifyPermission(Guid profileId, ProfileAccessModules module)
        {
            var p = BuildPermissionName(module, "Modify");
            return HasPermission(profileId, p);
        }

        /// <summary>
        /// True when any id in the set grants the name; an empty Ids set gives false. Each id may
        /// trigger its own reload, because the cache holds one profile at a time.
        /// </summary>
        bool HasPermission(ProfileID profileId, string permissionName)
        {
            return profileId.Ids.Any(pId => HasPermission(pId, permissionName));
        }
        #endregion

        #region Async
        public async Task<bool> HasModifyPermissionAsync(ProfileID profileId, ProfileAccessModules module)
        {
            var p = BuildPermissionName(module, "Modify");
            return await HasPermissionAsync(profileId, p);
        }

        public async Task<bool> HasPermissionAsync(Guid profileId, LocationPermissions permission)
        {
            return await HasPermissionAsync(profileId, permission.ToString());
        }

        public async Task<bool> HasDeleteEventPermissionAsync(Guid profileId, bool organizationEvent)
        {
            return await HasPermissionAsync(profileId, LocationPermissions.Delete_Events.ToString(), organizationEvent);
        }

        /// <summary>
        /// Not tied to a profile. A non-organization user is granted CreateProfile only, while an
        /// organization user needs the permission in the parsed location list, which is fetched
        /// again on every call.
        /// </summary>
        public async Task<bool> HasPermissionAsync(LocationPermissions permission)
        {
            bool res = false;
            if (!dbService.OrganizationUser) {
                if(permission == LocationPermissions.CreateProfile)
                {
                    res = true;
                }
            }
            else
            {
                var perms = await CurrentUserLocationPermissions();

                res = perms.Any(p => p == permission);
            }
            return res;
        }

        public async Task<bool> HasModifyPermissionAsync(Guid profileId, ProfileAccessModules module)
        {
            var p = BuildPermissionName(module, "Modify");
            return await HasPermissionAsync(profileId, p);
        }

        /// <summary>
        /// Checks ids one after another and stops at the first grant, so later ids are neither
        /// loaded nor checked.
        /// </summary>
        async Task<bool> HasPermissionAsync(ProfileID profileId, string permissionName)
        {
            foreach (var pId in profileId.Ids)
            {
                if (await HasPermissionAsync(pId, permissionName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Blocking variant. It runs the reload on the thread pool and waits for it, so Forbidden
        /// or Unauthorized errors from RefreshPermissions reach the caller wrapped in an
        /// AggregateException thrown by Wait.
        /// </summary>
        bool HasPermission(Guid profileId, string permissionName, bool? organizationEvent = null)
        {
            var refreshPermission = false;
            lock (lockObject)
            {
                refreshPermission = !this.profileId.HasValue || (this.profileId.Value != profileId);
            }

            if (refreshPermission)
            {
                var t = Task.Run(() => RefreshPermissions(profileId));

                try
                {
                    t.Wait();
                }
                catch (Exception e)
                {
                    throw;
                }

                // A failed load answers false rather than falling back to the stale cache.
                if (!t.Result)
                {
                    return false;
                }
            }

            // With the default null, organizationEvent == false is not met, so only a
            // non-institution profile takes this branch.
            if (!institutionProfile || organizationEvent == false)
            {
                if (permissionName == ProfileAdditionalPermissions.SetupDevice.ToString())
                {
                    return true;
                }
                else
                {
                    // Only Modify-prefixed names follow write access in this blocking path; a
                    // Delete_ name falls to the else and is granted.
                    if (permissionName.StartsWith("Modify"))
                    {
                        return privateWriteAccess;
                    }
                    else return true;
                }
            }

            // Institution profiles need an exact entry in the loaded list.
            return this.permissions?.Contains(permissionName) == true;
        }


        async Task<bool> HasPermissionAsync(Guid profileId, string permissionName, bool? organizationEvent = null)
        {
            var refreshPermission = false;
            lock (lockObject)
            {
                refreshPermission = !this.profileId.HasValue || (this.profileId.Value != profileId);
            }

            if (refreshPermission)
            {
                if (!await RefreshPermissions(profileId))
                {
                    return false;
                }
            }

            if (!institutionProfile || organizationEvent == false)
            {
                if (permissionName == ProfileAdditionalPermissions.SetupDevice.ToString())
                {
                    return true;
                }
                else
                {
                    // Delete_Events from HasDeleteEventPermissionAsync lands here for private
                    // profiles and follows write access.
                    if (permissionName.StartsWith("Modify") ||
                        permissionName.StartsWith("Delete"))
                    {
                        return privateWriteAccess;
                    }
                    return true;
                }
            }

            return this.permissions?.Contains(permissionName) == true;
        }
        #endregion

        /// <summary>
        /// Two steps, in order. First the profile is loaded for its two flags; then its permission
        /// names are loaded. A missing profile still counts as loaded: unless the configuration is
        /// DisplayOnly, the current page is dismissed and an error toast is shown for 3000 ms, and
        /// the permission load then proceeds. Any other profile error returns false. Forbidden or
        /// Unauthorized on the permission load is rethrown, and other errors return false. Because
        /// the id is recorded last, any failure leaves it unchanged, so the next check for this
        /// profile tries again.
        /// </summary>
        async Task<bool> RefreshPermissions(Guid profileId)
        {
            bool profileLoaded = true;
            try
            {
				var profile = await dbService.GetProfileAsync(profileId);
				institutionProfile = profile.InstitutionProfile;
				privateWriteAccess = profile.WriteAccess;

            }
            catch (Exception e)
            {
                profileLoaded = false;
                if(e is WebExceptionWithStatus && 
                   (e as WebExceptionWithStatus).ErrorData == ResponseErrorUserData.ProfileDoesNotExist)
                {
                    profileLoaded = true;
                    if (!Configuration.Current.DisplayOnly)
                    {
                        ApplicationController.viewLoader.DissmisCurrentPage();
                        Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
                    }
                    
                }
            }

            if (!profileLoaded)
                return false;

            try
            {
                // Selects the profile on the service before asking for its permissions, so the
                // names belong to this profile.
                this.permissions = await dbService.SelectProfile(profileId).GetUserProfilePermissions();
            }
            catch (Exception e)
            {
                var webE = e as WebExceptionWithStatus;
                if (webE != null && 
                    (webE.StatusCode == HttpStatusCode.Forbidden || webE.StatusCode == HttpStatusCode.Unauthorized))
                    throw;

                return false;
            }

           

            lock (lockObject)
            {
                this.profileId = profileId;
            }

            return true;
        }
    }
}
