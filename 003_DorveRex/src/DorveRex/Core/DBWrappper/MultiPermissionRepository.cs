
/*
 * Combines several permission repositories, one per profile id, into a single
 * IPermissionRepository. The constructor stores a factory that returns a dictionary of services
 * keyed by profile id. Every method calls that factory again, so each call uses whatever services
 * it returns at that moment. Current-user queries merge results from all services and drop
 * duplicates. Profile-specific checks go to the service whose key matches the id, and
 * multi-profile checks pass if any contained id passes.
 */
using DorveRex.Core.Utility;

using JaltaLin.Contracts;

using System;
using System.Collections.Generic;
using System.Linq;



using System.Threading.Tasks;



namespace DorveRex.Core.DBWrappper {
	class MultiPermissionRepository : IPermissionRepository {

		Func<Dictionary<Guid, IDBMultiProfileService>> subDBs;

		public MultiPermissionRepository (Func<Dictionary<Guid, IDBMultiProfileService>> subDBs) {

			this.subDBs = subDBs;

		}

		public async Task<IEnumerable<GlobalPermissions>> CurrentUserGlobalPermissions () {

			List<GlobalPermissions> items = new List<GlobalPermissions> ();

			foreach (var service in subDBs ())

				items.AddRange (await service.Value.PermissionRepository.CurrentUserGlobalPermissions ());

			// Distinct relies on the element type's equality, so a permission granted by two
			// services appears once; with no services the result is empty.
			return items.Distinct ();

		}



		public async Task<IEnumerable<LocationPermissions>> CurrentUserLocationPermissions () {

			List<LocationPermissions> items = new List<LocationPermissions> ();

			foreach (var service in subDBs ())

				items.AddRange (await service.Value.PermissionRepository.CurrentUserLocationPermissions ());

			return items.Distinct ();

		}



		/// <summary>
		/// Services are awaited one after another, and the first true returns without querying the
		/// rest; false when there are no services or none grants it.
		/// </summary>
		public async Task<bool> HasPermissionAsync (LocationPermissions permission) {

			foreach (var service in subDBs ())

				if (await service.Value.PermissionRepository.HasPermissionAsync (permission))

					return true;

			return false;

		}



		public void ForceReload () {

			foreach (var service in subDBs ().Values)

				service.PermissionRepository.ForceReload ();

		}



		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for an id with no service, so every
		/// single-profile check below fails that way for unknown ids.
		/// </summary>
		IPermissionRepository ForProfile (Guid profileId) {

			return subDBs ()[profileId].PermissionRepository;

		}



		public bool HasModifyPermission (Guid profileId, ProfileAccessModules module)

			=> ForProfile (profileId).HasModifyPermission (profileId, module);



		/// <summary>
		/// Any stops at the first id that grants the permission, and an empty Ids yields false.
		/// </summary>
		public bool HasModifyPermission (ProfileID profileID, ProfileAccessModules module)

			=> profileID.Ids.Any (pId => ForProfile (pId).HasModifyPermission (pId, module));



		public Task<bool> HasModifyPermissionAsync (Guid profileId, ProfileAccessModules module)

			=> ForProfile (profileId).HasModifyPermissionAsync (profileId, module);



		public async Task<bool> HasModifyPermissionAsync (ProfileID profileID, ProfileAccessModules module) {

			// Unlike the synchronous overload, every id's check is started and awaited together,
			// so all are queried even when an early one grants; one faulted task makes WhenAll
			// throw.
			var results = await Task.WhenAll (profileID.Ids.Select (pId => ForProfile (pId).HasModifyPermissionAsync (pId, module)));

			return results.Any (r => r);

		}



		public bool HasPermission (Guid profileId, ProfileAdditionalPermissions permission)

			=> ForProfile (profileId).HasPermission (profileId, permission);



		public bool HasEventPermission (Guid profileId, bool organizationEvent, ProfileAdditionalPermissions permission)

			=> ForProfile (profileId).HasEventPermission (profileId, organizationEvent, permission);



		public Task<bool> HasEventPermissionAsync (Guid profileId, bool organizationEvent, ProfileAdditionalPermissions permission)

			=> ForProfile (profileId).HasEventPermissionAsync (profileId, organizationEvent, permission);



		public Task<bool> HasPermissionAsync (Guid profileId, ProfileAdditionalPermissions permission)

			=> ForProfile (profileId).HasPermissionAsync (profileId, permission);



		/// <summary>
		/// Each id is wrapped in a SingleProfileID, so the inner repository checks one profile at a
		/// time.
		/// </summary>
		public bool HasViewPermission (ProfileID profileID, ProfileAccessModules module)

			=> profileID.Ids.Any (pId => ForProfile (pId).HasViewPermission (new SingleProfileID(pId), module));



		public bool HasViewPermission (Guid profileId, ProfileAccessModules module)

			=> ForProfile (profileId).HasViewPermission (profileId, module);



		public async Task<bool> HasViewPermissionAsync (ProfileID profileId, ProfileAccessModules module) {

			var results = await Task.WhenAll (profileId.Ids.Select (pId => ForProfile (pId).HasViewPermissionAsync (new SingleProfileID(pId), module)));

			return results.Any (r => r);

		}



		public Task<bool> HasPermissionAsync (Guid profileId, LocationPermissions permission)

			=> ForProfile (profileId).HasPermissionAsync (profileId, permission);



		public Task<bool> HasDeleteEventPermissionAsync (Guid profileId, bool organizationEvent)

			=> ForProfile (profileId).HasDeleteEventPermissionAsync (profileId, organizationEvent);

	}

}
