/*
 * Holds shared media constants: a suffix string for thumbnail names and a set of size values kept
 * as enum members.
 */
using System;

namespace DorveRex.Core
{
    public static class MediaConverter
    {
        public static readonly String ThumbnailNameSuffix = "_thmb";
        
        /// <summary>
        /// The profile and gallery thumbnail members share 256, so they are the same underlying
        /// value and compare equal.
        /// </summary>
        public enum ImageSize
        {
            ProfileUserThumbnailSize = 256,
            GalleryThumbnailSize = 256,
            GalleryMaxImageSize = 2560,
            EventImageSize = 512
        }
    }
}
