/*
 * Card content kinds with explicit values. Undefined is zero and so is the default.
 */
namespace DorveRex.Core
{
    public enum InfoCardMimeType
    {
        Undefined = 0,
        Image = 1,
        Pdf = 2,
        Word = 3,
        AudioLink = 4,
        VideoLink = 5
    }
}
