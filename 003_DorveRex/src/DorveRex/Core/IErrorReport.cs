/*
 * Stores exceptions and logged actions, returns the stored errors as a Stream, and clears them.
 */
using System;

namespace DorveRex.Core
{
    public interface IErrorReport
    {
        System.IO.Stream GetLastErrors();
        void ClearErrors();
        void StoreException(Exception ex, string message);
        void LogAction(string action);
    }
}
