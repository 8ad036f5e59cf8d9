/*
 * Single query for whether the 24-hour time format is in use.
 */
namespace DorveRex.Core
{
    public interface IDateTimeSettings
    {
        bool Is24HTimeFormat();
    }
}
