/*
 * Event data carrying a profile, with a generic variant that adds a typed parameter.
 */
using System;

namespace DorveRex.Core
{
    public class ProfileEventArgs : EventArgs
    {
        public Profile Profile { get; set; }
    }
    public class ProfileEventArgs<T>: ProfileEventArgs
    {
        public T Parameter { get; set; }
    }
}
