/*
 * Shared highlight types: a renderer paired with its submesh count, option enums, glow pass
 * settings, and callback delegate signatures.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace HighlightPlus {

    public struct MeshData {
        public Renderer renderer;
        public int subMeshCount;
    }

    public enum NormalsOption {
        Smooth,
        PreserveOriginal,
        Reorient,
        Planar
    };

    public enum TriggerMode {
        ColliderEventsOnlyOnThisObject,
        RaycastOnThisObjectAndChildren,
        Volume
    };

    public enum BlurQuality {
        VeryLow, Low, Medium, High, Ultra
    };

    public enum SeeThroughMode {
        WhenHighlighted = 0,
        AlwaysWhenOccluded = 1,
        Never = 2
    };

    public enum OccluderMode {
        BlocksSeeThrough,
        TriggersSeeThrough
    }

    public enum SeeThroughSortingMode {
        Default,
        SortByMaterialsRenderQueue,
        SortByMaterialsRenderQueueInverted
    };

    /// <summary>
    /// Serializable, so a glow pass's offset, alpha and color can be stored together as an
    /// inspector field.
    /// </summary>
    [System.Serializable]
    public struct GlowPassData {
        public float offset;
        public float alpha;
        public Color color;
    }

    /// <summary>
    /// Passes the target's center, rotation and scale by ref, so a handler can change them in
    /// place. The value t is passed through unchanged.
    /// </summary>
    public delegate void OnTargetAnimatesEvent(ref Vector3 center, ref Quaternion rotation, ref Vector3 scale, float t);

    /// <summary>
    /// These callbacks return bool; what true means is decided by the code that invokes them.
    /// </summary>
    public delegate bool OnObjectHighlightEvent(GameObject obj);

    public delegate bool OnObjectSelectionEvent(GameObject obj);
    public delegate bool OnObjectHighlightStateEvent(GameObject obj, bool state);

    public delegate bool OnRendererHighlightEvent(Renderer renderer);

}
