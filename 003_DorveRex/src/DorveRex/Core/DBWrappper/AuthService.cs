/*
 * Obtains, holds and refreshes bearer tokens for one signed-in user by posting form-encoded grant
 * requests to the "Token" web resource. Each static factory creates an instance, runs one grant
 * and returns the instance only when the server accepted it. ProcessTokenResponse turns a
 * successful reply into the UserLogin kept in authorisation and schedules a refresh timer, so each
 * successful refresh schedules the next one. RefreshToken combines a semaphore with a shared
 * result object so that concurrent callers share one network request. Error replies become
 * AuthResult codes thrown as AuthenticationError, while an expired token flips the one-way logout
 * flag and starts the app-level logout on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveRex.Core.LocalModel;
using Newtonsoft.Json;

namespace DorveRex.Core.DBWrappper
{
    /// <summary>
    /// One instance stands for one authenticated session; the AuthenticateAdhoc methods return
    /// separate instances and leave this one's state untouched.
    /// </summary>
    public class AuthService
    {

        /// <summary>
        /// The current user and token data. It is null after the parameterless constructor until a
        /// grant succeeds, and the properties below read it without a null check, so they must only
        /// be used on an authenticated instance.
        /// </summary>
        private UserLogin authorisation;

        /// <summary>
        /// Replaced by every SetupTokenRefreshing call, so Logout stops only the timer created most
        /// recently.
        /// </summary>
        private ITimer refreshTokenTimer;
      

        public UserLogin UserData
        { 
            get { return authorisation; }
        }

        public Guid UserId
        {
            get { return authorisation.UserId; }
        }

        public string UserName
        {
            get { return authorisation.UserIdentityName; }
        }

        public string AccessToken
        {
            get { return authorisation.AuthorizationAccessToken; }
        }

        public string VideoAccount
        {
            get { return authorisation.VideoAccount; }
        }

        public string CountryCode
        {
            get { return authorisation.CountryCode; }
        }

        /// <summary>
        /// 0 while logged in and 1 after Logout. It is an int so that Interlocked.CompareExchange
        /// can flip it atomically, and nothing resets it, so a logged-out instance never refreshes
        /// again.
        /// </summary>
        private volatile int _loggedOut=0;

        private bool loggedOut => _loggedOut != 0;

        /// <summary>
        /// Serializes refresh requests so that only one refresh POST is in flight at a time.
        /// </summary>
        private readonly SemaphoreSlim refreshingTokenMutex = new SemaphoreSlim(1);
        /// <summary>
        /// The current refresh "generation". Callers take this reference before waiting on the
        /// semaphore, and it is swapped for a fresh object once a requesting caller finishes.
        /// </summary>
        private RefreshingTokenResult currentRefreshingTokenResult = new RefreshingTokenResult();
        /// <summary>
        /// Guards only the read and the swap of currentRefreshingTokenResult, not the network call.
        /// </summary>
        private object currentRefreshingTokenResultLock = new object();


        private AuthService()
        {
            
        }

        /// <summary>
        /// Wraps login data that is already known and schedules no refresh timer, unlike the
        /// UserLogin overload of GetAuthentication.
        /// </summary>
        private AuthService(UserLogin adHocAuthorisation)
        {
            authorisation = adHocAuthorisation;
        }

        /// <summary>
        /// Returns null when ProcessTokenResponse reports wrong credentials. AuthenticationError
        /// and WebException from the grant propagate to the caller.
        /// </summary>
        public static async Task<AuthService> GetNewDeviceAuthentication(string login)
        {
            var a = new AuthService();
            if (await a.AuthenticateNewDevice(login)) return a;
            return null;
        }

        public static async Task<AuthService> GetNewDeviceAuthentication(string deviceUser,string code)
        {
            var a = new AuthService();
            if (await a.AuthenticateNewDevice(deviceUser,code)) return a;
            return null;
        }


        /// <summary>
        /// An instance method because this session's credentials are passed along with the profile
        /// registration request. The new session is returned and this one is left unchanged.
        /// </summary>
        public async Task<AuthService> GetNewDeviceAuthentication(string login, Guid profileId)
        {
            var a = new AuthService();
            if (await a.AuthenticateNewDeviceForProfile(this, login, profileId)) return a;
            return null;
        }

        public static async Task<AuthService> GetAuthenticationExternal(string code, Guid? organizationId)
        {
            var a = new AuthService();
            if (await a.ExchangeCodeToToken(code, organizationId)) return a;
            return null;
        }


        public static async Task<AuthService> GetAuthentication(string login, string password, string otp, Guid? organizationId)
        {
            var a = new AuthService();
            if (await a.Authenticate(login, password, otp, organizationId)) return a;
            return null;
        }

        public static async Task<AuthService> GetAuthentication(string login, string PIN, Guid? organizationId)
        {
            var a = new AuthService();
            if (await a.Authenticate(login, PIN, organizationId)) return a;
            return null;
        }



        /// <summary>
        /// Adopts stored login data and starts the refresh timer. Authenticate(UserLogin) always
        /// returns true, so the result is never null.
        /// </summary>
        public static AuthService GetAuthentication( UserLogin userData)
        {
            var a = new AuthService();
            if (a.Authenticate(userData)) return a;
            return null;
        }

        /// <summary>
        /// No refresh timer is set up here, so the token expires unless a caller refreshes it
        /// explicitly.
        /// </summary>
        public static AuthService GetWebAPIAuthentication(UserLogin userData)
        {
            return new AuthService(userData);
        }

        private bool Authenticate(UserLogin userData)
        {
            authorisation = userData;

            SetupTokenRefreshing();

            return true;
        }

        /// <summary>
        /// Returns true without any network call when the token has more than ten minutes left,
        /// when there is no authorisation, or after logout.
        /// </summary>
        public async Task<bool> CheckRefreshToken()
        {
                if(ShouldRefreshToken())
                    return await RefreshToken();
                return true;
        }

        private bool ShouldRefreshToken()
        {
            // Example: the token expires at 12:08 and the time is now 12:00; 12:08 is earlier than
            // 12:10, so a refresh is due.
            return authorisation!=null && !loggedOut && authorisation.AuthorizationAccessTokenExpiration < DateTime.Now.AddMinutes(10);
        }

        /// <summary>
        /// Any exception is swallowed, so a failure to schedule leaves the session without
        /// automatic refresh rather than failing authentication.
        /// </summary>
        void SetupTokenRefreshing()
        {
            try
            {
                if (authorisation == null)
                    return;

                if (loggedOut) return;

                TimeSpan dueIn;

                // A token already inside the ten-minute window is refreshed after one second;
                // otherwise the timer fires five minutes before expiry. Example: expiry in 60
                // minutes gives a 55-minute delay, and expiry in 8 minutes gives 1 second.
                dueIn = authorisation.AuthorizationAccessTokenExpiration < DateTime.Now.AddMinutes(10) ? TimeSpan.FromSeconds(1) : authorisation.AuthorizationAccessTokenExpiration - DateTime.Now.AddMinutes(5);

                Trace.WriteLine($"AuthService.SetupTokenRefreshing, UserId: {authorisation?.UserId}");

                refreshTokenTimer = new Timer();
                // The callback checks ShouldRefreshToken again because a logout or another refresh
                // may have happened while it waited. The refresh is not awaited, and its success
                // sets up the next timer through ProcessTokenResponse.
                refreshTokenTimer.StartTimer(dueIn, () =>
                {
                    if (ShouldRefreshToken())
                    {
                        RefreshToken().ContinueWith(t => 
                        {
                            if (t.Status != TaskStatus.RanToCompletion)
                            {
                                var message = t.Exception.Message;
                            }
                        }).ConfigureAwait(false);
                    }

                    return false;
                });
            }
            catch
            {
            }

            
        }

        /// <summary>
        /// Callers that arrive while a refresh is in flight share its outcome instead of posting
        /// again. Returns false after logout, with no authorisation, or when the refresh fails or
        /// throws.
        /// </summary>
        public async Task<bool> RefreshToken()
        {
            if (loggedOut) return false;

            if (authorisation == null)
                return false;

            Trace.WriteLine("AuthService.RefreshToken");
            RefreshingTokenResult myRefreshingTokenResult;
            lock (currentRefreshingTokenResultLock)
            {
                // The generation is captured before waiting. Every caller that captures the same
                // object while the first request runs finds Result already set once it gets the
                // semaphore.
                myRefreshingTokenResult = currentRefreshingTokenResult;
            }
            Trace.WriteLine("AuthService.RefreshToken, got myRefreshingTokenResult, waiting for refreshingTokenMutex");
            await refreshingTokenMutex.WaitAsync();
            // Only the first caller of a generation sees Result as null, so only that caller sends
            // the request.
            bool requestedToken = !myRefreshingTokenResult.Result.HasValue;
            try
            {
                Trace.WriteLine($"AuthService.RefreshToken, within refreshingTokenMutex, myRefreshingTokenResult.Result: {myRefreshingTokenResult.Result}");
                if (requestedToken)
                {
                    string clientID = Configuration.Current.WebAccessClientId;
                    string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();

                    
                    WebResource resource = new WebResource(null, "Token");
                    // The refresh token and device id are URL-encoded so that the form body stays
                    // well formed.
                    HttpResponseMessage s = await resource.HttpClient
                        .PostAsync(resource.RequestUri,
                            new StringContent(
                                $"grant_type=refresh_token&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&refresh_token={WebUtility.UrlEncode(authorisation.RefreshAccessToken)}&deviceDescription={DeviceInfo.GetDeviceDescription()}",
                                Encoding.UTF8, "application/x-www-form-urlencoded"));


                    // ProcessTokenResponse replaces authorisation with the new tokens and
                    // reschedules the timer. It returns false only for wrong credentials and
                    // throws for other errors, which the catch below turns into false.
                    bool isSuccess = await ProcessTokenResponse(s);
                    Trace.WriteLine($"AuthService.RefreshToken, processed response, isSuccess: {isSuccess}");
                    // Publishes the outcome to every caller waiting on the same generation.
                    myRefreshingTokenResult.Result = isSuccess;
                    if (isSuccess)
                    {
                        // ToUserData never sets DeviceUserId, so the device binding and display
                        // profile kept in the stored login are copied onto the refreshed login.
                        var existingUserLogin = Configuration.Current.UpdateUserLogin(authorisation);
                        if (existingUserLogin != null)
                        {
                            Trace.WriteLine("AuthService.RefreshToken, copying DeviceUserId and DisplayProfileId from existing user login");
                            authorisation.DeviceUserId = existingUserLogin.DeviceUserId;
                            authorisation.DisplayProfileId = existingUserLogin.DisplayProfileId;
                        }
                    }
                }
                // Waiting callers return the first caller's result here without touching the
                // network.
                return myRefreshingTokenResult.Result.Value;
            }
            catch (Exception e)
            {
                string message = e.Message;
                Trace.WriteLine("AuthService.RefreshToken, got exception: " + message);
                // The failure is also recorded in the shared object, so waiting callers return
                // false instead of reading a null Result.
                myRefreshingTokenResult.Result = false;

                return false;
            }
            finally
            {
                Trace.WriteLine($"AuthService.RefreshToken, releasing refreshingTokenMutex, requestedToken: {requestedToken}, result: {myRefreshingTokenResult.Result}");
                // Only the caller that sent the request starts a new generation, and it does so
                // after the result is published, so the next call after this point sends a new
                // request.
                if (requestedToken)
                {
                    lock (currentRefreshingTokenResultLock)
                    {
                        currentRefreshingTokenResult = new RefreshingTokenResult();
                    }
                }
                refreshingTokenMutex.Release();
            }
        }

        /// <summary>
        /// Registers this device for the login through the register_device grant. On success the
        /// login is remembered as DeviceUserId and the session is persisted through SetUserLogin.
        /// </summary>
        private async Task<bool> AuthenticateNewDevice(string login)
        {


            string clientID = Configuration.Current.WebAccessClientId;
            string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
            string urlParams = $"grant_type=register_device&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(login)}&deviceDescription={DeviceInfo.GetDeviceDescription()}";


            WebResource resource = new WebResource(null, "Token");
            HttpResponseMessage s = await resource.HttpClient.PostAsync(resource.RequestUri, new StringContent(urlParams, Encoding.UTF8, "application/x-www-form-urlencoded"));

            if (await ProcessTokenResponse(s))
            {
                authorisation.DeviceUserId = login;

                Configuration.Current.SetUserLogin(authorisation);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same registration as the login overload, but it also sends the device setup code; the
        /// invalid_deviceCode errors in ProcessAuthError refer to this code.
        /// </summary>
        private async Task<bool> AuthenticateNewDevice(string deviceUser, string code)
        {


            string clientID = Configuration.Current.WebAccessClientId;
            string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
            string urlParams = $"grant_type=register_device&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(deviceUser)}&deviceCode={WebUtility.UrlEncode(code)}&deviceDescription={DeviceInfo.GetDeviceDescription()}";


            WebResource resource = new WebResource(null, "Token");
            HttpResponseMessage s = await resource.HttpClient.PostAsync(resource.RequestUri, new StringContent(urlParams, Encoding.UTF8, "application/x-www-form-urlencoded"));

            if (await ProcessTokenResponse(s))
            {
                authorisation.DeviceUserId = deviceUser;

                Configuration.Current.SetUserLogin(authorisation);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers the device for one profile, and the request is built with the existing session
        /// passed to WebResource. On success both the profile id and the login are stored before
        /// persisting.
        /// </summary>
        private async Task<bool> AuthenticateNewDeviceForProfile(AuthService existingAuthorisation, string login, Guid profileId)
        {
            try
            {
                string clientID = Configuration.Current.WebAccessClientId;
                string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
                
                string urlParams = $"grant_type=register_device&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(login)}&profileId={profileId.ToString()}&deviceDescription={DeviceInfo.GetDeviceDescription()}";


                WebResource resource = new WebResource(existingAuthorisation, "Token");
                HttpResponseMessage s = await resource.HttpClient.PostAsync(resource.RequestUri, new StringContent(urlParams, Encoding.UTF8, "application/x-www-form-urlencoded"));

                if (await ProcessTokenResponse(s))
                {
                    authorisation.DisplayProfileId = profileId;
                    authorisation.DeviceUserId = login;

                    Configuration.Current.SetUserLogin(authorisation);

                    return true;
                }
                return false;
            }
            catch (Exception)
            {

                throw;
            }
        }
        

        /// <summary>
        /// Trades an authorization code for tokens. The organization is sent only when it is given,
        /// and in DisplayOnly mode the session is kept in memory but not persisted.
        /// </summary>
        public async Task<bool> ExchangeCodeToToken(string code, Guid? organizationId)
        {


            string clientID = Configuration.Current.WebAccessClientId;
            string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
            string urlParams = $"grant_type=authorization_codem&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&code={WebUtility.UrlEncode(code)}&deviceDescription={DeviceInfo.GetDeviceDescription()}&devicesecret={Configuration.Current.DeviceSecret}";

            if (organizationId.HasValue)
                urlParams+=$"&organizationId={organizationId.Value.ToString()}";

            WebResource resource = new WebResource(null, "Token");
            HttpResponseMessage s = await resource.HttpClient.PostAsync(resource.RequestUri,new StringContent(urlParams, Encoding.UTF8, "application/x-www-form-urlencoded"));

            if (await ProcessTokenResponse(s))
            {

                if (!Configuration.Current.DisplayOnly)
                {
                    Configuration.Current.SetUserLogin(authorisation);
                }
                                   
                return true;
            }
            return false;
        }

        

        /// <summary>
        /// A blank or whitespace otp selects the plain password grant; any other value selects the
        /// two-factor grant with the otp added. A Need2FA error from the server tells the caller to
        /// retry with an otp.
        /// </summary>
        private async Task<bool> Authenticate(string login, string password, string otp, Guid? organizationId)
        {
            
            
                string clientID = Configuration.Current.WebAccessClientId;
                string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
                string urlParams;
                if (string.IsNullOrWhiteSpace(otp))
                {
                    urlParams = $"grant_type=password&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(login)}&password={WebUtility.UrlEncode(password)}&deviceDescription={DeviceInfo.GetDeviceDescription()}&devicesecret={Configuration.Current.DeviceSecret}";
                }
                else
                {
                    urlParams = $"grant_type=password2fa&&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(login)}&password={WebUtility.UrlEncode(password)}&otp={WebUtility.UrlEncode(otp)}&deviceDescription={DeviceInfo.GetDeviceDescription()}&devicesecret={Configuration.Current.DeviceSecret}";
                }


                if (organizationId.HasValue)
                    urlParams += $"&organizationId={organizationId.Value.ToString()}";

                WebResource resource = new WebResource(null, "Token");
                HttpResponseMessage s = await resource.HttpClient.PostAsync(resource.RequestUri, new StringContent(urlParams, Encoding.UTF8, "application/x-www-form-urlencoded"));

                if (await ProcessTokenResponse(s))
                {
                    if (!Configuration.Current.DisplayOnly)
                    {
                        Configuration.Current.SetUserLogin(authorisation);
                    }
                    return true;
                }
                return false;
            
        }

        /// <summary>
        /// PIN sign-in through the devicepin grant. PINLocked and PINExpired errors arrive as
        /// AuthenticationError, and wrong credentials give false.
        /// </summary>
        private async Task<bool> Authenticate(string login, string PIN, Guid? organizationId)
        {


            string clientID = Configuration.Current.WebAccessClientId;
            string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
            string urlParams = $"grant_type=devicepin&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(login)}&pin={WebUtility.UrlEncode(PIN)}&devicesecret={Configuration.Current.DeviceSecret}&deviceDescription={DeviceInfo.GetDeviceDescription()}";

            if (organizationId.HasValue)
                urlParams += $"&organizationId={organizationId.Value.ToString()}";


            WebResource resource = new WebResource(null, "Token");
            HttpResponseMessage s = await resource.HttpClient.PostAsync(resource.RequestUri, new StringContent(urlParams, Encoding.UTF8, "application/x-www-form-urlencoded"));

            if (await ProcessTokenResponse(s))
            {
                if (!Configuration.Current.DisplayOnly)
                {
                    Configuration.Current.SetUserLogin(authorisation);
                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Authenticates a different user on top of this session and returns that user's session,
        /// or null for wrong credentials. The organization id comes from this session, and this
        /// session's tokens and timer are not changed.
        /// </summary>
        public async Task<AuthService> AuthenticateAdhoc(string login, string password, string otp)
        {
            try
            {
                string clientID = Configuration.Current.WebAccessClientId;
                string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();
                string urlParams;
                
                if (string.IsNullOrWhiteSpace(otp))
                {
                    urlParams = $"grant_type=password&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(login)}&password={WebUtility.UrlEncode(password)}&deviceDescription={DeviceInfo.GetDeviceDescription()}";
                }
                else
                {
                    urlParams = $"grant_type=password2fa&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&username={WebUtility.UrlEncode(login)}&password={WebUtility.UrlEncode(password)}&otp={WebUtility.UrlEncode(otp)}&deviceDescription={DeviceInfo.GetDeviceDescription()}";
                }

                // Only here is a missing organization tolerated; the other AuthenticateAdhoc
                // overloads read OrganizationId.Value and need it to be set.
                if (authorisation.OrganizationId != null)
                    urlParams += $"&organizationId={authorisation.OrganizationId.Value.ToString()}";


                var result =
                await PostAdHocAuthentication(null,urlParams);
                return result;
            }
            catch (Exception e)
            {
                throw e;
            }

            

        }

        

        /// <summary>
        /// Code-and-PIN sign-in inside this session's organization. This session's credentials are
        /// passed to WebResource with the request.
        /// </summary>
        public async Task<AuthService> AuthenticateAdhoc(string code, string pin)
        {
            try
            {

                string clientID = Configuration.Current.WebAccessClientId;
                string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();

                string urlParams =
                    $"grant_type=codepin&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&code={WebUtility.UrlEncode(code)}&pin={WebUtility.UrlEncode(pin)}&organizationId={ authorisation.OrganizationId.Value.ToString()}&deviceDescription={DeviceInfo.GetDeviceDescription()}";

                var result = await PostAdHocAuthentication(this, urlParams);

                return result;

            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Exchanges an external token for a separate session in this session's organization, using
        /// the same grant type as ExchangeCodeToToken.
        /// </summary>
        public async Task<AuthService> AuthenticateAdhoc(string externalToken)
        {
            try
            {
                string clientID = Configuration.Current.WebAccessClientId;
                string deviceId = Dependentor.Platform.GlobalInstance.GetDeviceID();

                string urlParams =
                    $"grant_type=authorization_codem&client_id={clientID}&deviceId={WebUtility.UrlEncode(deviceId)}&code={WebUtility.UrlEncode(externalToken)}&organizationId={ authorisation.OrganizationId.Value.ToString()}&deviceDescription={DeviceInfo.GetDeviceDescription()}";
                var result = await PostAdHocAuthentication(this, urlParams);

                return result;

            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Handles the reply like ProcessTokenResponse, but wraps the result in a new AuthService
        /// through the private constructor. The new session has no refresh timer, nothing is
        /// persisted, and the current session is left unchanged.
        /// </summary>
        private async Task<AuthService> PostAdHocAuthentication(AuthService existingAuth, string urlParams)
        {
            WebResource resource = new WebResource(existingAuth, "Token");

            HttpResponseMessage s = await resource.HttpClient.PostAsync(resource.RequestUri,
                new StringContent(urlParams, Encoding.UTF8, "application/x-www-form-urlencoded"));

            if (s.IsSuccessStatusCode)
            {
                string authResponseString = await s.Content.ReadAsStringAsync();

                AuthResponse adhocAuthorisation = JsonConvert.DeserializeObject<AuthResponse>(authResponseString);
                // Expiry comes from the local clock at the time of receipt. Example: expires_in
                // 3600 received at 12:00 gives 13:00.
                adhocAuthorisation.ExpirationDate = DateTime.Now.AddSeconds(adhocAuthorisation.expires_in);

                // A server flag can require a secure device, and the session is refused before it
                // is built when this device does not qualify.
                if (adhocAuthorisation.onlySecureDeviceAllowed && !Dependentor.Platform.GlobalInstance.IsDeviceSecure())
                {
                    throw new AuthenticationError(AuthResult.DeviceNotSecure);
                }

                UserLogin userLogin = adhocAuthorisation.ToUserData();

                return new AuthService(adhocAuthorisation.ToUserData());
            }
            else
            {
                // Only 400 replies carry token-endpoint error JSON. Any other failure status
                // becomes a WebException whose message includes the status code and the response
                // body.
                if (s.StatusCode != HttpStatusCode.BadRequest)
                {
                    string text = await s.Content.ReadAsStringAsync();
                    throw new WebException("Network error:" + s.StatusCode.ToString() + text);
                }
                AuthenticationError authError = await ProcessAuthError(s);
                // Wrong credentials are an expected result and give null; every other error code
                // is thrown.
                if (authError.Error == AuthResult.WrongCredentials) return null;
                else
                    throw authError;
            }
        }

        /// <summary>
        /// Returns true and replaces this session's tokens on success. Returns false only for wrong
        /// credentials and throws AuthenticationError or WebException for every other failure.
        /// </summary>
        private async Task<bool> ProcessTokenResponse(HttpResponseMessage s)
        {
            bool result = false;
            if (s.IsSuccessStatusCode)
            {
                result = true;
                string authResponseString = await s.Content.ReadAsStringAsync();
                AuthResponse authorisation =
                    JsonConvert.DeserializeObject<AuthResponse>(authResponseString);
                authorisation.ExpirationDate = DateTime.Now.AddSeconds(authorisation.expires_in);

                // The check comes before authorisation is assigned, so a refused device leaves the
                // previous tokens in place.
                if (authorisation.onlySecureDeviceAllowed && !Dependentor.Platform.GlobalInstance.IsDeviceSecure())
                {
                    throw new AuthenticationError(AuthResult.DeviceNotSecure);
                }

                this.authorisation = authorisation.ToUserData();

                // The new expiry is used to schedule the next automatic refresh.
                SetupTokenRefreshing();
            }
            else
            {
                if (s.StatusCode != HttpStatusCode.BadRequest)
                {
                    string text = await s.Content.ReadAsStringAsync();
                    throw new WebException("Network error:" + s.StatusCode.ToString() + text);
                }

                AuthenticationError authError = await ProcessAuthError(s);
                if (authError.Error == AuthResult.WrongCredentials) return false;

                throw authError;

            }

            return result;
        }

        /// <summary>
        /// Maps a 400 token error body of the form {"error": ..., "error_description": ...} to an
        /// AuthResult. The error is returned, not thrown, and a missing, unknown or unparsable body
        /// gives AuthResult.Error.
        /// </summary>
        private async Task<AuthenticationError> ProcessAuthError(HttpResponseMessage s)
        {

            string json = await s.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                // A body that is not a flat string-to-string JSON object throws during parsing and
                // ends in the catch, which returns Error.
                IDictionary<string,string> data = JsonConvert.DeserializeObject<IDictionary<string,string>>(json);
                string error;
                if (data != null && data.TryGetValue("error", out error))
                {
                    string errorDescription = data.TryGetValue("error_description", out var d) ?d:null;
                    switch (error)
                    {
                        case "invalid_grant":
                            switch (errorDescription)
                            {
                                case "Need 2FA.":
                                    return new AuthenticationError(AuthResult.Need2FA);
                                case "Need organization":
                                    List<OrganizationModel> organizations = null;
                                    // The organizations header holds a JSON list whose names are
                                    // URL-encoded. When it is absent, Organizations stays null on
                                    // the returned error.
                                    if (s.Headers.Any(h => h.Key == "X-Cyvimex-Organizations"))
                                    {
                                        var orgListsH = s.Headers.First(h => h.Key == "X-Cyvimex-Organizations");
                                        organizations = JsonConvert.DeserializeObject<List<OrganizationModel>>(orgListsH.Value.First());
                                        foreach (var org in organizations)
                                        {
                                            org.Name = System.Web.HttpUtility.UrlDecode(org.Name);
                                        }
                                    }
                                    return new AuthenticationError(AuthResult.NeedOrganization) { Organizations = organizations };
                                case "Need organization Id for the user.":
                                    return new AuthenticationError(AuthResult.WrongOrganizationForUser);

                                case "Account locked":
                                    return new AuthenticationError(AuthResult.AccountLocked);

                                case "PIN locked":
                                    return new AuthenticationError(AuthResult.PINLocked);

                                case "The user name or password is incorrect":
                                    return new AuthenticationError(AuthResult.WrongCredentials);

                                case "Account pending confirmation":
                                    return new AuthenticationError(AuthResult.AccountPendingConfirmation);

                                case "Wrong IP":
                                    return new AuthenticationError(AuthResult.WrongIP);

                                case "PIN expired":
                                    return new AuthenticationError(AuthResult.PINExpired);

                                // An invalid_grant with no description is treated as an expired
                                // token: the session is logged out, and Error is still returned.
                                case null:
                                    TokenExpiredOrMissing();
                                    break;
                            }
                            break;

                        case "invalid_deviceId":
                            return new AuthenticationError(AuthResult.WrongDevice);

                        case "invalid_deviceCode":
                            switch (errorDescription)
                            {
                                case "Device setup code is expired":
                                    return new AuthenticationError(AuthResult.DeviceRegisterCodeExpired);

                                case "Device setup code not found":
                                    return new AuthenticationError(AuthResult.DeviceRegisterCodeNotFound);
                            }
                            break;

                        // Logs out just as the undescribed invalid_grant does, then falls through
                        // to the generic Error result.
                        case "token_expired":
                            TokenExpiredOrMissing();
                            break;
                    }
                }
            }
            catch (Exception)
            {

                return new AuthenticationError(AuthResult.Error);
            }
            return new AuthenticationError(AuthResult.Error);
        }


        /// <summary>
        /// Logout lets only the first call through, so the app-level logout runs once even when
        /// several requests fail together.
        /// </summary>
        private void TokenExpiredOrMissing()
        {
            
            if (Logout())
            {
                IDBUserService dbService = ApplicationController.Instance.DBService;
                bool navigateToLogin = true;
                if (dbService == null)
                    return;
                if (dbService is MultiUserService)
                {
                    // Navigation to the login screen is skipped when the multi-user service has
                    // more than one profile.
                    navigateToLogin = !((MultiUserService)dbService).HasMultipleProfiles;
                }
                // When the session has a display profile, that profile's service is selected and
                // passed to the app-level logout.
                if (authorisation.DisplayProfileId != null)
                {
                    dbService = ApplicationController.Instance.DBService.SelectProfile(authorisation.DisplayProfileId.Value);
                }
                var a = dbService;
                // The app-level logout is queued on the main thread and not awaited.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    ApplicationController.Instance.Logout(a, navigateToLogin, true, true).ConfigureAwait(false);
                });
            }

        }

        
        /// <summary>
        /// CompareExchange returns the previous value, so only the call that changes 0 to 1 returns
        /// true. Example: when two calls race, one gets true and stops the timer, and the other
        /// gets false.
        /// </summary>
        public bool Logout()
        {
            var wasLoggedIn = Interlocked.CompareExchange(ref _loggedOut, 1, 0) == 0;

            Trace.WriteLine($"AuthService.Logout, wasLoggedIn: {wasLoggedIn}, refreshTokenTimer exists: {refreshTokenTimer!=null}");


            if (wasLoggedIn && refreshTokenTimer != null)
            {
                refreshTokenTimer.StopTimer();
            }
            return wasLoggedIn;
        }
        
        

        /// <summary>
        /// Only OK has an explicit value (0); the rest are numbered in order from 1, so inserting a
        /// member renumbers every member after it.
        /// </summary>
        public enum AuthResult
        {
            OK = 0,
            Error,
            WrongCredentials,
            Need2FA,
            NeedOrganization,
            WrongDevice,
            AccountLocked,
            PINLocked,
            AccountPendingConfirmation,
            WrongIP,
            DeviceNotSecure,
            DeviceRegisterCodeExpired,
            DeviceRegisterCodeNotFound,
            PINExpired,
            WrongOrganizationForUser
        }

        public class AuthenticationError : Exception
        {
            internal AuthenticationError(AuthResult error)
            {
                Error = error;
            }

            public AuthResult Error { get; private set; }
            /// <summary>
            /// Filled only for NeedOrganization, and null even then when the reply had no
            /// organizations header.
            /// </summary>
            public List<OrganizationModel> Organizations { get; set; }


        }
        /// <summary>
        /// Result null means this generation's refresh has not finished. It is a class so that all
        /// callers holding the same reference see the published result.
        /// </summary>
        private class RefreshingTokenResult
        {
            public bool? Result = null;
        }

        /// <summary>
        /// Property names match the JSON fields of the token reply. ExpirationDate is a plain field
        /// computed locally from expires_in, not read from the reply.
        /// </summary>
        internal class AuthResponse
        {

            public string access_token { get; set; }
            public string refresh_token { get; set; }
            public DateTime ExpirationDate;
            public string token_type { get; set; }
            public int expires_in { get; set; }
            public Guid userId { get; set; }
            public string userName { get; set; }
            public string displayName { get; set; }

            public string organizationName { get; set; }
            public string preferredLanguage { get; set; }
            public string videoAccount { get; set; }
            public string videoPassword { get; set; }

            public string organizationUser { get; set; }
            public Guid? organizationId { get; set; }

            public bool onlySecureDeviceAllowed { get; set; }

            public string pinExpiresUtc { get; set; }

            public string extendedLoginSession { get; set; }
            public string countryCode { get; set; }
            public Guid? profileId { get; set; }

            /// <summary>
            /// userName and organizationUser must be non-null. DeviceUserId is not set here, so
            /// callers fill it in afterwards.
            /// </summary>
            public UserLogin ToUserData()
            {
                var a =new UserLogin()
                {
                    UserId = userId,
                    OrganizationId = organizationId,
                    Email = !(!userName.Contains(":") && userName.Contains("@")) ? string.Empty : userName,
                    UserIdentityName = userName,
                    OrganizationName = organizationName,
                    OrganizationUser = organizationUser.ToLower()=="true",
                    VideoAccount = videoAccount,
                    VideoPassword = videoPassword,
                    AuthorizationAccessToken = access_token,
                    AuthorizationAccessTokenExpiration = ExpirationDate,
                    RefreshAccessToken = refresh_token,
                    ExternalUser = userName.Contains(":"),
                    Language = preferredLanguage,
                    OnlySecureDeviceAllowed = onlySecureDeviceAllowed,
                    PinExpiresUtc = ParseToUTC(pinExpiresUtc),
                    ExtendedLoginSession = !string.IsNullOrEmpty(extendedLoginSession) && bool.Parse(extendedLoginSession),
                    CountryCode = countryCode,
                    DisplayProfileId = profileId,
                    DisplayName=displayName

                };

                return a;
            }

            /// <summary>
            /// Returns null for an empty or unparsable string. Parsing uses the current culture,
            /// and a value without a zone is taken as local time before converting to UTC.
            /// </summary>
            DateTime? ParseToUTC(string str)
            {
                if (string.IsNullOrEmpty(str)) return null;
                DateTime r;
                if (!DateTime.TryParse(str, out r)) return null;
                return r.ToUniversalTime();
            }
        }
    }
    
}
