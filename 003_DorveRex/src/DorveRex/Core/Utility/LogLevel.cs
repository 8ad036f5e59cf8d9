/*
 * Error is 0, Warning is 1 and Info is 2, in declaration order.
 */
namespace DorveRex.Core.Utility
{
    public enum LogLevel
    {
        Error,
        Warning,
        Info
    }
}
