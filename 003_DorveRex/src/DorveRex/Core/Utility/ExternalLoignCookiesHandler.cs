/*
 * Reads the cookies left by an external login page and returns either an error code with its
 * message or a login token, with unfilled tuple parts left null.
 */
using System.Linq;
using System.Collections.Generic;
using JaltaLin.Contracts;
namespace DorveRex.Core.Utility
{
    public class ExternalLoignCookiesHandler
    {
        public (ExternalLoginErrorCodes? errorCode, string errorMessage, string token) HandleCookies(object extCookies, string externalPageURL)
        {
            var result = (errorCode: (ExternalLoginErrorCodes?)null, errorMessage: (string)null, token: (string)null);

            // Cookies are read only for pages under the configured API path and only when they
            // come as a sequence of strings; otherwise all three results stay null.
            if (externalPageURL != null && externalPageURL.StartsWith(Configuration.Current.APIPath) && extCookies is IEnumerable<string> loginStateCookies)
            {
                string[] cookies = loginStateCookies.Select(c => c.Trim()).ToArray();
                
                // An error cookie takes precedence, so a token is not returned when both are
                // present.
                string cookieErr = cookies.FirstOrDefault(c => c.StartsWith("error="));
                if (cookieErr != null)
                {
                    // The unescaped value is treated as a resource name; if no such resource
                    // exists, the raw text itself becomes the message. Example:
                    // "error=Some%20Text" gives "Some Text".
                    string errReourceName = System.Uri.UnescapeDataString(cookieErr.Substring("error=".Length));
                    string err = AppResources.ResourceManager.GetString(errReourceName) ?? errReourceName;
                    result.errorCode = GetErrorCodeByMessage(err);
                    result.errorMessage = err;
                }
                else
                {
                    string cookieToken = cookies.FirstOrDefault(c => c.StartsWith("token="));
                    if (cookieToken != null)
                    {
                        // The token is returned as it is, without unescaping.
                        result.token = cookieToken.Substring("token=".Length);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps by comparing with localized resource texts, so only messages that resolved to those
        /// exact resources get a specific code.
        /// </summary>
        ExternalLoginErrorCodes GetErrorCodeByMessage(string message)
        {
            if (message == AppResources.UserNotRegisteredWith_island_is || message == AppResources.UserNotRegisteredWith_mmxTest)
            {
                return ExternalLoginErrorCodes.UserNotRegistered;
            }
            else if (message == AppResources.UserAlreadyExistsWith_island_is || message == AppResources.UserAlreadyExistsWith_mmxTest)
            {
                return ExternalLoginErrorCodes.UserAlreadyExists;
            }
            else
            {
                return ExternalLoginErrorCodes.Unknown;
            }

        }
    }
}
