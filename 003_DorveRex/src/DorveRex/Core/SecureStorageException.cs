/*
 * Exception type that carries a reason value alongside its message.
 */
using System;

namespace DorveRex.Core
{
    public class SecureStorageException : Exception
    {
        public SecureStorageException(string message) : base(message)
        {
        }

        /// <summary>
        /// The constructor does not set this, so it keeps the enum's default value until it is
        /// assigned after creation.
        /// </summary>
        public SecureStorageExceptionReason Reasaon { get; set; }
    }
}
