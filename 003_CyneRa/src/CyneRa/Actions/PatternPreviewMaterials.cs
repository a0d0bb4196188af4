/*
 * Serializable struct that groups three preview materials so they can be set as one field.
 */
using System;
using UnityEngine;

namespace CyneRa.Actions
{
    [Serializable]
    public struct PatternPreviewMaterials
    {
        public Material GhostMeshMaterial;
        public Material WireframeMaterial;
        public Material RadialVolumeMaterial;
    }
}
