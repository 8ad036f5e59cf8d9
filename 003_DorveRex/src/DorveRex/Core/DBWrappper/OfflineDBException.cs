/*
 * Two message-only exception types that callers can tell apart by type.
 */
using System;

namespace DorveRex.Core.DBWrappper
{
    public class DBLoggedOutException : Exception
    {
        public DBLoggedOutException(string message ): base(message)
        {

        }
    }

    public class ServerLoggedOutException: Exception
    {
        public ServerLoggedOutException(string message) : base(message)
        {

        }
    }
}
