/*
 * Shared static read-only values used across the app: page addresses for terms, privacy and the
 * home page, the key name for an external auth user id, a user agent fragment, a fixed storage id
 * for call events, fallback image file names for general and call events, and a placeholder token
 * for copy fields.
 */
using System;

namespace DorveRex.Core
{
    public static class Constants
    {
        public static readonly string TermsOfUseLink = "https://carerapp.example/terms-of-use/";
        public static readonly string PrivacyPolicyLink = "https://carerapp.example/privacy-policy/";

        public static readonly string CyvimexHomePageLink = "https://www.carerapp.example";
        public static readonly string externalAuthUserIdKey = "deviceUserId";
        public static readonly string CyvimexUserAgentHeader = "(+carerapp.example)";
        public static readonly Guid CallEventAzureStorageId = new Guid("cce0bebc-d9bc-4765-8fcb-8d242d5cf4f8");
        public static readonly string DefaultGeneralEventImage = @"noimage.png";
        public static readonly string DefaultCallEventImage = @"noimagecall.png";
        public static readonly string InfoFieldCopyRresourceKey = @"{copy}";
    }
}
