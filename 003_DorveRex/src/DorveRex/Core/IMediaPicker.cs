/*
 * Picks an image by camera or from the gallery. Both requests return void, so outcomes can come
 * back only through the MediaSelected or MediaSelectionCancelled handler properties.
 */
using System;

namespace DorveRex.Core
{
    public interface IMediaPicker
    {
        EventHandler<MediaPickerArgs> MediaSelected { get; set; }
        EventHandler MediaSelectionCancelled { get; set; }

        bool IsGalleryAppAvailable(bool lockedDesktopView = false);

        void TakePhotoAsync(string fileName, int imageSize, bool square = true, bool defaultRearCamera = true);
        void SelectGalleryImageAsync(int imageSize, bool square = true);
    }
}
