/*
 * Declares one event whose argument is a PageOrientation, either Portrait or Landscape.
 */
using System;

namespace DorveRex.Core
{
    public interface IPageOrientationChanged
    {
        event EventHandler<PageOrientation> OnOrientationChanged;
    }
}
