/*
 * Declares a single event whose handlers receive CurrentModelEventArgs.
 */
using System;

namespace DorveRex.Core
{
    public interface IMultiPageCurrentModelChanged
    {
        event EventHandler<CurrentModelEventArgs> OnCurrentModelChanged;
    }
}
