// Stand-in for UnityEngine.XR.ARFoundation.ARPlaneManager (AR Foundation): while the session tracks and detection is on, the device finds one floor plane (its prefab, under the session origin) 1.5 m below its camera and 2 m ahead, 4 m square, and raises planesChanged with it added; a session reset loses it (removed).
using System;
using System.Collections.Generic;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARFoundation
{
    public class ARPlaneManager : MonoBehaviour
    {
        public event Action<ARPlanesChangedEventArgs> planesChanged;

        public PlaneDetectionMode requestedDetectionMode { get; set; } = PlaneDetectionMode.Horizontal;

        public GameObject planePrefab { get; set; }

        ARPlane m_Floor;

        void Update()
        {
            if (m_Floor != null || ARSession.state != ARSessionState.SessionTracking || (requestedDetectionMode & PlaneDetectionMode.Horizontal) == 0) return;
            var camera = GetComponent<ARSessionOrigin>().camera.transform;
            var ahead = Vector3.ProjectOnPlane(camera.forward, Vector3.up).normalized;
            var floor = planePrefab != null ? Instantiate(planePrefab, transform) : new GameObject("ARPlane");
            floor.transform.SetPositionAndRotation(camera.position + 2f * (ahead == Vector3.zero ? Vector3.forward : ahead) + 1.5f * Vector3.down, Quaternion.identity);
            floor.SetActive(true);
            m_Floor = floor.GetComponent<ARPlane>() ?? floor.AddComponent<ARPlane>();
            m_Floor.size = new Vector2(4f, 4f);
            planesChanged?.Invoke(new ARPlanesChangedEventArgs(new List<ARPlane> { m_Floor }, new List<ARPlane>(), new List<ARPlane>()));
        }

        internal void LoseTracking()
        {
            if (m_Floor == null) return;
            var lost = m_Floor;
            m_Floor = null;
            Destroy(lost.gameObject);
            planesChanged?.Invoke(new ARPlanesChangedEventArgs(new List<ARPlane>(), new List<ARPlane>(), new List<ARPlane> { lost }));
        }
    }
}
