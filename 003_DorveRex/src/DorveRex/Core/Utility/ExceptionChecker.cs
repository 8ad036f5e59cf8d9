/*
 * Tells whether an exception, or any exception nested through its InnerException chain, is of a
 * given type or derives from it.
 */
using System;
using System.Net.Sockets;

namespace DorveRex.Core.Utility
{
    public class ExceptionChecker
    {
        public bool CheckForExceptionType(Exception e, Type type)
        {

            if (type.IsInstanceOfType(e))
            {
                return true;
            }

            if (e != null && e.InnerException != null)
            {
                // Walks down the chain one level per call; a null exception ends the walk with
                // false.
                return CheckForExceptionType(e.InnerException, type);
            }



            return false;
        }


        public bool CheckSocketException(Exception e)
        {
           return CheckForExceptionType(e, typeof(SocketException));
           
        }
    }
}
