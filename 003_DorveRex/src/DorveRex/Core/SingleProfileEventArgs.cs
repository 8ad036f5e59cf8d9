/*
 * Event data carrying a single profile, and a generic subtype that adds one typed parameter.
 */
using System;

namespace DorveRex.Core
{
    public class SingleProfileEventArgs : EventArgs
    {
        public SingleProfile Profile { get; set; }
    }
    public class SingleProfileEventArgs<T>: SingleProfileEventArgs
    {
        public T Parameter { get; set; }
    }
}
