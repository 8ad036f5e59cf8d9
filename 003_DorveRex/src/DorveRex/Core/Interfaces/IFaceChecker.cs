using System.Collections.Generic;

namespace DorveRex.Core.Interfaces
{
    /// <summary>
    /// Checks, if same persons faces are detected
    /// </summary>
    public interface IFaceChecker
    {
        /// <summary>
        /// Returns a filtered sequence of the input faces.
        /// </summary>
        IEnumerable<CameraFace> FilterFaces(IEnumerable<CameraFace> faces);
    }
}
