/*
 * Talks to the remote web API for one signed-in user. Nearly every method builds a WebResource
 * from the current AuthService token, a relative path and an anonymous object of parameters, sends
 * a GET, POST, PUT or DELETE, and maps the returned contracts into local models. Login state lives
 * in the staticAuthorization field. The authorisation property throws ServerLoggedOutException
 * when that field is null, so any call that reads it fails once Logout has cleared it, while
 * IsLoggedIn, UserId and CountryCode read the field directly and do not throw. The authenticate
 * and register methods return new WebAPIService instances that carry their own token, and calls
 * covering linked profiles go through LinkedProfileSolver, which queries each linked id in turn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core.Business;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using DorveRex.Core.LocalModel.ToDoTasks;
using DorveRex.Core.Utility;
using JaltaLin;
using JaltaLin.API.Contracts;
using JaltaLin.API.Contracts.ToDoTask;
using JaltaLin.API.Results;
using JaltaLin.Contracts;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace DorveRex.Core.DBWrappper
{
	/// <summary>
	/// Implements the user, global, video signalling and single- and multi-profile service
	/// interfaces over HTTP. An instance without a token can still run the calls that pass a null
	/// token, such as registration, password reset, consent text and error upload, and the
	/// Authenticate methods that produce logged-in instances.
	/// </summary>
	public class WebAPIService : MultiProfileService, IDBUserService, IDBGlobalService, IDBVideoSignallingService, IDBMultiProfileService, IDBSingleProfileService
    {
        #region -- Static service handlers

        /// <summary>
        /// The login token of this instance; null means logged out. Members that must not throw
        /// while logged out (UserId, CountryCode, UsingDeviceUser, IsLoggedIn) read this field
        /// directly instead of going through authorisation.
        /// </summary>
        private AuthService staticAuthorization;

	    /// <summary>
	    /// Creates a logged-out instance. The authenticate methods create one this way and then
	    /// assign its token.
	    /// </summary>
	    public WebAPIService()
        {

        }

	    /// <summary>
	    /// Creates an instance that already holds the given token. It is used for clones and for
	    /// the results of ad hoc and device authentication.
	    /// </summary>
	    private WebAPIService(AuthService authorization)
	    {
	        authorisation = authorization;
	    }

	    /// <summary>
	    /// Clone for the base class. The new instance gets the same token object and the same
	    /// permission repository reference, so permissions loaded through one are seen by the
	    /// other. If _PermissionRepository is still null here, each instance later builds its own.
	    /// Reading authorisation throws when logged out, so cloning needs a login.
	    /// </summary>
	    protected override MultiProfileService NewMultiInstance()
	    {
	        return new WebAPIService(authorisation)
	        {
	            _PermissionRepository = _PermissionRepository
	        };
	    }

        /// <summary>
        /// Clones the same way as NewMultiInstance, returned as a single-profile service that
        /// shares the token and the permission repository.
        /// </summary>
        protected override SingleProfileService NewSingleInstance()
	    {
	        return new WebAPIService(authorisation)
	        {
	            _PermissionRepository = _PermissionRepository
	        };
	    }
        #endregion

        #region IDBUserService implementation

        /// <summary>
        /// Reads through authorisation, so it throws when logged out; the ?. only covers a token
        /// that has no UserData.
        /// </summary>
        public DateTime? PinExpiresUtc => authorisation?.UserData?.PinExpiresUtc;

        /// <summary>
        /// Gives Guid.Empty when logged out instead of throwing.
        /// </summary>
        public Guid UserId => staticAuthorization == null ? Guid.Empty : staticAuthorization.UserId;

	    public event EventHandler DataHasChanged;
        /// <summary>
        /// Gatekeeper for the token. Reading it while staticAuthorization is null throws
        /// ServerLoggedOutException, and that is how nearly every API call below fails once the
        /// user is logged out. Setting it, including to null in Logout, writes the field directly.
        /// </summary>
        private AuthService authorisation
	    {
	        get
	        {
	            // Copies the field into a local, so the null check and the return use the same
	            // value even if the field is reassigned between them.
	            var temp = staticAuthorization;
	            if (temp == null)
	            {
	                throw new ServerLoggedOutException("Remote Server logged out.");
	            }

	            return temp;
	        }
	        set => staticAuthorization = value;
	    }

	    /// <summary>
	    /// Gives an empty string when logged out instead of throwing.
	    /// </summary>
	    public string CountryCode => staticAuthorization == null ? string.Empty : staticAuthorization.CountryCode;

	    /// <summary>
	    /// Builds a new one-element list on every read, so changes made to the returned list are
	    /// not kept. Throws when logged out.
	    /// </summary>
	    public List<string> VideoAccounts => new List<string> { authorisation.VideoAccount };

	    public UserLogin UserData => authorisation.UserData;

	    /// <summary>
	    /// True only when logged in, UserData is present and DeviceUserId is non-empty. Every step
	    /// is null-checked, so it never throws.
	    /// </summary>
	    public bool UsingDeviceUser => staticAuthorization != null && staticAuthorization.UserData != null && !string.IsNullOrEmpty(staticAuthorization.UserData.DeviceUserId);

        #region - Permissions

        /// <summary>
        /// Throws ServerLoggedOutException when logged out; a null UserData raises
        /// NullReferenceException.
        /// </summary>
        public bool OrganizationUser => authorisation.UserData.OrganizationUser;

	    private IPermissionRepository _PermissionRepository;
	    /// <summary>
	    /// Built on first read with this service and a null LocalDBStateInfo. A value copied in by
	    /// NewMultiInstance or NewSingleInstance, or set from outside, is used instead.
	    /// </summary>
	    public IPermissionRepository PermissionRepository
	    {
	        get
	        {
	            // The cast gives the null argument the LocalDBStateInfo type, so overload
	            // resolution picks the constructor that takes that type.
	            return _PermissionRepository ??
	                   (_PermissionRepository = new PermissionRepository(this, (LocalDBStateInfo) null));
	        }
	        set => _PermissionRepository = value;
	    }

		#endregion

		/// <summary>
		/// Runs listProvider once for each id in profileId.Ids, awaiting each call before starting
		/// the next, and joins the results in id order. For Ids {A, B}, where A yields two items
		/// and B one, the result is A1, A2, B1. No ids gives an empty list. If any call throws, the
		/// exception propagates and the items gathered so far are dropped.
		/// </summary>
		protected async Task<IEnumerable<T>> LinkedProfileSolver<T>(ProfileID profileId,
			Func<Guid, Task<IEnumerable<T>>> listProvider)
		{
			var profileIds = profileId.Ids;
			var items = new List<T>();
			foreach (var linkedProfileId in profileIds)
			{
				// AddRange enumerates the provider's sequence here, so lazy Select projections in
				// the callers, such as setting HasTasks, run at this point, once per item.
				items.AddRange(await listProvider(linkedProfileId));
			}
			return items;
		}

		public Task SetCurrentUserLanguage(string userPreferredLanguage)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Makes sure the device has a push registration on the server and returns its id, or null
        /// when the last upsert did not answer 200 OK. An existing id is updated first; if the
        /// server answers 410 Gone, a new id is fetched and upserted. For example, an existing id
        /// answered with Gone and a new id answered with OK returns the new id. Any other status
        /// for the existing id, such as 404, is not retried and yields null.
        /// </summary>
        public async Task<string> PNGetRegistration(string handle, string platform, string existingRegistrationId)
        {
            var deviceInfo = new PNDeviceRegistrationContract
            {
                Platform = platform,
                Handle = handle,
            };

            // Unused is a sentinel meaning no upsert has completed. It is never OK, so a failure
            // before the first upsert returns null.
            var statusCode = HttpStatusCode.Unused;

            var registrationId = existingRegistrationId;
            try
            {
                if (registrationId != null)
                {
					statusCode = await upsertRegistration(registrationId, deviceInfo);
					if (statusCode == HttpStatusCode.Gone)
					{
						registrationId = null;
					}
				}
				if (registrationId == null)
				{
					registrationId = await retrieveRegistrationIdOrRequestNewOne(handle, platform);
					statusCode = await upsertRegistration(registrationId, deviceInfo);
				}

            }
            catch (Exception e)
            {
                // An exception can only interrupt a path where statusCode is not yet OK, so the
                // method returns null after any failure.
                registrationId = null;
            }

            // Returns the id only when the last completed upsert answered OK.
            return statusCode == HttpStatusCode.OK ? registrationId : null;
        }

        /// <summary>
        /// PUTs the device's platform and handle as UTF-8 JSON to pushNotifications, with the id as
        /// a query value, and returns the HTTP status. HttpClient.PutAsync does not throw on
        /// non-success codes, so the caller decides what Gone or any other code means.
        /// </summary>
        private async Task<HttpStatusCode> upsertRegistration(string registrationId, PNDeviceRegistrationContract deviceInfo)
        {
            var deviceInfoJson = JsonConvert.SerializeObject(deviceInfo);
            var resource = new WebResource(authorisation, "pushNotifications", new { id = registrationId }, null, null);
            var result = await resource.HttpClient.PutAsync(resource.RequestUri,
                new StringContent(deviceInfoJson, Encoding.UTF8, "application/json"));
            return result.StatusCode;
        }

        /// <summary>
        /// POSTs an empty body with the handle, the platform and the app installation id, and
        /// returns the id the server sends back.
        /// </summary>
        private async Task<string> retrieveRegistrationIdOrRequestNewOne(string handle, string platform)
        {
            var resource = new WebResource(authorisation, "pushNotifications",
            new { handle, platform, installationId = Configuration.Current.AppInstallationId }, null, null);
            string registrationId = await resource.Post("");
            // Strips leading and trailing double quotes, so a body reading "abc" with quotes
            // becomes abc; quotes inside the text are kept.
            registrationId = registrationId.Trim(new char[]{'"'});
            return registrationId;
        }

        /// <summary>
        /// Deletes the registration and returns true. Any failure gives false instead of an
        /// exception, including ServerLoggedOutException, because authorisation is read inside the
        /// try.
        /// </summary>
        public async Task<bool> PNUnregistration(string registrationId, string platform)
        {
            try
            {
                var token = authorisation;
                var resource = new WebResource(token, "pushNotifications",
                    new {registrationId, platform}, null, null);
                await resource.Delete();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// This method is not async, and authorisation is read before the request starts. A
        /// logged-out caller therefore gets ServerLoggedOutException thrown from the call itself
        /// rather than inside the returned task.
        /// </summary>
        public Task PNClearRegistrations(string handle, string platform)
        {
            var resource = new WebResource(authorisation, "pushNotifications/clearAllForDevice",
                new {handle, platform});
            return resource.Post(string.Empty);
        }

        /// <summary>
        /// Uploads the error stream with a null token, so it works while logged out.
        /// </summary>
        public async Task SendError(Stream errorContents)
        {
            await new WebResource(null, "errorLog").Put(errorContents);
        }

        /// <summary>
        /// Full sync query. Each version is the last one the client saw for that area, so the
        /// server can return only what changed since then. The client's current UTC time goes along
        /// with it.
        /// </summary>
        internal async Task<ChangesContract> GetChanges(Guid profileId, int userConfigVersion, int profileConfigVersion,
            int screenMessagesVersion, int eventSchedulesVersion, int eventInfoVersion, int galleryImagesVersion,
            int infoCardsVersion, int organizationGalleryImageVersion)
        {
            // Every version is sent as a query value; clientUtcTime is captured when the parameter
            // object is built.
            return await new WebResource(authorisation, "sync",
                new {
                    profileId,
                    userConfigVersion,
                    profileConfigVersion,
                    screenMessagesVersion,
                    eventSchedulesVersion,
                    eventInfoVersion,
                    galleryImagesVersion,
                    infoCardsVersion,
                    clientUtcTime = DateTime.UtcNow,
                    organizationGalleryImageVersion}).Get<ChangesContract>();
        }
        
        /// <summary>
        /// A lighter sync query that carries only the user config version and the app's display
        /// version from the global ApplicationInfo instance.
        /// </summary>
        internal async Task<ChangesContract> GetChanges(int userConfigVersion)
        {
            var version = Dependentor.ApplicationInfo.GlobalInstance.GetVersion();
            
            return await new WebResource(authorisation, "sync", new { userConfigVersion, displayVersion = version}).Get<ChangesContract>();
        }

        /// <summary>
        /// Fetches only the profile configuration changes after profileConfigVersion, through the
        /// same sync path.
        /// </summary>
        internal async Task<ProfileConfigSync> GetModifiedConfigAsync(Guid profileId, int profileConfigVersion)
        {
            return await new WebResource(authorisation, "sync", new {profileId, profileConfigVersion}).Get<ProfileConfigSync>();
        }

        /// <summary>
        /// Passes the last gallery image version seen for this profile and returns the server's
        /// SyncResult.
        /// </summary>
        internal Task<SyncResult<GalleryImageContract>> GetModifiedGalleryImages(Guid profileId, int version)
        {
            return new WebResource(authorisation, "galleryImages", new { profileId, version}).Get<SyncResult<GalleryImageContract>>();
        }

		/// <summary>
		/// Same shape for organization gallery images; galleryImagesVersion is sent as the version
		/// query value.
		/// </summary>
		internal Task<SyncResult<GalleryImageContract>> GetOrganizationModifiedGalleryImages(Guid profileId, int galleryImagesVersion)
		{
			return new WebResource(authorisation, "organizationGalleryImages", new { profileId, version = galleryImagesVersion }).Get<SyncResult<GalleryImageContract>>();
		}

		/// <summary>
		/// Same delta pattern for info cards of one profile.
		/// </summary>
		internal Task<SyncResult<InfoCardContract>> GetModifiedInfoCards(Guid profileId, int version)
        {
            return new WebResource(authorisation, "infoCards", new { profileId, version }).Get<SyncResult<InfoCardContract>>();
        }

	    /// <summary>
	    /// Clears the login locally, then tells the server, and does nothing when already logged
	    /// out. The token is captured first: authorisation throws once the field is cleared, and
	    /// the captured copy is still needed to remove the stored login and to sign the server
	    /// logout. The server call runs on Task.Run without being awaited, so Logout returns
	    /// without waiting for it.
	    /// </summary>
	    public async Task Logout(bool deleteLocalDBFile = true)
		{
			Trace.WriteLine($"WebAPIService.Logout, deleteLocalDBFile: {deleteLocalDBFile}, IsLoggedIn: {IsLoggedIn()}");
			if (IsLoggedIn())
			{
				var authorisationWas = authorisation;
				Trace.WriteLine($"WebAPIService.Logout, authorisation exists: {authorisation != null}, logging out");
				// Lets the token run its own logout before the field is cleared.
				authorisation?.Logout();

			    // Through the setter this clears staticAuthorization. IsLoggedIn then reports
			    // false, and later API calls on this instance throw ServerLoggedOutException.
			    authorisation = null;
			    
			    try
			    {
                    Trace.WriteLine($"WebAPIService.Logout, removing user login: {authorisationWas?.UserId}");
                    // Removes this user's stored login from Configuration, so
                    // AuthenticateWebAPIUser(Guid) no longer finds it.
                    Configuration.Current.RemoveUserLogin(authorisationWas.UserId);
                }
                catch (Exception ex)
                {
                    throw;
                }

			    // Fire-and-forget request that uses the captured token, since authorisation would
			    // now throw; Logout does not observe its outcome.
			    Task.Run(() => new WebResource(authorisationWas, "account/Logout").Post(string.Empty).IgnoreException());
			}
		}

        /// <summary>
        /// Synchronous wrapper around the token's async check. The check runs on a thread-pool
        /// thread while the caller blocks on Result, so its continuations do not need the caller's
        /// synchronization context. A failure surfaces as an AggregateException from Result.
        /// </summary>
        public bool CheckRefreshToken()
        {
            return Task.Run(async () =>
            {
                if (authorisation != null)
                {
                    return await authorisation.CheckRefreshToken();
                }
                return false;
            }).Result;
        }

        #endregion

        #region AuthService

        /// <summary>
        /// Restores a saved login synchronously, despite the name. Returns null when the login has
        /// no access token. The token comes from AuthService.GetAuthentication and is placed on a
        /// fresh instance, so this instance stays unchanged.
        /// </summary>
        public IDBUserService AutoAuthenticateAsync(UserLogin data)
        {
            if (string.IsNullOrEmpty(data.AuthorizationAccessToken))
            {
                return null;
            }

            // The secure-device check runs before any token is built, so a stored login that
            // demands a secure device is refused with DeviceNotSecure on a device the platform
            // reports as unsecured.
            if (data.OnlySecureDeviceAllowed && !Dependentor.Platform.GlobalInstance.IsDeviceSecure())
            {
                throw new AuthService.AuthenticationError(AuthService.AuthResult.DeviceNotSecure);
            }

            var x = new WebAPIService();
            x.authorisation = AuthService.GetAuthentication(data);
            return x.authorisation != null ? x : null;
        }

        /// <summary>
        /// Looks up the stored UserLogin for userId in Configuration and authenticates with it;
        /// returns null when nothing is stored.
        /// </summary>
        public static IDBUserService AuthenticateWebAPIUser(Guid userId)
        {
            var userLogin = Configuration.Current.GetUserLogin(userId);
            Trace.WriteLine($"GetWebAPIForUserLogin: userLogin: {userLogin != null}");
            return userLogin != null ? AuthenticateWebAPIUser(userLogin) : null;
        }

        /// <summary>
        /// Unlike AutoAuthenticateAsync, this does no secure-device check and returns the instance
        /// whatever GetWebAPIAuthentication gives. If that is null, the instance reports IsLoggedIn
        /// false. It returns null only when the login has no access token.
        /// </summary>
        public static IDBUserService AuthenticateWebAPIUser(UserLogin userLogin)
        {
            if (string.IsNullOrEmpty(userLogin.AuthorizationAccessToken))
            {
                return null;
            }

            var x = new WebAPIService
            {
                authorisation = AuthService.GetWebAPIAuthentication(userLogin)
            };

            return x;
        }

        #endregion

        #region IDBGlobalService

        /// <summary>
        /// Each AuthenticateUserAsync overload builds a new instance and fills it from a static
        /// AuthService call. It therefore works on any instance, logged in or not, and never
        /// changes this one. It returns null when AuthService gives no token, and AuthService
        /// exceptions pass to the caller.
        /// </summary>
        public async Task<IDBUserService> AuthenticateUserAsync(string externalCode, Guid? organizationId)
        {
            try
            {
                var newDb = new WebAPIService();

                var auth = await AuthService.GetAuthenticationExternal(externalCode, organizationId);
                newDb.authorisation = auth;

                return auth != null ? newDb : null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Login with password, one-time password and optional organization, using the same
        /// new-instance pattern.
        /// </summary>
        public async Task<IDBUserService> AuthenticateUserAsync(string login, string password, string otp,
            Guid? organizationId)
		{
			try
			{
                var newDb = new WebAPIService();

				var auth = await AuthService.GetAuthentication(login, password, otp, organizationId);
				newDb.authorisation = auth;

                return auth != null ? newDb : null;
			}
			catch (Exception ex)
			{
                throw;
			}
		}

		/// <summary>
		/// PIN login, using the same new-instance pattern as the overloads above.
		/// </summary>
		public async Task<IDBUserService> AuthenticateUserAsync(string login, string PIN, Guid? organizationId)
        {
            try
            {
                var newDb = new WebAPIService();
                var auth = await AuthService.GetAuthentication(login, PIN, organizationId);
                newDb.authorisation = auth;

                return auth != null ? newDb : null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

		/// <summary>
		/// Unlike AuthenticateUserAsync, ad hoc logins go through this instance's token, so this
		/// instance must be logged in or ServerLoggedOutException is thrown. The result wraps the
		/// ad hoc token in a new instance, and this one stays logged in as before.
		/// </summary>
		public async Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string login, string password, string otp)
        {
            try
            {
				var adHocAuthorisation = await authorisation.AuthenticateAdhoc(login, password, otp);
                return adHocAuthorisation != null ? new WebAPIService(adHocAuthorisation) : null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

		/// <summary>
		/// Ad hoc login by code and PIN through the current token.
		/// </summary>
		public async Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string code, string PIN)
        {
            try
            {
				var adHocAuthorisation = await authorisation.AuthenticateAdhoc(code, PIN);
				return adHocAuthorisation != null ? new WebAPIService(adHocAuthorisation) : null;
			}
            catch (Exception ex)
            {
                throw;
            }
        }
        
	    /// <summary>
	    /// Ad hoc login by external token through the current token.
	    /// </summary>
	    public async Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string externalToken)
	    {
	        try
	        {
	            var adHocAuthorisation = await authorisation.AuthenticateAdhoc(externalToken);
	            return adHocAuthorisation != null ? new WebAPIService(adHocAuthorisation) : null;
	        }
	        catch (Exception ex)
	        {
	            throw;
	        }
	    }
        
        /// <summary>
        /// Checks the field directly, so it never throws.
        /// </summary>
        public bool IsLoggedIn()
        {
            return staticAuthorization != null;
        }

        #endregion IDBGlobalService

        #region IDBUserService

		/// <summary>
		/// Needs a selected profile: profileId.Value throws when it has no value.
		/// </summary>
		public async Task<IEnumerable<string>> GetUserProfilePermissions()
		{
			return await new WebResource(authorisation, "profilePermissions", new{ profileId = profileId.Value}).Get<IEnumerable<string>>();
		}

		public async Task<IEnumerable<string>> GetUserGlobalPermissions(Guid userId)
		{
			return await new WebResource(authorisation, "userGlobalPermissions").Get<IEnumerable<string>>();
		}

		/// <summary>
		/// Registers with a null token. A preferred language longer than one character is cut to
		/// its first two letters in lower case: "en_GB" becomes "en" and "DE" becomes "de". Null
		/// and one-character values are sent as given. The password is sent as both Password and
		/// ConfirmPassword.
		/// </summary>
		public async Task RegisterUser(string email, string password, string displayName, string phoneNumber, string preferredLanguage,
			string promoCode)
		{
			// e.g. en_GB only not locale
			if (preferredLanguage != null && preferredLanguage.Length > 1)
			{
				preferredLanguage = preferredLanguage.Substring(0, 2).ToLower();
			}
			await new WebResource(null, "account/register", new { view="mobile" }).Post(new RegisterBindingModel
			{
				Email = email,
				Password = password,
				ConfirmPassword = password,
				DisplayName = displayName,
				PhoneNumber = phoneNumber,
				PreferredLanguage = preferredLanguage,
				PromoCode = promoCode
			});
		}

		/// <summary>
		/// Trims the language like RegisterUser, but adds the invitation token and leaves out the
		/// view=mobile query value.
		/// </summary>
		public async Task RegisterInvitedUser(string email, string password, string displayName, string phoneNumber, string token, string preferredLanguage,
			string promoCode)
		{
			// e.g. en_GB only not locale
			if (preferredLanguage != null && preferredLanguage.Length > 1)
			{
				preferredLanguage = preferredLanguage.Substring(0, 2).ToLower();
			}
			await new WebResource(null, "account/register").Post(new RegisterBindingModel
			{
				Email = email,
				Password = password,
				ConfirmPassword = password,
				DisplayName = displayName,
				PhoneNumber = phoneNumber,
                Token = token,
				PreferredLanguage = preferredLanguage,
				PromoCode = promoCode
			});
		}

        /// <summary>
        /// Creates a device user through a static AuthService call, so no current login is needed.
        /// Returns a new instance holding that token, or null.
        /// </summary>
        public async Task<IDBUserService> RegisterDevice(string deviceUserId)
        {
            try
            {
                var auth = await AuthService.GetNewDeviceAuthentication(deviceUserId);
                return auth != null ? new WebAPIService(auth) : null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Like RegisterDevice but with a code. It also returns the display profile id named in the
        /// new token's UserData.
        /// </summary>
        public async Task<DbUserServiceWithProfile> RegisterDeviceByCode(string deviceUserId, string code)
        {
            try
            {
                var auth = await AuthService.GetNewDeviceAuthentication(deviceUserId, code);
                return auth != null ? new DbUserServiceWithProfile
                {
                    DbUserService = new WebAPIService(auth),
                    ProfileId = auth.UserData.DisplayProfileId
                } : null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Fire-and-forget that returns a completed task at once. authorisation is read inside the
        /// Task.Run lambda, so neither a logged-out state nor a failed request reaches the caller.
        /// </summary>
        public Task RemoveDeviceFromProfile()
        {
            Task.Run(() => new WebResource(authorisation, "account/removeDeviceFromProfile").Post(string.Empty).IgnoreException());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike RegisterDevice, this asks the current token for the device token and ties the
        /// device to profileId, so it needs a login.
        /// </summary>
        public async Task<IDBUserService> RegisterDeviceForProfile(string deviceUserId, Guid profileId)
        {
            try
            {
                var auth = await authorisation.GetNewDeviceAuthentication(deviceUserId, profileId);
                return auth != null ? new WebAPIService(auth) : null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns a display setup code into a profile id.
        /// </summary>
        public async Task<Guid> GetMyProfile(string displaySetupCode)
        {
            return await new WebResource(authorisation, "profiles/profileBySetupCode", new { displayCode = displaySetupCode }).Get<Guid>();
        }

        /// <summary>
        /// Confirms a registration with the user id and token, using a null token.
        /// </summary>
        public async Task ConfirmRegistration(string userId, string token)
        {
            await new WebResource(null, "account/confirmRegistration", new { userId, token }).Post(string.Empty);
        }

        public async Task<bool> IsEmailConfirmed()
        {
            return await new WebResource(authorisation, "account/emailConfirmed").Get<bool>();
        }

        public async Task NotifyObsoleteVersion(Guid profileId)
        {
            await new WebResource(authorisation, "sync/obsolete", new { profileId }).Post(string.Empty);
        }

        public async Task SetUserImageDataAsync(Stream imageStream)
        {
            await new WebResource(authorisation, "userInfo/image").Put(imageStream);
        }

        public async Task UpdateUserConfig(UserConfigSyncContract userConfig)
        {
            await new WebResource(authorisation, "userInfo").Put(userConfig);
        }

        public async Task<UserConfigSyncContract> GetUserConfig()
        {
            return await new WebResource(authorisation, "userInfo").Get<UserConfigSyncContract>();
        }

        /// <summary>
        /// Fetches the user config and maps it together with UserId and the token's video account.
        /// </summary>
        public async Task<CarerModel> GetCurrentUser()
        {
            var userConig = await GetUserConfig();
            return CarerModel.FromContract(userConig, UserId, authorisation.VideoAccount);
        }

        /// <summary>
        /// Read-modify-write in two requests. The current config is fetched so that CarerModel
        /// writes its values into it, fields it does not touch keep the server's values, and then
        /// the whole config is PUT back.
        /// </summary>
        public async Task UpdateCurrentUser(CarerModel carer)
        {
            var userConig = await GetUserConfig();
            carer.ToContract(userConig);
            await UpdateUserConfig(userConig);
        }

        public async Task<Stream> GetCurrentUserImage()
        {
            return await new WebResource(authorisation, "userInfo/image").GetStream();
        }

        public async Task ChangePassword(string oldPassword, string newPassword)
        {
            await new WebResource(authorisation, "account/changePassword").Post(new { oldPassword, newPassword });
        }

        /// <summary>
        /// Registers this device for PIN login with its device id, the locally stored DeviceSecret
        /// and a device description.
        /// </summary>
        public async Task SetupPINDevice()
        {
		    var deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
            await new WebResource(authorisation, "pinDevices").Post(new PINDeviceContract
            {
                DeviceId = deviceId,
                DeviceSecret = Configuration.Current.DeviceSecret,
                Description = DeviceInfo.GetDeviceDescription()
			});
        }

        /// <summary>
        /// Turns PIN login for this device on or off with a PUT; the device id goes both in the
        /// query and in the body.
        /// </summary>
        public async Task EnablePINLoginForDevice(bool enable)
        {
		    var deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
            await new WebResource(authorisation, "pinDevices", new { id = deviceId }).Put(new DeviceContract
            {
                DeviceId = deviceId,
                Active = enable,
                Description = DeviceInfo.GetDeviceDescription()
            });
        }

        /// <summary>
        /// Changes the PIN, authorised by the account password; SetPINWithCode uses an auth code
        /// instead.
        /// </summary>
        public async Task SetPIN(string password, string newPIN)
        {
            await new WebResource(authorisation, "account/ChangePIN").Post(new ChangePINModel
            {
                NewPIN = newPIN,
                Password = password
            });
        }

        public async Task SetPINWithCode(string authCode, string newPIN)
        {
            await new WebResource(authorisation, "account/ChangePINWithCode").Post(new ChangePINModelForExternalUser
            {
                NewPIN = newPIN,
                AuthCode = authCode
            });
        }

        /// <summary>
        /// Refreshes the locally stored PIN users from the server. It uses the device id and secret
        /// instead of a token, so it works while logged out. Returns false, with the local list
        /// untouched, when the request fails. Afterwards the local list matches the server's: local
        /// {A, B} and remote {B, C} leave A removed, B replaced by its remote data, and C added.
        /// </summary>
        public async Task<bool> UpdatePINUsers()
        {
		    var deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
            List<DeviceUserContract> pinUsers;
            try
            {
                // The device id is URL-encoded inside the JSON body.
                pinUsers = await new WebResource(null, "pinDevices/users").Post<List<DeviceUserContract>>(new AskDeviceUserContract
                {
                    DeviceId = WebUtility.UrlEncode(deviceId),
                    DeviceSecret = Configuration.Current.DeviceSecret
                });
            }
            catch (Exception e)
            {
                return false;
            }

            foreach (var pinUser in Configuration.Current.PINUsers)
            {
                // Matches by comparing Guid.ToString(), the lower-case hyphenated form, with the
                // string stored in Item1, so an id stored in another format does not match.
                var fromRemote = pinUsers.FirstOrDefault(p => p.UserId.ToString() == pinUser.Item1);
                // Every local entry is removed, and a matched one is re-added with fresh
                // organization, name and expiry. This is how expiries get updated.
                Configuration.Current.RemovePINUser(pinUser.Item1);
                if (fromRemote != null)
                {
                    Configuration.Current.AddPINUser(fromRemote.UserId, fromRemote.OrganizationName, fromRemote.UserDisplayName, fromRemote.ExpiresUtc);
                    // Removing the matched user leaves only server users that have no local entry,
                    // for the loop below.
                    pinUsers.Remove(fromRemote);
                }
            }
            // Adds the server users this device did not know yet.
            foreach (var pinUser in pinUsers)
            {
                Configuration.Current.AddPINUser(pinUser.UserId, pinUser.OrganizationName, pinUser.UserDisplayName, pinUser.ExpiresUtc);
            }

            return true;
        }

        public async Task<IEnumerable<ProfileUserInfoContract>> GetUserProfileNames()
        {
            return await new WebResource(authorisation, "userProfile").Get<IEnumerable<ProfileUserInfoContract>>();
        }


        public async Task<bool> IsUserConsentAccepted()
        {
            return await new WebResource(authorisation, "account/isUserConsentAccepted").Get<bool>();
        }

        public async Task<string> GetUserConsentContent(string language)
        {
            // Fetches the consent text with a null token, so it can be shown before login.
            return await new WebResource(null, "account/getUserConsentContent", new { language }).Get<string>();
        }

        public async Task SetUserConsentAccepeted()
        {
            await new WebResource(authorisation, "account/acceptUserConsent").Post(string.Empty);
        }

        /// <summary>
        /// eventInfoVersion is optional; when it is null, the parameter object still carries it as
        /// a null member.
        /// </summary>
        internal Task<EventSchedulesSyncResult> GetModifiedSchedules(Guid profileId, int version,
            int? eventInfoVersion = null)
        {
            return new WebResource(authorisation, "eventSchedules", new { profileId, version, eventInfoVersion }).Get<EventSchedulesSyncResult>();
        }

        internal Task<SyncResult<ProfileEventInfoContract>> GetModifiedEventInfos(Guid profileId, int version)
        {
            return new WebResource(authorisation, "profileEventInfos", new { profileId, version }).Get<SyncResult<ProfileEventInfoContract>>();
        }

        internal Task<SyncResult<ScreenMessageContract>> GetModifiedMessages(Guid profileId, int version)
        {
            return new WebResource(authorisation, "screenMessages", new { profileId, version }).Get<SyncResult<ScreenMessageContract>>();
        }

        /// <summary>
        /// For each linked profile id, fetches the events between timeFrom and timeTo and wraps
        /// each one with the id it came from.
        /// </summary>
        public async Task<IEnumerable<WithProfileId<EventModel>>> GetAllCalendarOccurrencesAsync(DateTime timeFrom, DateTime timeTo,
            bool setProfile = true)
        {
            return await this.LinkedProfileSolver(ProfileID, async pId =>
            {
                var list = await new WebResource(authorisation, "events", new { profileId = pId, timeFrom, timeTo }).Get<IEnumerable<EventModel>>();
                return list.Select(e =>
                {
                    // Runs when LinkedProfileSolver enumerates the projection. HasTasks is true
                    // only when Tasks is non-null and non-empty; a null Tasks gives false through
                    // ??.
                    e.HasTasks = e.Tasks?.Any() ?? false;
                    return new WithProfileId<EventModel>
                    {
                        ForProfileId = pId,
                        Item = e
                    };
                });
            });
        }

        public async Task<EventScheduleSegment> GetEventScheduleDetailsAsync(Guid scheduleID)
        {
            // Needs a selected profile, which is sent with the schedule id.
            return await new WebResource(authorisation, "eventSchedules", new { id = scheduleID, profileId = profileId.Value }).Get<EventScheduleSegmentContract, EventScheduleSegment>(c => EventScheduleSegment.FromContract(c));
        }

        public async Task<EventInfoModel> GetEventInfo(Guid eventScheduleId, DateTime eventDate)
        {
            // An occurrence without an event info yet is answered with null, as the local database answers it.
            return await new WebResource(authorisation, "profileEventInfos", new { profileId = profileId.Value, eventScheduleId, eventDate }).Get<ProfileEventInfoContract, EventInfoModel>(eic => eic == null ? null : EventInfoModel.FromContract(eic));
        }

		public async Task<IEnumerable<EventInfoModel>> GetEventInfos(Guid eventScheduleId, DateTime from, DateTime to,
			bool withTasks = false)
		{
			// A null contract in the list becomes a placeholder model with Id Guid.Empty, so the
			// result has one entry per contract, in the same order.
			return await new WebResource(authorisation, "events/getEventInfos", new {profileId = profileId.Value, eventScheduleId, from, to }).Get<IEnumerable<ProfileEventInfoContract>, IEnumerable<EventInfoModel>>(cs => cs.Select(c => c == null ? new EventInfoModel{ Id = Guid.Empty } : EventInfoModel.FromContract(c)));
		}

		public async Task SetEventInfo(EventInfoModel eventInfoModel, IEnumerable<EventInfoTaskModel> eventInfoTasks, bool skipJournalEntry = false, bool skipReminders = false)
		{
			// PUTs the info with its tasks; skipJournalEntry goes as a query value.
			await new WebResource(authorisation, "profileEventInfos", new { id = eventInfoModel.Id, skipJournalEntry }).Put(eventInfoModel.ToContract(eventInfoTasks));
		}

		/// <summary>
		/// Sends all infos in one bulk PUT. Each model gets the tasks whose EventInfoId matches its
		/// own, and a model without matching tasks gets null rather than an empty list. With models
		/// X and Y and tasks t1 and t2 both for X, X carries [t1, t2] and Y carries null.
		/// eventInfoTasks is scanned once per model.
		/// </summary>
		public async Task SetEventInfos(IEnumerable<EventInfoModel> eventInfoModels, IEnumerable<EventInfoTaskModel> eventInfoTasks, bool skipJournalEntry = false, bool skipReminders = false)
		{
			var profileEventInfoContracts = eventInfoModels.ToList().Select(x =>
			{
				var tasks = eventInfoTasks.Where(eit => eit.EventInfoId == x.EventInfoId).ToList();
                var result = x.ToContract(tasks.Any() ? tasks : null);

                return result;
			}).ToList();

			await new WebResource(authorisation, "profileEventInfos/bulk", new { skipJournalEntry }).Put(profileEventInfoContracts);
		}
		
		public async Task CancelEventSchedulesBulk(string journalEntry, IEnumerable<EventInfoBaseContract> contracts)
		{
			// Sends profileId itself rather than .Value, so no selected profile is required.
			await new WebResource(authorisation, "profileEventInfos/bulkCancel", new { journalEntry, Profileid = profileId }).Put(contracts);
		}

		public async Task<int> CountUserVisits(Guid userId)
        {
            // Counts guestbook visits by userId in the selected profile.
            return await new WebResource(authorisation, "guestbook/count", new { userId, profileId = profileId.Value }).Get<int>();
        }

		public async Task<OrganizationEventInfoModel> GetOrganizationEventInfo(Guid eventScheduleId, DateTime eventDate, bool includeProfileEventInfos)
		{
			return await new WebResource(authorisation, "OrganizationEventInfo", new { eventScheduleId, eventDate, includeProfileEventInfos }).Get<OrganizationEventInfoModel>();
		}

		public async Task<IEnumerable<EventInfoTaskContract>> GetEventInfoTasksAsync(Guid eventScheduleId,
			DateTime eventDate, Guid? profileId)
		{
			return await new WebResource(authorisation, "organizationEventInfo/getTasks", new { eventScheduleId, eventDate, profileId }).Get<IEnumerable<EventInfoTaskContract>>();
		}

		public async Task UpdateEventInfoTasks(Guid id, EventInfoContract eventInfoContract, Guid? profileId)
		{
			// Builds the query by hand. For id 1 and profile 2 the path becomes
			// organizationEventInfo/tasks?id=1&profileId=2, with the Guids in their standard form;
			// without a profile, only id is sent.
			string query = $"organizationEventInfo/tasks?id={id}";

			if (profileId.HasValue)
				query += $"&profileId={profileId}";

			await new WebResource(authorisation, query).Put(eventInfoContract);
		}

		public async Task UpdateOrganizationEventInfoForProfiles(OrganizationEventInfoModel model)
		{
			await new WebResource(authorisation, "OrganizationEventInfo", new { id = model.Id }).Put(model);
		}

		public async Task UpdateOrganizationEventInfoForAllProfiles(OrganizationEventInfoModel model, EventStatuses done)
		{
			// Applies the model across profiles, with the status to set passed as updateStatus.
			await new WebResource(authorisation, "OrganizationEventInfo", new { eventInfoId = model.Id, updateStatus = done }).Put(model);
		}

		public async Task UpdateOrganizationEventInfo(OrganizationEventInfoModel eventInfoModel)
		{
			await new WebResource(authorisation, "organizationEventInfo/userUpdate", new {id = eventInfoModel.Id}).Put(eventInfoModel);
		}

		/// <summary>
		/// Caller names are not looked up through the web API; the task completes at once with
		/// null, and GetCallerImageAsync does the same for images.
		/// </summary>
		public Task<string> GetCallerNameAsync(Guid userId, string videoAccount)
        {
            return Task.FromResult((string)null);
        }

        public Task<Stream> GetCallerImageAsync(Guid userId, string videoAccount)
        {
            return Task.FromResult((Stream)null);
        }

        public async Task<ProfileCarerModel> GetCarerAsync(Guid carerId)
        {
            // The path carries {profileId} and {carerId} placeholders, named like the parameter
            // object's members.
            return await new WebResource(authorisation, "profiles/{profileId}/carers/{carerId}", new { profileId = profileId.Value, carerId }).Get<CarerPermissionsContract, ProfileCarerModel>(c => ProfileCarerModel.FromContract(c));
        }

		/// <summary>
		/// Handles three cases. With no current ProfileID and no argument, one request goes out
		/// with a null profileId. With an argument, only that profile is queried, wrapped as a
		/// SingleProfileID. Otherwise each id linked in ProfileID is queried and the carers are
		/// joined.
		/// </summary>
		public async Task<IEnumerable<ProfileCarerModel>> GetCarersAsync(Guid? profileId)
		{
			if (ProfileID == null && !profileId.HasValue)
			{
                return await new WebResource(authorisation, "profiles/{profileId}/carers", new {profileId}).Get<IEnumerable<CarerContract>, IEnumerable<ProfileCarerModel>>(cs => cs.Select(c => ProfileCarerModel.FromContract(c)));
            }
			return await this.LinkedProfileSolver(profileId.HasValue ? new SingleProfileID(profileId.Value) : ProfileID, async pId =>
            {
                return await new WebResource(authorisation, "profiles/{profileId}/carers", new { profileId = pId }).Get<IEnumerable<CarerContract>, IEnumerable<ProfileCarerModel>>(cs => cs.Select(c => ProfileCarerModel.FromContract(c)));
            });
        }

        /// <summary>
        /// Returns the current user's carer entries changed after userConfigVersion.
        /// </summary>
        internal async Task<IEnumerable<ProfileCarerModel>> GetModifiedCurrentUserAsCarers(int userConfigVersion)
        {
            return await new WebResource(authorisation, "userAsCarers", new { userConfigVersion }).Get<IEnumerable<CarerContract>, IEnumerable<ProfileCarerModel>>(cs => cs.Select(c => ProfileCarerModel.FromContract(c)));
        }

        public async Task InviteCarerAsync(string login, string name, bool writeAccess, bool allowVideo)
        {
            // The invitation details travel as query values, and the body is an empty JSON object.
            await new WebResource(authorisation, "profiles/{profileId}/carers", new { profileId = profileId.Value, login, name, writeAccess, allowVideo }).Post(new {});
        }

        public async Task InviteExistingCarerAsync(ProfileCarerModel profileCarer, string email)
        {
            // Uses the carer's own ProfileId rather than the selected profile.
            await new WebResource(authorisation, "profiles/{profileId}/carers", new { profileId = profileCarer.ProfileId, email }).Post(profileCarer.ToContract());
        }

        public async Task InsertCarerAsync(ProfileCarerModel profileCarer)
        {
            await new WebResource(authorisation, "profiles/{profileId}/carers", new { profileId = profileCarer.ProfileId }).Post(profileCarer.ToContract());
        }

        public async Task UpdateCarerAsync(ProfileCarerModel carer)
        {
            await new WebResource(authorisation, "profiles/{profileId}/carers/{id}", new {profileId = carer.ProfileId, id = carer.CarerId }).Put(carer.ToContract());
        }

        /// <summary>
        /// Deletes by the model's CarerId; the request still uses the selected profile's id, not
        /// the model's.
        /// </summary>
        internal Task DeleteCarerAsync(ProfileCarerModel profileCarer)
        {
            return DeleteCarerAsync(profileCarer.CarerId);
        }

        public async Task DeleteCarerAsync(Guid carerId)
        {
            await new WebResource(authorisation, "profiles/{profileId}/carers/{id}", new { profileId = profileId.Value, id = carerId }).Delete();
        }

        public async Task<bool> IsLastCarer()
        {
            return await new WebResource(authorisation, "profiles/{profileId}/carers/isLast", new { profileId = profileId.Value }).Get<bool>();
        }

        public async Task<Stream> GetCarerImageDataAsync(Guid carerId)
        {
            return await new WebResource(authorisation, "profiles/{profileId}/carers/{id}/image", new { profileId = profileId.Value, id = carerId }).GetStream();
        }

        public async Task<int> CountCarersAsync(bool onlyWriteAccess = false)
        {
            // Counts carers of the selected profile, with the onlyWriteAccess flag sent as a query
            // value.
            return await new WebResource(authorisation, "profiles/{id}/carers/count", new { id = profileId.Value, onlyWriteAccess}).Get<int>();
        }

        public async Task<IEnumerable<CarerPositionModel>> GetCarerPositionsAsync()
        {
            return await new WebResource(authorisation, "carerPositions").Get<IEnumerable<CarerPositionContract>, IEnumerable<CarerPositionModel>>(cp => cp.Select(c => CarerPositionModel.FromContract(c)));
        }

        public async Task<IEnumerable<TagModel>> GetTagsAsync(Guid? profileId)
        {
            // A null profileId is sent as it is.
            return await new WebResource(authorisation, "tags", new { profileId }).Get<IEnumerable<TagContract>, IEnumerable<TagModel>>(cs => cs.Select(c => TagModel.FromContract(c)));
        }

		public async Task<IEnumerable<TagModel>> GetOrganizationTagsAsync()
		{
			return await new WebResource(authorisation, "organizationTags").Get<IEnumerable<TagContract>, IEnumerable<TagModel>>(cs => cs.Select(c => TagModel.FromContract(c)));
		}
		
        public async Task<IEnumerable<ProfileViewModel>> GetProfileViewsAsync()
        {
            // SingleId is only meaningful for a single-profile selection, not a linked group. The
            // contract has no ProfileId, so each view gets the profile's, as the sync gives it.
            var profileId = this.ProfileID.SingleId;
            return await new WebResource(authorisation, "profileView", new { profileId }).Get<IEnumerable<ProfileViewContract>, IEnumerable<ProfileViewModel>>(cs => cs.Select(c =>
            {
                var view = ProfileViewModel.FromContract(c);
                view.ProfileId = profileId;
                return view;
            }));
        }

        public async Task InsertProfileViewAsync(ProfileViewModel profileViewModel)
        {
            await new WebResource(authorisation, "profileView", new { profileId = profileViewModel.ProfileId }).Post(profileViewModel);
        }

        public async Task UpdateProfileViewAsync(ProfileViewModel profileViewModel)
        {
            await new WebResource(authorisation, "profileView/{id}", new { profileId = profileViewModel.ProfileId, id = profileViewModel.Id }).Put(profileViewModel.ToContract());
        }

        public async Task DeleteProfileViewAsync(Guid id)
        {
            await new WebResource(authorisation, "profileView", new {id}).Delete();
        }

        /// <summary>
        /// Uses the selected profile, or null if none is set, through the overload below.
        /// </summary>
        public async Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync()
        {
            return await GetEventSoundsAsync(profileId);
        }
        public async Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync(Guid? profileId)
        {
            return await new WebResource(authorisation, "eventSounds", new {profileId }).Get<IEnumerable<EventSoundContract>, IEnumerable<EventSoundModel>>(cs => cs.Select(c => EventSoundModel.FromContract(c)));
        }

        public async Task<Stream> GetEventSoundDataAsync(Guid id)
        {
            return await new WebResource(authorisation, "eventSounds/{id}/sound", new { id }).GetStream();
        }

        public async Task InsertEventSoundAsync(EventSoundModel soundModel)
        {
            // Posts the model itself, while UpdateEventSoundAsync sends its contract form.
            await new WebResource(authorisation, "eventSounds").Post(soundModel);
        }

        public async Task UpdateEventSoundAsync(EventSoundModel soundModel)
        {
            await new WebResource(authorisation, "eventSounds/{id}", new {id = soundModel.Id}).Put(soundModel.ToContract());
        }

        public async Task SetEventSoundDataAsync(Guid id, Stream stream)
        {
            await new WebResource(authorisation, "eventSounds/{id}/sound", new {id}).Put(stream);
        }

        public async Task DeleteEventSoundAsync(Guid id)
        {
            await new WebResource(authorisation, "eventSounds", new {id}).Delete();
        }

        /// <summary>
        /// For each linked profile, fetches the games and tags each with the profile id, which is
        /// also passed into the model.
        /// </summary>
        public async Task<IEnumerable<WithProfileId<ProfileGameModel>>> GetProfileGamesAsync()
        {
            return await this.LinkedProfileSolver(ProfileID, async pId =>
            {
                return await new WebResource(authorisation, "games", new { profileId = pId }).Get<IEnumerable<GameContract>, IEnumerable<WithProfileId<ProfileGameModel>>>(cs => cs.Select(c => new WithProfileId<ProfileGameModel>
                {
                    ForProfileId = pId,
                    Item = ProfileGameModel.FromContract(c, pId)
                }));
            });
        }

        public async Task<Stream> GetGameImageAsync(Guid id)
        {
            return await new WebResource(authorisation, "games/{id}/image", new { id }).GetStream();
        }

        public async Task UpdateProfileGameAsync(ProfileGameModel gameModel)
        {
            // Only Id and Selected go in the body; the profile is sent as a query value.
            await new WebResource(authorisation, "games/{id}", new { id = gameModel.GameId, profileId = gameModel.ProfileId }).Put(new GameContract
            {
                Id = gameModel.GameId,
                Selected = gameModel.Selected
            });
        }

        public async Task<IEnumerable<WithProfileId<ProfileStreamSourceModel>>> GetProfileStreamSourcesAsync()
        {
            // Same per-profile pattern as GetProfileGamesAsync, for stream sources.
            return await this.LinkedProfileSolver(ProfileID, async pId =>
            {
                return await new WebResource(authorisation, "streamSources", new { profileId = pId }).Get<IEnumerable<StreamSourceContract>, IEnumerable<WithProfileId<ProfileStreamSourceModel>>>(cs => cs.Select(c => new WithProfileId<ProfileStreamSourceModel>
                {
                    ForProfileId = pId,
                    Item = ProfileStreamSourceModel.FromContract(c, pId)
                }));
            });
        }

        public async Task<Stream> GetStreamSourceImageAsync(Guid id)
        {
            return await new WebResource(authorisation, "streamSources/{id}/image", new { id }).GetStream();
        }

        public async Task UpdateProfileStreamSourceAsync(ProfileStreamSourceModel streamSourceModel)
        {
            await new WebResource(authorisation, "streamSources/{id}", new { id = streamSourceModel.StreamSourceId, profileId = streamSourceModel.ProfileId }).Put(new StreamSourceContract
            {
                Id = streamSourceModel.StreamSourceId,
                Selected = streamSourceModel.Selected
            });
        }

        public async Task<UserDeviceConfig> GetDeviceConfig()
        {
            // Copies only the access lock timeout and the lock-with-device flag into the local
            // config.
            return await new WebResource(authorisation, "userDeviceConfig").Get<UserDeviceConfigContract, UserDeviceConfig>(c => new UserDeviceConfig
            {
                AccessLockTimeout = c.AccessLockTimeout,
                LockWhenTheDeviceIsLockedByUser = c.LockWhenTheDeviceIsLockedByUser
            });
        }

        public async Task<OrganizationConfigModel> GetOrganizationConfig()
        {
            return await new WebResource(authorisation, "UserDeviceConfig/orgConfig").Get<OrganizationConfigBaseContract, OrganizationConfigModel>(c => OrganizationConfigModel.FromContract(c));
        }

        public async Task<IEnumerable<EventImageModel>> GetEventImageListAsync(Guid? profileId)
        {
            // Falls back to the group id of the current ProfileID when no profile is given.
            return await new WebResource(authorisation, "eventImages", new { profileId = profileId ?? ProfileID.GroupId }).Get<IEnumerable<EventImageContract>, IEnumerable<EventImageModel>>(cs => cs.Select(c => EventImageModel.FromContract(c)));
        }

        public async Task<bool> GetEventImageConflicts(Guid id)
        {
            return await new WebResource(authorisation, "eventImages/previewConflicts", new {id}).Get<bool>();
        }

        public async Task<Stream> GetEventImageDataAsync(Guid imageId)
        {
            return await new WebResource(authorisation, "eventImages/{id}/image", new { id = imageId }).GetStream();
        }

        public Task InsertEventImageAsync(EventImageModel imageModel)
        {
            throw new NotImplementedException();
        }

        public Task UpdateEventImageAsync(EventImageModel imageModel)
        {
            throw new NotImplementedException();
        }

        public async Task SetEventImageAsync(Guid? profileId, Guid imageId, Stream imageData)
        {
            // Uploads raw image data for the profile, with the image id as a query value.
            await new WebResource(authorisation, "profiles/{profileId}/eventImage", new {profileId = (profileId == null ? (Guid?)null : profileId), id = imageId}).Put(imageData);
        }

        public async Task DeleteEventImageAsync(Guid imageId)
        {
            await new WebResource(authorisation, "eventImages/{id}", new { id = imageId }).Delete();
        }

        public async Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync(Guid? profileId)
        {
            // Uses the same fallback to ProfileID.GroupId as GetEventImageListAsync.
            return await new WebResource(authorisation, "infoCards", new {profileId = profileId ?? ProfileID.GroupId }).Get<IEnumerable<InfoCardContract>, IEnumerable<InfoCardModel>>(cs => cs.Select(c => InfoCardModel.FromContract(c)));
        }

        public async Task<InfoCardModel> GetInfoCardAsync(Guid infoCardId)
        {
            return await new WebResource(authorisation, "infoCards", new { profileId = profileId.Value, id = infoCardId }).Get<InfoCardContract, InfoCardModel>(ic => InfoCardModel.FromContract(ic));
        }

        /// <summary>
        /// Uses one of two parameter shapes. Without an image number, only id is sent; with one,
        /// fetch=true and imageNumber are added, so imageNumber 2 sends id, fetch=true and
        /// imageNumber=2. The cast to object is needed because the two anonymous types differ and
        /// the conditional operator needs a common type.
        /// </summary>
        public async Task<Stream> GetInfoCardDataAsync(Guid infoCardId, int? imageNumber = null)
        {
            return await new WebResource(authorisation, "infoCards/{id}/file", imageNumber == null ? (object)new { id = infoCardId } : new { id = infoCardId, fetch = true, imageNumber }).GetStream();
        }

        internal async Task<SyncResult<GalleryImageContract>> GetModifiedGaleryImagesAsync(int version)
        {
            // Delta query for the selected profile's gallery images after version.
            return await new WebResource(authorisation, "galleryImages", new {profileId = profileId.Value, version}).Get<SyncResult<GalleryImageContract>>();
        }

        public async Task<IEnumerable<GalleryImageModel>> GetGalleryImagesAsync()
        {
            // Each model receives a delegate that calls GetGalleryImageDataAsync for its id,
            // instead of the image data, so listing makes no image requests.
            return await new WebResource(authorisation, "galleryImages", new { profileId = this.ProfileID.GroupId }).Get<IEnumerable<GalleryImageContract>, IEnumerable<GalleryImageModel>>(cs => cs.Select(
                c => GalleryImageModel.FromContract(c, () => GetGalleryImageDataAsync(c.Id))
            ));
        }

		public async Task<IEnumerable<OrganizationGalleryImageModel>> GetOrganizationGalleryImagesAsync()
		{
			// Uses the same delegate-based image loading as GetGalleryImagesAsync, through the
			// organization image endpoint.
			return await new WebResource(authorisation, "profiles/{profileId}/organizationGalleryImages",new { profileId = this.ProfileID.GroupId}).Get<IEnumerable<GalleryImageContract>, IEnumerable<OrganizationGalleryImageModel>>(cs => cs.Select(
				c => OrganizationGalleryImageModel.FromContract(c, () => GetOrganizationGalleryImageDataAsync(c.Id))
			));
		}
		
        public async Task AddGalleryImageAsync(GalleryImageModel imageModel)
        {
            await new WebResource(authorisation, "galleryImages").Post(imageModel.ToContract());
        }

        public async Task<int> CountGalleryImagesAsync()
        {
            return await new WebResource(authorisation, "galleryImages/{id}/count", new { id = profileId.Value }).Get<int>();
        }

        public async Task DeleteGalleryImageAsync(Guid imageId)
        {
            await new WebResource(authorisation, "galleryImages/{id}", new { id = imageId }).Delete();
        }

        public async Task UpdateGalleryImageAsync(GalleryImageModel imageModel)
        {
            await new WebResource(authorisation, "galleryImages/{id}", new { id = imageModel.Id }).Put(imageModel.ToContract());
        }

        public async Task<Stream> GetGalleryImageDataAsync(Guid imageId)
        {
            return await new WebResource(authorisation, "galleryImages/{id}/image", new { id = imageId }).GetStream();
        }

		public async Task<Stream> GetOrganizationGalleryImageDataAsync(Guid imageId)
		{
			return await new WebResource(authorisation, "organizationGalleryImages/{id}/image", new { id = imageId }).GetStream();
		}

		public async Task<Stream> GetGalleryImageThumbnailDataAsync(Guid imageId)
        {
            return await new WebResource(authorisation, "galleryImages/{id}/thumbnail", new { id = imageId }).GetStream();
        }

        public async Task SetGalleryImageDataAsync(Guid imageId, Stream imageStream)
        {
            await new WebResource(authorisation, "galleryImages/{id}/image", new { id = imageId }).Put(imageStream);
        }

        public async Task CreateProfileForCurrentUser(ProfileModel profileModel, string userDisplayNameForProfile, string profileConsentLanguage)
        {
            // The profile goes as the body and the consent language as a query value.
            await new WebResource(authorisation, "profiles", new {profileConsentLanguage }).Post(profileModel);
        }

        internal async Task<SyncResult<ProfileContract>> GetModifiedProfiles(int version)
        {
            // Returns profile changes after version.
            return await new WebResource(authorisation, "profiles", new { version }).Get<SyncResult<ProfileContract>>();
        }

        public async Task<IEnumerable<ProfileModel>> GetProfilesAsync()
        {
            return await new WebResource(authorisation, "profiles").Get<IEnumerable<ProfileContract>, IEnumerable<ProfileModel>>(cs => cs.Select(c => ProfileModel.FromContract(c)));
        }

		public async Task<IEnumerable<ProfileModel>> GetLinkedProfilesWorksiteUser()
		{
			return await new WebResource(authorisation, "profiles/withLinkedForWorksiteUser").Get<IEnumerable<ProfileContract>, IEnumerable<ProfileModel>>(cs => cs.Select(c => ProfileModel.FromContract(c)));
		}

		public async Task<IEnumerable<ProfileWithPermissionsContract>> GetProfilesWithPermissionAsync()
        {
            return await new WebResource(authorisation, "profiles/withPermissions").Get<IEnumerable<ProfileWithPermissionsContract>>();
        }

        public async Task<ProfileModel> GetProfileAsync(Guid profileId)
        {
            return await new WebResource(authorisation, "Profiles/{id}", new {id = profileId}).Get<ProfileContract, ProfileModel>(c => ProfileModel.FromContract(c));
        }

        public async Task UpdateProfile(ProfileModel profile)
        {
            await new WebResource(authorisation, "profiles/{id}", new { id = profile.Id }).Put(profile.ToContract());
        }

        public async Task DeleteProfileAsync(bool deleteDBEntries = true)
        {
            // Deletes the selected profile on the server.
            await new WebResource(authorisation, "profiles/{id}", new { id = profileId.Value }).Delete();
        }

        public async Task<Stream> GetProfileImageDataAsync()
        {
            return await new WebResource(authorisation, "profiles/{id}/image", new { id = profileId.Value }).GetStream();
        }

        public async Task SetProfileImageDataAsync(Stream imageStream)
        {
            await new WebResource(authorisation, "profiles/{id}/image", new { id = profileId.Value }).Put(imageStream);
        }

        /// <summary>
        /// Builds the query by string concatenation from the profile, this device's serial number,
        /// the target video account, the session, os and orientation, then posts the image. A null
        /// os adds an empty os= value, since concatenating null yields an empty string.
        /// </summary>
        public async Task<FaceRecognitionVerificationResult> VerifyProfileImageAsync(Stream imageStream, string toVideoAccount, string sessionId,
            int orientation, OSPlatform? os = null)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            var queryParams = "profileId=" + profileId.Value.ToString();
            queryParams += "&deviceSerialNumber=" + deviceSerialNumber;
            queryParams += "&toVideoAccount=" + toVideoAccount;
            queryParams += "&sessionId=" + sessionId;
            queryParams += "&os=" + os;
            queryParams += "&orientation=" + orientation.ToString();

                        return await new WebResource(authorisation, "faceRecognition/verify?" + queryParams).Post<FaceRecognitionVerificationResult>(imageStream);
        }

        public async Task<FaceRecognitionDetectionResult> ValidateProfileAuthImageAsync(Stream imageStream, OSPlatform? os = null)
        {
            // Checks an auth image and handles os the same way as VerifyProfileImageAsync.
            return await new WebResource(authorisation, "faceRecognition/validate?profileId=" + profileId.Value.ToString() + "&os=" + os).Post<FaceRecognitionDetectionResult>(imageStream);
        }

        public async Task<FaceRecognitionDetectionResult> SetProfileAuthImageAsync(Stream imageStream, int orientation, ProfileAuthConfirmationContract authConfirmationContract)
        {
            // Uploads the image together with the confirmation contract.
            return await new WebResource(authorisation, "faceRecognition/upload?profileId=" + profileId.Value.ToString() +
                                         "&orientation=" + orientation.ToString()).Post<FaceRecognitionDetectionResult>(imageStream, authConfirmationContract);
        }

        public async Task<bool> RequiresAuthenticationSetup(Guid? profileId)
        {
            return await new WebResource(authorisation, "profiles/requiresAuthSetup", new {profileId}).Get<bool>();
        }

        public async Task<VideoCallExternalUserAccountAuthResult> AuthenticateExternalUser(string code, string conferenceId, string toVideoAccount, string deviceSerialNumber = null)
        {
            // Authenticates an external caller for a conference; the serial number is optional
            // here and is sent as null when omitted.
            return await new WebResource(authorisation, "videoSignals/authenticateExternalUser", new { code, conferenceId, toVideoAccount, deviceSerialNumber }).Post<VideoCallExternalUserAccountAuthResult>(string.Empty);
        }
        public async Task<IEnumerable<ProfileOnlineInfoModel>> GetOnlineProfiles()
        {
            return await new WebResource(authorisation, "profiles/online").Get<IEnumerable<ProfileOnlineInfoModel>>();
        }

        public async Task CreateDummyProfileDataAsync()
        {
            await new WebResource(authorisation, "profiles/{profileId}/dummydata", new { profileId = profileId.Value }).Put(string.Empty);
        }

        /// <summary>
        /// Consent checks and acceptance take the profile id as an argument rather than using the
        /// selected profile.
        /// </summary>
        public async Task<bool> IsProfileConsentAccepted(Guid profileId)
        {
            return await new WebResource(authorisation, "profiles/isProfileConsentAccepted", new { profileId }).Get<bool>();
        }

        public async Task SetProfileConsentAccepeted(Guid profileId, string language)
        {
            await new WebResource(authorisation, "profiles/acceptProfileConsent", new { profileId, language }).Post(string.Empty);
        }

        public async Task SetProfileParentConsentAccepeted(Guid profileId, string language, Guid parentUserId)
        {
            // Records a parent's consent, with parentUserId sent alongside the profile and
            // language.
            await new WebResource(authorisation, "profiles/acceptProfileParentConsent", new { profileId, language, parentUserId }).Post(string.Empty);
        }

        public async Task SendProfileConsentInfo(Guid profileId, string email, string phoneNumber, string userName)
        {
            await new WebResource(authorisation, "profiles/sendProfileConsentInfo", new { profileId, email, phoneNumber, userName }).Post(string.Empty);
        }

        public async Task SendProfileConsentToParent(Guid profileId, string parentEmail, string profileName)
        {
            await new WebResource(authorisation, "profiles/sendProfileConsentParent", new { profileId, parentEmail, profileName }).Post(string.Empty);
        }

        public async Task DeleteScreenMessageAsync(Guid screenMessageId)
        {
            await new WebResource(authorisation, "screenMessages", new { id = screenMessageId }).Delete();
        }

        public async Task<IEnumerable<WithProfileId<ScreenMessageModel>>> GetScreenMessagesAsync(DateTime? timeFrom, DateTime? timeTo)
        {
            // For each linked profile, fetches screen message occurrences in the optional time
            // window and tags each with its profile id.
            return await this.LinkedProfileSolver(ProfileID, async pId =>
            {
                var list = await 
                new WebResource(authorisation, "screenMessages", new { profileId = pId, timeFrom, timeTo }).Get<IEnumerable<ScreenMessageOccurrenceContract>, IEnumerable<ScreenMessageModel>>(cs => cs.Select(c => ScreenMessageModel.FromContract(c)));
                return list.Select(e => new WithProfileId<ScreenMessageModel>
                {
                    ForProfileId = pId,
                    Item = e
                });
            });

        }

        public async Task<IEnumerable<ScreenMessageModel>> GetScreenMessageByEventScheduleId(Guid eventScheduleId)
        {
            // Fetches the messages tied to one event schedule in the selected profile.
            return await new WebResource(authorisation, "ScreenMessages",
                new {eventScheduleId, profileId = profileId.Value}).Get<IEnumerable<ScreenMessageContract>, IEnumerable<ScreenMessageModel>>(contract => contract.Select(c => ScreenMessageModel.FromContract(c)));
        }

        public async Task<ScreenMessageModel> GetScreenMessageDetailsAsync(Guid screenMessageId)
        {
            return await new WebResource(authorisation, "screenMessages", new { id = screenMessageId }).Get<ScreenMessageContract, ScreenMessageModel>(c => ScreenMessageModel.FromContract(c));
        }

        public async Task InsertScreenMessageAsync(ScreenMessageModel screenMessageContract)
        {
            await new WebResource(authorisation, "screenMessages").Post(screenMessageContract.ToContract());
        }

		public async Task InsertEventSchedule(EventScheduleModel eventScheduleContract)
		{
			// Posts the schedule, with null reminders passed to ToContract.
			await new WebResource(authorisation, "eventSchedules").Post(eventScheduleContract.ToContract(null));
		}

		/// <summary>
		/// reminders goes into ToContract and, converted one by one, into the result's Reminders,
		/// so Reminders holds exactly those messages whatever ToContract set there. A null list
		/// throws in Select.
		/// </summary>
		public async Task InsertEventScheduleAndReminders(EventScheduleModel model, List<ScreenMessageModel> reminders)
		{
			var contract = model.ToContract(reminders);
			contract.Reminders = reminders.Select(m => m.ToContract()).ToList();

			await new WebResource(authorisation, "eventSchedules").Post(contract);
		}

        public async Task UpdateScreenMessageAsync(ScreenMessageModel screenMessageModel)
        {
            await new WebResource(authorisation, "screenMessages", new { id = screenMessageModel.Id }).Put(screenMessageModel.ToContract());
        }

        public async Task UpdateEventSchedule(EventScheduleSeries model)
        {
            // PUTs the whole series contract to eventSchedules/complete, unlike the overload
            // below, which targets one schedule id.
            await new WebResource(authorisation, "eventSchedules/complete").Put(model.ToContract());
        }

        public async Task UpdateEventSchedule(EventScheduleModel model, bool ignoreReminders = false)
        {
            // Sends one schedule by id, with null reminders passed to ToContract.
            await new WebResource(authorisation, "eventSchedules", new { id = model.Id }).Put(model.ToContract(null));
        }

        public async Task UpdateEventScheduleMaster(EventScheduleMasterModel master)
        {
            await new WebResource(authorisation, "eventSchedules", new { id = master.Id }).Put(master.ToContract());
        }

        public async Task<EventScheduleSeries> GetEventScheduleSeriesByEventScheduleId(Guid eventScheduleId)
        {
            // Rebuilds a series from the contract: the master id, segments and event infos
            // converted one by one, and the start and end dates. A null Segments or EventInfos in
            // the contract throws in Select.
            var contract = await new WebResource(authorisation, "eventScheduleSeries",
                new { eventScheduleId }).Get<EventScheduleSeriesContract>();

            var series = new EventScheduleSeries
            {
                EventScheduleMasterId = contract.Id,
                Segments = contract.Segments.Select(es => EventScheduleModel.FromContract(es)).ToList(),
                EventInfos = contract.EventInfos.Select(es => EventInfoModel.FromContract(es)).ToList(),
                SeriesStartDate = contract.SeriesStart,
                SeriesEndDate = contract.SeriesValidTo
            };

            return series;
        }

        public async Task DeleteEventSchedule(Guid eventId)
        {
            await new WebResource(authorisation, "eventSchedules", new { id = eventId }).Delete();
        }

        public async Task SendTestSMS(string phoneNumber)
        {
            // The test SMS and test email share the notify endpoint and differ only by the query
            // value they carry.
            await new WebResource(authorisation, "notify", new { phoneNumber }).Post(string.Empty);
        }

        public async Task SendTestEmail(string email)
        {
            await new WebResource(authorisation, "notify", new { email }).Post(string.Empty);
        }

        public async Task ForgottenPassword(string email)
        {
            // The forgotten-password request and the reset that follows are both sent with a null
            // token.
            await new WebResource(null, "account/ForgottenPassword", new { email }).Post(string.Empty);
        }

        public async Task ResetForgottenPassword(ResetPasswordBindingModel model)
        {
            await new WebResource(null, "account/ResetForgottenPassword").Post(model);
        }

        public async Task<AccountDeletionConflictContract> DeleteAccountPreviewConflict()
        {
            return await new WebResource(authorisation, "account/deletePreviewConflict").Get<AccountDeletionConflictContract>();
        }

        public async Task DeleteMyAccount(string password)
        {
            // Besides the password, sends this device's push registration id and platform.
            await new WebResource(authorisation, "account/deleteMyAccount").Post(new DeleteAccountBindingModel
            {
                Password = password,
                PushRegistrationId = Configuration.Current.PNRegistration,
                PushPlatform = Dependentor.NotificationService.GlobalInstance.GetPushPlatform(),
            });
        }

        public async Task DeleteMyExternalAccount(string authCode)
        {
            // Same as DeleteMyAccount, but authorised by an external auth code instead of a
            // password.
            await new WebResource(authorisation, "account/deleteMyExternalAccount").Post(new DeleteExternalAccountBindingModel
            {
                AuthCode = authCode,
                PushRegistrationId = Configuration.Current.PNRegistration,
                PushPlatform = Dependentor.NotificationService.GlobalInstance.GetPushPlatform(),

            });
        }

        public async Task ValidateExternalAuthCode(string authCode)
        {
            await new WebResource(authorisation, "account/validateExternalAuthCode", new { authCode }).Post(string.Empty);
        }

        public async Task<IEnumerable<WithProfileId<VisitModel>>> GetVisits(DateTime timeFrom, DateTime timeTo)
        {
            // For each linked profile, fetches guestbook visits in the window and tags each with
            // its profile id.
            return await this.LinkedProfileSolver(ProfileID, async pId =>
            {
                var list = await new WebResource(authorisation, "guestbook", new {profileId = pId, timeFrom, timeTo})
                    .Get<IEnumerable<VisitModel>>();
                return list.Select(e => new WithProfileId<VisitModel>
                {
                    ForProfileId = pId,
                    Item = e
                });
            });
        }

        public async Task<IEnumerable<LicenceModel>> GetLicences()
        {
            return await new WebResource(authorisation, "licences").Get<IEnumerable<LicenceContract>, IEnumerable<LicenceModel>>(lc => lc.Select(l => LicenceModel.FromContract(l)));
        }

        public async Task<string> GetPaymentSetupUrl()
        {
            // The payment URL, the payment cancellation and the licence support request all need a
            // selected profile.
            return await new WebResource(authorisation, "pay/url", new { profileId = profileId.Value }).Get<string>();
        }

        public async Task CancelPayment()
        {
            await new WebResource(authorisation, "pay/cancel", new { profileId = profileId.Value }).Post(string.Empty);
        }

        public async Task SendLicenceSupportRequest(string userMessage)
        {
            await new WebResource(authorisation, "supportRequests/licence", new { profileId = profileId.Value, userMessage }).Post(string.Empty);
        }

		public Task SetPayment()
        {
            throw new NotImplementedException();
        }

		public async Task PutSubscription(Guid? profileID, SubscriptionVerifyData subscriptionVerifyData, bool newInAppBillingClient)
		{
			// profileID may be null; newInAppBillingClient goes as a query value.
			await new WebResource(authorisation, "products", new { profileId = profileID, newInAppBillingClient }).Put(subscriptionVerifyData);
		}

		public async Task<IEnumerable<ExternalProductModel>> GetProducts(string appReceipt, Guid? profileId)
		{
			// On iOS, the app receipt is POSTed with the profile and the bundle id. On any other
			// platform a GET lists the products for the package name, and appReceipt and profileId
			// are not sent.
			if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
			{
				return await new WebResource(authorisation, "products", new { profileId, bundleId = AppInfo.PackageName })
					.Post<IEnumerable<ExternalProductModel>>(appReceipt);
			}

			return await new WebResource(authorisation, "products/android", new { packageName = AppInfo.PackageName })
				.Get<IEnumerable<ExternalProductModel>>();
		}

		public async Task<string> GetCurrentPurchaseId(Guid profileId)
		{
			return await new WebResource(authorisation, "profiles/{profileId}/purchaseId", new { profileId }).Get<string>();
		}
        
        public async Task<string> GetWeatherDataSourceUrl(int geonamesId)
        {
			return await new WebResource(authorisation, "weather/{geonamesId}/dataSourceUrl", new { geonamesId }).Get<string>();
		}

        #region Video Calls

        public async Task VideoCall(Guid profileId)
        {
            // Starts a video call to the given profile with an empty JSON body.
            await new WebResource(authorisation, "profiles/{id}/videoCall", new { id = profileId }).Post(new { });
        }

        public async Task<bool> CanVideoCall(Guid profileId)
        {
            // The identity mapping returns the raw bool as the result.
            return await new WebResource(authorisation, "profiles/{id}/canVideoCall", new { id = profileId }).Get<bool, bool>(r => r);
        }

        public async Task<VideoConferenceStartCallContract> VideoSignalStartCall(string videoAccount, string conferenceId, string supportedVideoProvider, Guid? organizationUserId = null)
        {
            // Like most video signals below, sends this device's serial number with the account
            // and the conference. It also sends the supported provider and the optional
            // organization user id, and returns the start-call contract.
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            return await new WebResource(authorisation, "videoSignals/startCall", new { videoAccount, conferenceId, deviceSerialNumber, supportedVideoProvider, organizationUserId }).Post<VideoConferenceStartCallContract>(string.Empty);
        }

        public async Task VideoSignalReject(string videoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/reject", new { videoAccount, conferenceId, deviceSerialNumber }).Post(string.Empty);
        }

        public async Task VideoSignalUserHangUp(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/userHangUp", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalUserCancel(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/userCancel", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalNoAnswer(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/noAnswer", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalUserReject(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/userReject", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalUserRejectPermission(string videoAccount, string conferenceId)
        {
            // Sends no serial number, unlike the signals around it.
            await new WebResource(authorisation, "videoSignals/userRejectPermission", new { videoAccount, conferenceId }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalAuthFailed(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/authFailed", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post(string.Empty);
        }

        public async Task VideoSignalAuthFailedTimeout(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/authFailedTimeout", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post(string.Empty);
        }
        
        public async Task VideoSignalLogAuthFailed(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/logAuthFailed", new { toVideoAccount, conferenceId, deviceSerialNumber, videoAuthenticationLevel }).Post(string.Empty);
        }
        
        public async Task VideoSignalLogAuthSucceeded(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/logAuthSucceeded", new { toVideoAccount, conferenceId, deviceSerialNumber, videoAuthenticationLevel }).Post(string.Empty);
        }

        public async Task VideoSignalFallBackVerification(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/fallBackVerification", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post(string.Empty);
        }

        public async Task VideoSignalProviderNotSupported(string toVideoAccount, string conferenceId, bool isVideoProviderDeprecated, IEnumerable<string> requestedVideoProviderNames)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            // Provider names are joined with "+", so ["A", "B"] becomes "A+B", and are sent as
            // requiredVideoProviderNames.
            await new WebResource(authorisation, "videoSignals/providerNotSupported", new { toVideoAccount, conferenceId, deviceSerialNumber, isVideoProviderDeprecated, requiredVideoProviderNames = string.Join("+", requestedVideoProviderNames) })
                .Post(string.Empty);
        }

        public async Task VideoSignalRequiredAuthImageMissing(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/requiredAuthImageMissing", new { toVideoAccount, conferenceId, deviceSerialNumber })
                .Post(string.Empty);
        }

        public async Task VideoSignalRejectBusy(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/rejectedBusy", new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task<VideoConferenceAuthConrtact> VideoSignalCallAnswered(Guid userId, string toVideoAccount, string conferenceId, bool authenticating, string acceptedVideoProviderName = "Vidyo")
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            // Sends this user's own video account, read from the token, as fromVideoAccount, along
            // with the accepted provider name, which has a fixed default when none is given.
            return await new WebResource(authorisation, "videoSignals/callAnswered", new { fromVideoAccount = this.authorisation.UserData.VideoAccount, conferenceId, toVideoAccount, authenticating, acceptedVideoProviderName, deviceSerialNumber })
                                                                                                                                                .Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalCallConnected(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/callConnected",
                new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalCallEnded(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/callEnded",
                new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task VideoSignalCallFailed(string toVideoAccount, string conferenceId)
        {
            var deviceSerialNumber = Dependentor.Platform.GlobalInstance.GetSerialNumber();
            await new WebResource(authorisation, "videoSignals/callFailed",
                new { toVideoAccount, conferenceId, deviceSerialNumber }).Post<VideoConferenceAuthConrtact>(string.Empty);
        }

        public async Task PostVideoOnline(string platform)
        {
            // Marks this user's video account online for the platform.
            await new WebResource(authorisation, "videoStatus/online", new{ videoAccount = UserData.VideoAccount, platform }).Post(string.Empty);
        }

        public async Task<UserStatusContract> PostDeviceOnlineStatus(Guid profileId, string platform, bool isActive, bool resetSerialNumber = false , bool fromBackgroundService = false)
        {
		    // With resetSerialNumber set, the serial is sent as null. The display version comes
		    // from ApplicationInfo.Create().
		    var serialNumber = resetSerialNumber ? null : Dependentor.Platform.GlobalInstance.GetSerialNumber();

		    var displayVersion = Dependentor.ApplicationInfo.Create().GetVersion(); 
        
            return await new WebResource(authorisation, "videoStatus/deviceOnlineStatus").Post<UserStatusContract>(new DeviceOnlineStatusContract
            {
                ProfileId = profileId,
                VideoAccount = UserData.VideoAccount,
                Platform = platform,
                DeviceSerialNumber = serialNumber,
                DisplayVersion = displayVersion,
                IsActive = isActive,
                FromBackgroundService = fromBackgroundService
            });
        }
        
        public async Task PostVideoOffline()
        {
            // Does nothing when logged out, so unlike the other calls it never throws
            // ServerLoggedOutException.
            if (IsLoggedIn())
            {
                await new WebResource(authorisation, "videoStatus/offline", new { videoAccount = UserData.VideoAccount }).Post(string.Empty);
            }
        }
		
		#endregion

		public async Task UpdateDeviceSettings(DeviceCurrentSettingsContract settings)
        {
            // Sends profileId as it is, so no selected profile is needed.
            await new WebResource(authorisation, "profileView/setDeviceSettings", new {profileId}).Post(settings);
        }

        public async Task<UserStatusContract> GetProfileStatus(string profileVideoAccount, string platform)
        {
            // Asks for the status of another profile's video account, posted together with the
            // user's own account.
            return await new WebResource(authorisation, "videoStatus/profile", new { videoAccount = UserData.VideoAccount, profileVideoAccount, platform }).Post<UserStatusContract>(string.Empty);
        }

        public async Task<IEnumerable<CommunicationLogModel>> GetOrgCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = null, Guid? locationId = null, Guid? profileTagId = null, bool? isImportant = null, string remarks = null, DateTime? from = null, DateTime? to = null)
        {
            // All filters are optional; null ones still appear as members of the parameter object.
            var parameters = new { pageNo, pageSize, tagId, locationId, profileTagId, isImportant, remarks, from, to };
            return await new WebResource(authorisation, "OrganizationCommunicationLog", parameters).Get<IEnumerable<CommunicationLogModel>>();
        }

        public async Task<IEnumerable<CommunicationLogTextModel>> GetCommunicationLogTexts()
        {
			return await new WebResource(authorisation, "quickTexts", new { pageNo = 0 }).Get<IEnumerable<CommunicationLogTextModel>>();
		}

        public async Task<CommunicationLogModel> GetCommunicationLog(Guid profileId, Guid entryId)
        {
            return await new WebResource(authorisation, "communicationLog", new { profileId, id = entryId }).Get<CommunicationLogModel>();
        }

        public async Task<IEnumerable<CommunicationLogModel>> GetCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = null, bool? isImportant = null, string remarks = null, DateTime? from = null, DateTime? to = null)
        {
            // Uses the group id of the current ProfileID together with the paging and filter
            // values.
            var parameters = new { profileId = this.ProfileID.GroupId, pageNo, pageSize, tagId, remarks, isImportant, from, to };
            return await new WebResource(authorisation, "communicationLog", parameters).Get<IEnumerable<CommunicationLogModel>>();
        }

        public async Task<Dictionary<Guid, List<string>>> GetAvailableCommLogImportantEntries(DateTime now)
        {
            var parameters = new { now };
            // The result maps Guid keys to lists of strings for entries as of now.
            return await new WebResource(authorisation, "communicationLog/important", parameters).Get<Dictionary<Guid, List<string>>>();
        }

        public async Task UpdateCommunicationLog(Guid id, CommunicationLogModel communicationLogModel)
        {
            await new WebResource(authorisation, "communicationLog/{id}", new { id }).Put(communicationLogModel);
        }

        public async Task InsertCommunicationLog(CommunicationLogModel communicationLogModel)
        {
            await new WebResource(authorisation, "communicationLog").Post(communicationLogModel);
        }

        public async Task DeleteCommunicationLog(Guid id)
        {
            await new WebResource(authorisation, "communicationLog/{id}", new { id }).Delete();
        }

        public async Task<IEnumerable<CommunicationLogOrganizationContract>> GetCommunicationLogExternalOrganizations()
        {
            return await new WebResource(authorisation, "communicationlog/organizations", new { profileId = profileId.Value }).Get<IEnumerable<CommunicationLogOrganizationContract>>();
        }

        public async Task<IEnumerable<string>> GetCommunicationLogExternalUsers(int count)
        {
            // Sends count alongside the selected profile.
            return await new WebResource(authorisation, "communicationLog/externalUsers", new { profileId = profileId.Value, count }).Get<IEnumerable<string>>();
        }

        public async Task<IEnumerable<RoleModel>> GetRoles()
        {
            return await new WebResource(authorisation, "roles").Get<IEnumerable<RoleModel>>();
        }

        public async Task InsertCommunicationLogWithVisit(CommunicationLogContract communicationLogContract, bool addVisit, string visitTitle)
        {
            // addVisit and visitTitle go as query values next to the entry body.
            await new WebResource(authorisation, "communicationLog", new { addVisit, visitTitle }).Post(communicationLogContract);
        }

        public async Task SendCommunicationLogUserFeedback(string userMessage, string groupName = null)
        {
            // The group name is sent under the member name UserGroupName, with a capital U.
            await new WebResource(authorisation, "supportRequests/feedback", new { userMessage = userMessage, UserGroupName = groupName}).Post(string.Empty);
        }

        public async Task<IEnumerable<WeatherCountryModel>> GetWeatherCountries()
        {
            return (await new WebResource(authorisation, "weather/countries").Get<IEnumerable<WeatherCountryModel>>());
        }

        public async Task<IEnumerable<WeatherCityModel>> GetWeatherCities(string countryCode)
        {
            return (await new WebResource(authorisation, "weather/cities", new { countryCode }).Get<IEnumerable<WeatherCityModel>>());
        }

        public async Task<bool> HasProfileEvents(DateTime? start, bool includeFuture, Guid eventScheduleId)
        {
            return await new WebResource(authorisation, "organizationEvents", new { start, includeFuture, eventScheduleId }).Get<bool>();
        }

		public async Task<IEnumerable<ProfileInfoFieldValue>> GetProfileInfoFieldsValue()
		{
            return (await new WebResource(authorisation, "profileInfoValues", new { profileId = this.profileId.Value }).Get<IEnumerable<ProfileInfoFieldValue>>());
        }

		public async Task<IEnumerable<ProfileInfoFieldValue>> GetBasicInfoFields()
		{
            return (await new WebResource(authorisation, "profileInfoValues/basicInfo", new { profileId = this.profileId.Value }).Get<IEnumerable<ProfileInfoFieldValue>>());
        }

		public async Task<IEnumerable<ProfileInfoFieldValue>> GetADLFields()
		{
            return (await new WebResource(authorisation, "profileInfoValues/adl", new { profileId = this.profileId.Value }).Get<IEnumerable<ProfileInfoFieldValue>>());
        }

		public async Task<IEnumerable<ProfileInfoFieldValue>> GetIndividualPlanFields()
		{
            return (await new WebResource(authorisation, "profileInfoValues/individualplan", new { profileId = this.profileId.Value }).Get<IEnumerable<ProfileInfoFieldValue>>());
        }

		public async Task<IEnumerable<ProfileInfoFieldValue>> GetProgressFields(int id, Guid? profileInfoValueSetId = null)
		{
            // Fetches progress fields for one id, optionally for an existing answers set.
            return (await new WebResource(authorisation, "profileInfoValues/progress", new { profileId = this.profileId.Value, id, profileInfoValueSetId }).Get<IEnumerable<ProfileInfoFieldValue>>());
        }

		public async Task<IEnumerable<Questionnaire>> GetProgress(int setId)
		{
			// setId is placed in the path itself.
			return ((await new WebResource(authorisation, $"infoFields/sets/{setId}/history",
				new { profileId = this.profileId.Value }).Get<IEnumerable<Questionnaire>>()));
		}

        public async Task LockQuestionnaire(Guid profileInfoValueSetId)
        {
            // Locks one answers set in the selected profile.
            await new WebResource(authorisation, "profileInfoValues/progress/lockAnswersSet", new { profileId = this.profileId.Value, profileInfoValueSetId }).Post(string.Empty);
        }

        /// <summary>
        /// Insert and update share one endpoint. Insert sends skipJournalEntry and skipReminders as
        /// null through default(int?), while UpdateQuestionnaire sends 1 for both.
        /// </summary>
        public async Task InsertQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId)
        {
			await new WebResource(authorisation, "profileInfoValues/progress",
				new {
					profileId = this.profileId.Value,
					skipJournalEntry = default(int?),
					skipReminders = default(int?),
					profileInfoValueSetId
				}).Put(contracts);
		}

        public async Task UpdateQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId)
        {
            await new WebResource(authorisation, "profileInfoValues/progress",
                new {
                    profileId = this.profileId.Value,
                    skipJournalEntry = 1,
                    skipReminders = 1,
                    profileInfoValueSetId
                }).Put(contracts);
        }

		public async Task<IEnumerable<ProfileInfoSet>> GetQuestionnaireList()
		{
			return (await new WebResource(authorisation, "infoFields/sets").Get<IEnumerable<ProfileInfoSet>>());	
		}
        
        #region WorkTimer apis
        public async Task<ScheduledAttendanceContract> GetAttendance(
            DateTime checkingDateTime, 
            Guid? locationId, 
            int type)
        {
            // The identity mapping returns the contract as received.
            return await new WebResource(authorisation, "attendance", new { checkingDateTime, locationId, type }).Get<ScheduledAttendanceContract, ScheduledAttendanceContract>(a => a);
        }
        
        public async Task PutInOut(InOutOccurenceContract contract)
        {
            // The contract's Id doubles as the query id.
            await new WebResource(authorisation, "inout", new { id = contract.Id }).Put(contract);
        }

        public async Task DeleteInOut(Guid id)
        {
            await new WebResource(authorisation, "inout", new { id }).Delete();
        }

		public async Task<IEnumerable<ProgramContract>> GetPrograms()
		{
			return await new WebResource(authorisation, "program").Get<IEnumerable<ProgramContract>>();
		}

		public async Task<IEnumerable<LocationModel>> GetAttendanceLocations()
        {
            // Copies four fields of each location contract into a LocationModel.
            return await new WebResource(authorisation, "inout").Get<IEnumerable<LocationContract>, IEnumerable<LocationModel>>(contracts => contracts
                .Select(c => new LocationModel
                {
                    HomeLocation = c.HomeLocation,
                    Id = c.Id,
                    Name = c.Name,
                    ParentLocationId = c.ParentLocationId,
                }));
        }
        #endregion

        #region OrganisationLocalDB

        public async Task<IEnumerable<EventModel>> GetOrganizationEvents(DateTime @from, DateTime to, bool includeCarers, bool includeProfiles, bool includeProfileEvents)
        {
            // includeProfileNames is always true. @from is the identifier from, so the anonymous
            // member is named from.
            return await new WebResource(authorisation, "organizationEvents", new { from, to, includeCarers, includeProfiles, includeProfileEvents, includeProfileNames = true}).Get<IEnumerable<EventModel>>();
        }


        public async Task<IEnumerable<OrganizationUserModel>> GetOrganizationUsers()
        {
            return await new WebResource(authorisation, "organizationUsers").Get<IEnumerable<OrganizationUserModel>>();
        }

        public async Task<IEnumerable<LocationModel>> GetLocationsForPermission(string permission)
        {
            return await new WebResource(authorisation, "locations/forPermission", new { permission}).Get<IEnumerable<LocationModel>>();
        }

        public async Task<IEnumerable<LocationModel>> GetLocationsForUserRoles()
        {
            return await new WebResource(authorisation, "locations/userRoleLocations").Get<IEnumerable<LocationModel>>();
        }

		#endregion

		#region IGameRepository

        /// <summary>
        /// Game state is not served here. Neither method is async, so NotSupportedException is
        /// thrown at the call, not inside a returned task.
        /// </summary>
        public Task<string> GetGameStateAsync(Guid gameId)
        {
            throw new NotSupportedException();
        }

		public Task UpdateGameStateAsync(Guid gameId, string gameState)
		{
			throw new NotSupportedException();
		}

        #endregion

        #region ILastSeenRepository

        public async Task InsertLastSeen(DateTime timestamp)
        {
            // ProfileId is placed in the path and also sent as a query value, with an empty JSON
            // object as the body.
            await new WebResource(authorisation, $"profiles/{ProfileId}/lastSeen", new { profileId = ProfileId, timestamp }).Post(new { });
        }

        public async Task<string> GetDisplaySetupCode(Guid profileId)
        {
            // Follows the same path-plus-query pattern with the given profile id.
            return await new WebResource(authorisation, $"profiles/{profileId}/displaySetupCode", new {profileId}).Get<string>();
        }


        #endregion

        #region Remove IEventScheduleRepository

		/// <summary>
		/// Throws NotSupportedException at the call.
		/// </summary>
		public Task RegenerateReminders(EventScheduleModel eventScheduleModel, bool deleted = false)
        {
            throw new NotSupportedException();
        }
		#endregion Remove IEventScheduleRepository
		
        public async Task<SystemMessage> GetLatestMobileSystemMessage(string appVersion)
        {
            // appVersion is placed into the query by hand; a null contract gives null instead of a
            // SystemMessage.
            var contract = await new WebResource(authorisation, $"systemMessages/mobile/latest?appVersion={appVersion}").Get<MobileSystemMessageContract>();

            return contract != null ? new SystemMessage(contract) : null;
        }

        public async Task<EventScheduleSegment> GetOrganizationEventScheduleDetailsAsync(Guid scheduleID)
        {
            // Sends profileId as null, unlike GetEventScheduleDetailsAsync, which sends the
            // selected profile.
            return await new WebResource(authorisation, "eventSchedules", new { id = scheduleID, profileId = default(Guid?) }).Get<EventScheduleSegmentContract, EventScheduleSegment>(c => EventScheduleSegment.FromContract(c));
        }

        public async Task<EventInfoModel> GetOrganizationEventInfoAsync(
            Guid eventScheduleId, 
            DateTime eventDate)
        {
            // Asks for the number of events and the status along with the info.
            return await new WebResource(authorisation, "OrganizationEventInfo/getEventInfo", new { eventScheduleId, eventDate, includeNumberOfEvents = true, includeStatus = true }).Get<EventInfoContract, EventInfoModel>(eic => EventInfoModel.FromContract(eic));
        }

        public async Task<int> GetNoOfSharedOrgProfiles(Guid eventScheduleId, DateTime eventDate)
        {
            // Sends profileId as it is; the identity mapping returns the count.
            return await new WebResource(authorisation, "OrganizationEventInfo/getNoOfSharedOrgProfiles", new { eventScheduleId, eventDate, profileId }).Get<int, int>(c => c);
        }

        public async Task<IEnumerable<ToDoTaskWithAssignmentModel>> GetToDoTasksWithAssignment(Guid? profileId,
            DateTime? fromDate, DateTime? toDate, ToDoTaskQueryFilter filters)
        {
            // The filters go as a single JSON string query value; null filters send null.
            var filtersString = filters == null ? null : JsonConvert.SerializeObject(filters);
            var tasks = await new WebResource(authorisation, "todoTask/withAssignment", new {profileId, fromDate, toDate, filters = filtersString})
                .Get<IEnumerable<ToDoTaskWithAssignmentModel>>();
            
            return tasks;
        }

		public async Task<ToDoTaskInfoModel> GetToDoTaskInfo(Guid? profileId, Guid taskInfoId)
        {
			var task = await new WebResource(authorisation, "ToDoTaskInfo", new { profileId, taskInfoId}).Get<ToDoTaskInfoModel>();
			return task;
		}

        public async Task UpdateToDoTaskInfo(Guid? profileId, Guid taskInfoId, ToDoTaskInfoContract contract)
        {
            await new WebResource(authorisation, "ToDoTaskInfo", new {profileId, taskInfoId}).Put(contract);
        }

        public async Task<IEnumerable<ProfileToLinkNotificationContract>> GetPendingProfilesToLink()
        {
			return await new WebResource(authorisation, "profilesLink/pending").Get<IEnumerable<ProfileToLinkNotificationContract>>();
		}

		public async Task DoNotShowProfileLinkNotificationAgain(int profileUserId)
        {
			// profileUserId is an int key, not a Guid.
			await new WebResource(authorisation, "profilesLink/doNotShowNotificationAgain", new { profileUserId }).Post(string.Empty);
		}

        public async Task AddProfileToLinkedGroup(Guid profileToAddId, Guid? profileId)
        {
            //if profileId == null it is a one profile linking, otherwise it is a group linking
            object parameters;
            // parameters is typed object because the two anonymous types differ. When profileId is
            // null, it is left out of the query entirely rather than sent empty.
            if (profileId != null)
            {
                parameters = new { profileToAddId, profileId };
            }
            else
            {
                parameters = new { profileToAddId };
            }
				
			await new WebResource(authorisation, $"profilesLink/addProfileToGroup", parameters).Put(string.Empty);
        }

        public async Task<IEnumerable<ProfileLinkOptionContract>> GetLinkedProfiles(Guid profileId)
        {
            return await new WebResource(authorisation, "profilesLink", new { profileId }).Get<IEnumerable<ProfileLinkOptionContract>>();
        }

        public async Task DeleteLinkedProfiles(Guid profileId)
        {
            await new WebResource(authorisation, "profilesLink", new { profileId }).Delete();
        }

        public async Task UpdateLinkedProfiles(Guid profileId, IEnumerable<Guid> subProfiles)
        {
			// PUTs the full list of sub-profile ids for the profile.
			await new WebResource(authorisation, "profilesLink", new { profileId }).Put(subProfiles);
        }

		public async Task<IEnumerable<SystemColourContract>> GetWeekdayColoursAsync()
		{
			// Weekday colours and the full system colours list come from separate endpoints.
			return await new WebResource(authorisation, "systemColours/weekdayColours").Get<IEnumerable<SystemColourContract>>();
		}

        public async Task<IEnumerable<SystemColourContract>> GetSystemColoursAsync()
        {
            return await new WebResource(authorisation, "systemColours").Get<IEnumerable<SystemColourContract>>();
        }

        #endregion
	}
}
