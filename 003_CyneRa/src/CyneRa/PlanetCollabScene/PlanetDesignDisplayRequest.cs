/*
 * Serializable plain data holding ids, an init state and a target world position, rotation and
 * scale for showing a planet design.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    [System.Serializable]
    public class PlanetDesignDisplayRequest
    {
        public string initState;
        public string requestId;
        public string planetDesignId;
        public string designInfoId;
        public Vector3 targetWorldPos;
        public Quaternion targetWorldRot;
        public Vector3 targetScale;       
    }
}
