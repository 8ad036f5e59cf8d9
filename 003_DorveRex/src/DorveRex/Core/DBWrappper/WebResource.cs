/*
 * Wraps one REST endpoint under the configured API base path in its own HttpClient, with fixed
 * headers, and offers GET, POST, PUT and DELETE helpers that serialize bodies and deserialize
 * responses with Json.NET. The constructor builds the request URI once, filling {name}
 * placeholders or appending query parameters from an object's properties. It also sets the Accept,
 * bearer, Origin and X-Requested-With headers. Every verb runs the same path: log, send, report
 * reachability to the global online status, and on a 401 ask the AuthService to refresh, reset the
 * bearer header and retry exactly once. Other failures become WebExceptionWithStatus carrying the
 * status code and the uri in Data, and some verbs also carry an error code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using System.Linq;
using JaltaLin.Contracts;
using System.Reflection;

namespace DorveRex.Core.DBWrappper
{

    /// <summary>
    /// Each instance targets a single URI fixed at construction, so a different path or parameter
    /// set needs a new instance.
    /// </summary>
    class WebResource
    {
        /// <summary>
        /// Headers set in the constructor are DefaultRequestHeaders, so they go with every request
        /// this instance sends; the Authorization default is replaced after a successful token
        /// refresh.
        /// </summary>
        public HttpClient HttpClient { get; } = new HttpClient();
        /// <summary>
        /// Full request URI computed once in the constructor; every verb sends to it, and it is
        /// written into logs and into the Data of thrown exceptions.
        /// </summary>
        string uri;
        public string RequestUri { get { return uri; } }
        AuthService authorization;

        /// <summary>
        /// Passes null parameters, so the URI is simply the base path plus path, with no
        /// placeholder filling or query string.
        /// </summary>
        public WebResource(AuthService authorization, string path, string resourceName = null, string resourceVersion = null) : this(authorization, path, null,resourceName, resourceVersion) { }

        public WebResource(AuthService authorization, string path, object parameters, string resourceName = null, string resourceVersion = null)
        {
            this.authorization = authorization;

            HttpClient = new HttpClient();
            HttpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() { NoCache = true };
			HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));
			HttpClient.DefaultRequestHeaders.UserAgent.ParseAdd("Mobile app");
            if (resourceName != null)
            {
                // Asks for a versioned vendor media type. With resourceName "visit" and
                // resourceVersion "2", the header is "application/vnd.cyvimex.visit.v2+json". A
                // null version yields ".v+json".
                HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.cyvimex." + resourceName + ".v" + resourceVersion + "+json"));
            }
            else
            {
                HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xhtml+xml"));
            }
            

            // The bearer header is attached only for a non-blank token; without one the request
            // goes out unauthenticated, and a 401 reply then triggers a refresh attempt.
            if (authorization != null && !string.IsNullOrWhiteSpace(authorization.AccessToken))
            {
                HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorization.AccessToken);
            }

            if (parameters != null)
            {
                // Example: path "/visits/{id}" with new { id = 5, q = "a b" } gives base +
                // "/visits/5?q=a%20b".
                uri = AddUrlParams(Configuration.Current.APIPath + path, parameters);
            }
            else
            {
                uri = Configuration.Current.APIPath + path;
            }
            // Origin is set to the API base path itself, not to a separate client origin.
            HttpClient.DefaultRequestHeaders.Add("Origin", Configuration.Current.APIPath);
            HttpClient.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
        }

        /// <summary>
        /// Fills each "{Name}" placeholder in baseUrl with the escaped value of the matching
        /// property; properties with no placeholder are appended as escaped query pairs.
        /// </summary>
        static string AddUrlParams(string baseUrl, object parameters)
        {

            var returnValue = new System.Text.StringBuilder(baseUrl);

            // A URL that already has a query string starts with "&" rather than a second "?".
            var wasAppended = baseUrl.Contains("?");
            // DeclaredProperties lists only properties declared on the runtime type itself, so
            // inherited properties are ignored; anonymous objects work directly.
            foreach (var p in parameters.GetType().GetTypeInfo().DeclaredProperties)
            {
                var name = p.Name;
                var val = p.GetValue(parameters);
                // DateTime values use the sortable "s" format (yyyy-MM-ddTHH:mm:ss), so no culture
                // is involved. A null value becomes an empty string, giving "name=" or an empty
                // placeholder.
                var valStr = val is DateTime ? ((DateTime)val).ToString("s") : val == null ? "" : val.ToString();
                var escapedStr = Uri.EscapeDataString(valStr);

                var placeholder = "{" + name + "}";
                // The check is against the original baseUrl and is case-sensitive;
                // StringBuilder.Replace replaces every occurrence of the placeholder.
                if (baseUrl.Contains(placeholder))
                {
                    returnValue.Replace(placeholder, escapedStr);
                    continue;
                }

                // After the first pair is appended, later pairs use "&".
                var addPrefix = wasAppended ? "&{0}={1}" : "?{0}={1}";
                returnValue.AppendFormat(addPrefix, Uri.EscapeDataString(name), escapedStr);
                wasAppended = true;
            }
            return returnValue.ToString();
        }

        /// <summary>
        /// Called only when no HTTP response arrived at all, marking the app offline for HTTP.
        /// </summary>
        void Failed()
        {
            Dependentor.Log("WebResource: Request failed:" + uri);
            Dependentor.NetworkControl.GlobalInstance.SetHttpRequestOnlineStatus(false);
        }

        /// <summary>
        /// Called whenever any response arrives, including error statuses, so the online flag
        /// reflects reachability, not request success.
        /// </summary>
        void Succeeded()
        {
            Dependentor.Log("WebResource: Request succeeded:" + uri);
            Dependentor.NetworkControl.GlobalInstance.SetHttpRequestOnlineStatus(true);
        }

        /// <summary>
        /// Without an AuthService this yields false, and the 401 then falls through to the normal
        /// error path.
        /// </summary>
        async Task<bool> RefreshToken()
        {
            var refreshed = authorization != null ? await authorization.RefreshToken() : false;
            return refreshed;
        }

        /// <summary>
        /// Builds fresh content from already buffered bytes and copies the source headers without
        /// validation. Each attempt sends this copy, so the caller's original content is left for
        /// the 401 retry to buffer again.
        /// </summary>
        static HttpContent CopyContent(byte[] body, HttpContent source)
        {
            var copy = new ByteArrayContent(body);
            foreach (var header in source.Headers)
            {
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return copy;
        }

        /// <summary>
        /// Identity converter: the JSON is deserialized straight to T.
        /// </summary>
        public Task<T> Get<T>()
        {
            return Get<T, T>((t) => t);
        }

        public Task<Stream> GetStream()
        {
            return GetStream(false);
        }

        /// <summary>
        /// Unlike Get, a 404 returns null here instead of throwing, and other error statuses throw
        /// without reading the response body.
        /// </summary>
        async Task<Stream> GetStream(bool retrying)
        {
            Dependentor.Log("WebResource: Get:" + uri);
            var task = HttpClient.GetAsync(uri);
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Failed();
                e.Data.Add("uri", uri);
                throw;
            }
            if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
            {
                Failed();
                task.Exception.Data.Add("uri", uri);
                throw new Exception("Http task failed, see inner exception", task.Exception);
            }
            Succeeded();
            if (!task.Result.IsSuccessStatusCode)
            {
                // Only the first attempt may refresh; the retry passes retrying=true, so a second
                // 401 ends in an exception instead of looping.
                if (task.Result.StatusCode == System.Net.HttpStatusCode.Unauthorized && !retrying)
                {
                    var refreshed = await RefreshToken();
                    if (refreshed)
                    {
                        if (authorization != null && !string.IsNullOrWhiteSpace(authorization.AccessToken))
                        {
                            // Updates the default header so both the retry and later calls on this
                            // instance use the refreshed token.
                            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorization.AccessToken);
                        }
                        return await GetStream(true);
                    }
                }
                if(task.Result.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }
                var sError = NewWebExceptionWithStatus(task.Result.StatusCode);
                throw sError;
            }
            // The caller receives the response body stream and is responsible for reading it.
            var stream = await task.Result.Content.ReadAsStreamAsync().ConfigureAwait(false);
            return stream;
        }


        public Task<M> Get<T, M>(Func<T, M> converter)
        {
            return Get<T, M>(converter, false);
        }

        /// <summary>
        /// Deserializes the body as T, then maps it through converter to M. For example,
        /// Get&lt;List&lt;X&gt;, int&gt;(l =&gt; l.Count) returns only the list's count.
        /// </summary>
        async Task<M> Get<T, M>(Func<T, M> converter, bool retrying)
        {
            Dependentor.Log("WebResource: Get:" + uri);
            var task = HttpClient.GetAsync(uri);
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Failed();
                e.Data.Add("uri", uri);
                throw;
            }
            if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
            {
                Failed();
                task.Exception.Data.Add("uri", uri);
                throw new Exception("Http task failed, see inner exception", task.Exception);
            }
            Succeeded();
            if (!task.Result.IsSuccessStatusCode)
            {
                if (task.Result.StatusCode == System.Net.HttpStatusCode.Unauthorized && !retrying)
                {
                    var refreshed = await RefreshToken();
                    if (refreshed)
                    {
                        if (authorization != null && !string.IsNullOrWhiteSpace(authorization.AccessToken))
                        {
                            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorization.AccessToken);
                        }
                        return await Get<T, M>(converter, true);
                    }
                }

                // Error bodies go through ReadException, which may attach a server error code.
                throw await ReadException(task.Result);
            }
            var json = await task.Result.Content.ReadAsStringAsync().ConfigureAwait(false);
            var resultObject = JsonConvert.DeserializeObject<T>(json);
            return converter(resultObject);
        }



        public Task Put(Stream stream)
        {
            // The stream is sent as-is, without rewinding and without a Content-Type header.
            var content = new StreamContent(stream);
            return Put(content);
        }

        public Task<T> Post<T>(Stream stream)
        {
            var content = new StreamContent(stream);
            return Post<T>(content);
        }
        /// <summary>
        /// The stream is rewound to position 0 first, so it must be seekable. It is sent as part
        /// "file" with filename "file.ext", and data is sent as a JSON part "data".
        /// </summary>
        public Task<T> Post<T>(Stream stream, object data)
        {
            var multiPartContent = new MultipartFormDataContent();
            stream.Position = 0;
            var streamContent = new StreamContent(stream);
            var stringContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

			
            multiPartContent.Add(streamContent, "file", "file.ext");
            multiPartContent.Add(stringContent, "data");

            return Post<T>(multiPartContent);
        }

        /// <summary>
        /// Passing a string selects Post(string), which form-encodes it; only non-string objects
        /// reach this JSON overload.
        /// </summary>
        public Task<string> Post(object content)
        {
            var json = JsonConvert.SerializeObject(content);
            return PostJsonString(json);
        }

		public Task<string> PostJsonString(string content)
		{
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            return Post(httpContent);
        }

        public Task<string> Post(string content)
        {
            // Sends the string as a nameless form field: "a b" becomes "=a+b".
            var httpContent = new StringContent(WebUtility.UrlEncode(content).Insert(0, "="), Encoding.UTF8, "application/x-www-form-urlencoded");
            return Post(httpContent);
        }
        public Task<string> Post(HttpContent httpContent)
        {
            return Post(httpContent, false);
        }
        /// <summary>
        /// Shared POST core. The body is buffered to bytes first, so the same bytes can be sent
        /// again by the 401 retry.
        /// </summary>
        async Task<string> Post(HttpContent httpContent, bool retrying)
        {
            Dependentor.Log("WebResource: Post:" + uri);
            var body = await httpContent.ReadAsByteArrayAsync().ConfigureAwait(false);
            var task = HttpClient.PostAsync(uri, CopyContent(body, httpContent));
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Failed();
                e.Data.Add("uri", uri);
                throw;
            }
            if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
            {
                Failed();
                task.Exception.Data.Add("uri", uri);
                throw new Exception("Http task failed, see inner exception", task.Exception);
            }
            Succeeded();

            if (!task.Result.IsSuccessStatusCode)
            {
                if (task.Result.StatusCode == System.Net.HttpStatusCode.Unauthorized && !retrying)
                {
                    var refreshed = await RefreshToken();
                    if (refreshed)
                    {
                        if (authorization != null && !string.IsNullOrWhiteSpace(authorization.AccessToken))
                        {
                            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorization.AccessToken);
                        }
                        return await Post(httpContent, true);
                    }
                }
                throw await ReadException(task.Result);
            }

            // Returns the raw response text; the Post<T> overloads deserialize it.
            var result = await task.Result.Content.ReadAsStringAsync().ConfigureAwait(false);
            return result;
        }



        /// <summary>
        /// The content is form-encoded via Post(string), not sent as JSON.
        /// </summary>
        public async Task<T> Post<T>(string content)
        {
            var json = await Post(content);
            var resultObject = JsonConvert.DeserializeObject<T>(json);
            return resultObject;
        }

        /// <summary>
        /// Serializes content to JSON, posts it, and deserializes the reply as T.
        /// </summary>
        public async Task<T> Post<T>(object content)
        {
            var json = await Post(content);
            var resultObject = JsonConvert.DeserializeObject<T>(json);
            return resultObject;
        }

        public async Task<T> Post<T>(HttpContent content)
        {
            var json = await Post(content);
            var resultObject = JsonConvert.DeserializeObject<T>(json);
            return resultObject;
        }



        /// <summary>
        /// Unlike Post(object), which goes straight to the JSON string path, this goes through
        /// Put(string), which also sends JSON.
        /// </summary>
        public Task Put(object content)
        {
            var json = JsonConvert.SerializeObject(content);
            return Put(json);
        }
        /// <summary>
        /// Sends the string verbatim as application/json; it is not form-encoded as Post(string)
        /// would do.
        /// </summary>
        public Task Put(string content)
        {
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            return Put(httpContent);
        }

        public Task Put(HttpContent httpContent)
        {
            return Put(httpContent, false);
        }

        /// <summary>
        /// Buffers and copies the body like Post. On failure it does not read the response body; it
        /// only maps 404 to an error code.
        /// </summary>
        public async Task Put(HttpContent httpContent, bool retrying)
        {
            Dependentor.Log("WebResource: Put:" + uri);
            var body = await httpContent.ReadAsByteArrayAsync().ConfigureAwait(false);
            var task = this.HttpClient.PutAsync(uri, CopyContent(body, httpContent));
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Failed();
                e.Data.Add("uri", uri);
                throw e;
            }
            if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
            {
                Failed();
                task.Exception.Data.Add("uri", uri);
                throw new Exception("Http task failed, see inner exception", task.Exception);
            }
            Succeeded();
            if (!task.Result.IsSuccessStatusCode)
            {
                if (task.Result.StatusCode == System.Net.HttpStatusCode.Unauthorized && !retrying)
                {
                    var refreshed = await RefreshToken();
                    if (refreshed)
                    {
                        if (authorization != null && !string.IsNullOrWhiteSpace(authorization.AccessToken))
                        {
                            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorization.AccessToken);
                        }
                        await Put(httpContent, true);
                        return;
                    }
                }

                // Example: a 404 produces ErrorData ItemDoesNotExist, while a 500 leaves ErrorData
                // unset.
                var errorData = task.Result.StatusCode == HttpStatusCode.NotFound ?
                    (ResponseErrorUserData?)ResponseErrorUserData.ItemDoesNotExist : null;

                throw NewWebExceptionWithStatus(task.Result.StatusCode, errorData);
            }
        }


        public Task Delete()
        {
            return Delete(false);
        }
        /// <summary>
        /// Same flow as the other verbs, except that a 404 counts as success because the item is
        /// already gone.
        /// </summary>
        public async Task Delete(bool retrying)
        {
            Dependentor.Log("WebResource: Delete:" + uri);
            var task = this.HttpClient.DeleteAsync(uri);
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Failed();
                e.Data.Add("uri", uri);
                throw e;
            }
            if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
            {
                Failed();
                task.Exception.Data.Add("uri", uri);
                throw new Exception("Http task failed, see inner exception", task.Exception);
            }
            Succeeded();
            if (!task.Result.IsSuccessStatusCode)
            {
                if (task.Result.StatusCode == System.Net.HttpStatusCode.Unauthorized && !retrying)
                {
                    var refreshed = await RefreshToken();
                    if (refreshed)
                    {
                        if (authorization != null && !string.IsNullOrWhiteSpace(authorization.AccessToken))
                        {
                            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorization.AccessToken);
                        }
                        await Delete(true);
                        return;
                    }
                }
                if (task.Result.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return;
                }
                else
                {
                    throw await ReadException(task.Result);
                }
            }
        }

        /// <summary>
        /// Expects a flat JSON object of string values, keyed by the member name of
        /// ResponseErrorUserData.ErrorDataKeyName. For example,
        /// {"ErrorDataKeyName":"ItemDoesNotExist"} sets ErrorData to ItemDoesNotExist. A missing
        /// key or an empty value gives Undefined.
        /// </summary>
        async Task<Exception> ReadException(HttpResponseMessage result)
        {
            var json = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
            var errorValue = ResponseErrorUserData.Undefined;
            try
            {
                var data = JsonConvert.DeserializeObject<IDictionary<string, string>>(json);
                if (data != null && data.Any(kp => kp.Key == ResponseErrorUserData.ErrorDataKeyName.ToString()))
                {
                    var error = data.Count > 0 ? data[ResponseErrorUserData.ErrorDataKeyName.ToString()] : "";
                    // Enum.Parse accepts a member name or a numeric string; an unknown name throws
                    // and is handled by the catch below.
                    errorValue = error != "" ? (ResponseErrorUserData)Enum.Parse(typeof(ResponseErrorUserData), error.ToString()) : ResponseErrorUserData.Undefined;
                }
            }
            catch(Exception e)
            {
                // Any parse failure, such as a non-JSON body, non-string values or an unknown enum
                // name, yields an exception carrying only the status code.
                var s = e.Message;
                return NewWebExceptionWithStatus(result.StatusCode);
            }
            return NewWebExceptionWithStatus(result.StatusCode, errorValue);
        }




        /// <summary>
        /// A null errorData leaves ErrorData at its default. The uri is added to Data, and status
        /// plus error code are logged before the exception is returned for the caller to throw.
        /// </summary>
        WebExceptionWithStatus NewWebExceptionWithStatus(System.Net.HttpStatusCode statusCode, ResponseErrorUserData? errorData = null)
        {
            var newError = new WebExceptionWithStatus(statusCode);
            if(errorData != null)
            {
                newError.ErrorData = errorData.Value;
            }
            newError.Data.Add("uri", uri);
            Dependentor.Log("WebResource: Request failed:" + uri + Environment.NewLine + statusCode.ToString() + Environment.NewLine + (errorData != null ? errorData.Value.ToString() : ""));
            return newError;
        }

    }
}
