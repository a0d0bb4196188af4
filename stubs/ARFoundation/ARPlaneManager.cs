// Stand-in for UnityEngine.XR.ARFoundation.ARPlaneManager (AR Foundation): keeps the detection mode; no camera finds planes here, so planesChanged is raised only for planes handed to AddPlane (stand-in only) while detection is on.
using System;
using System.Collections.Generic;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARFoundation
{
    public class ARPlaneManager : MonoBehaviour
    {
        public event Action<ARPlanesChangedEventArgs> planesChanged;

        public PlaneDetectionMode requestedDetectionMode { get; set; } = PlaneDetectionMode.Horizontal;

        /// <summary>Stand-in only: reports a plane as found; ignored while detection is off.</summary>
        public bool AddPlane(ARPlane plane)
        {
            if (requestedDetectionMode == PlaneDetectionMode.None || !isActiveAndEnabled) return false;
            planesChanged?.Invoke(new ARPlanesChangedEventArgs(new List<ARPlane> { plane }, new List<ARPlane>(), new List<ARPlane>()));
            return true;
        }
    }
}
