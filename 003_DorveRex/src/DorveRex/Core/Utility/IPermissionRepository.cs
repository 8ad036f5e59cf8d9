/*
 * Answers permission questions for the current user: global and location permission lists, and
 * per-profile view, modify, event and additional permissions. Several checks come in both sync and
 * async forms, and some accept the profile as either a Guid or a ProfileID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JaltaLin.Contracts;

namespace DorveRex.Core.Utility
{
    public interface IPermissionRepository
    {
        Task<IEnumerable<GlobalPermissions>> CurrentUserGlobalPermissions();
        Task<IEnumerable<LocationPermissions>> CurrentUserLocationPermissions();
        void ForceReload();
        bool HasModifyPermission(Guid profileId, ProfileAccessModules module);
        bool HasModifyPermission(ProfileID profileId, ProfileAccessModules module);
        Task<bool> HasModifyPermissionAsync(Guid profileId, ProfileAccessModules module);
        Task<bool> HasModifyPermissionAsync(ProfileID profileId, ProfileAccessModules module);
        bool HasPermission(Guid profileId, ProfileAdditionalPermissions permission);
        /// <summary>
        /// Combines a profile, an organization-event flag and an additional permission in one
        /// check.
        /// </summary>
        bool HasEventPermission(Guid profileId, bool organizationEvent, ProfileAdditionalPermissions permission);
        Task<bool> HasEventPermissionAsync(Guid profileId, bool organizationEvent, ProfileAdditionalPermissions permission);
        Task<bool> HasPermissionAsync(Guid profileId, ProfileAdditionalPermissions permission);
        bool HasViewPermission(ProfileID profileId, ProfileAccessModules module);
        bool HasViewPermission(Guid profileId, ProfileAccessModules module);
        Task<bool> HasViewPermissionAsync(ProfileID profileId, ProfileAccessModules module);
        /// <summary>
        /// An overload with no profile: it checks a location permission on its own.
        /// </summary>
        Task<bool> HasPermissionAsync(LocationPermissions permission);
        /// <summary>
        /// Async only. No synchronous delete-event check is declared.
        /// </summary>
        Task<bool> HasDeleteEventPermissionAsync(Guid profileId, bool organizationEvent);
        /// <summary>
        /// The same location permission check, scoped to a profile by Guid.
        /// </summary>
        Task<bool> HasPermissionAsync(Guid profileId, LocationPermissions permission);
    }
}
