/*
 * Nine quick-add actions. Undefined comes first, so it is the zero default.
 */
namespace DorveRex.Core
{
    public enum QuickAddActionType
    {
        Undefined,
        AddPhoto,
        AddCameraPhoto,
        AddGalleryPhoto,
        AddEvent,
        AddCallEvent,
        AddNote,
        AddCarer,
        NavigateToUsers
    }
}
