/*
 * Suppresses the application locker and later resumes it, as a pair of calls.
 */
namespace DorveRex.Core.Utility
{
    public interface IApplicationLockerSuppressor
    {
        void SuppressLocker();
        void ResumeLocker();
    }
}
