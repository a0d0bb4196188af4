// Stand-in for UnityEngine.XR.ARFoundation.ARPlanesChangedEventArgs (AR Foundation): the planes added, updated and removed in one change.
using System.Collections.Generic;

namespace UnityEngine.XR.ARFoundation
{
    public struct ARPlanesChangedEventArgs
    {
        public List<ARPlane> added { get; private set; }
        public List<ARPlane> updated { get; private set; }
        public List<ARPlane> removed { get; private set; }

        public ARPlanesChangedEventArgs(List<ARPlane> added, List<ARPlane> updated, List<ARPlane> removed)
        {
            this.added = added;
            this.updated = updated;
            this.removed = removed;
        }
    }
}
