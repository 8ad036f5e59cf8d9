/*
 * Enumerates three tag kinds, numbered 0 to 2 in declaration order.
 */
namespace DorveRex.Core.HelperModels
{
    public enum TagType
    {
        ProfileTag,
        JournalTag,
        EventTag
    }
}
