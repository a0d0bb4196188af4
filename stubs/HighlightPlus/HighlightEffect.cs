// Stand-in for HighlightPlus.HighlightEffect (Highlight Plus): keeps the highlight state and effect settings of its target (drawing is inert).
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
        public HighlightProfile profile;
        public HighlightProfile previousSettings;
        public Transform target;
        public bool isSelected;
        public bool ignoreObjectVisibility;
        public LayerMask camerasLayerMask = -1;
        public float overlay;
        public Color overlayColor = Color.yellow;
        public float innerGlow;
        public Color innerGlowColor = Color.white;
        public float outline = 1f;
        public Color outlineColor = Color.black;
        public float glow = 1f;

        [SerializeField] bool _highlighted;

        public bool highlighted { get => _highlighted; set => SetHighlighted(value); }

        /// <summary>Stand-in only: how many times the effect was rebuilt (Refresh).</summary>
        public int RefreshCount { get; private set; }

        void Awake()
        {
            if (target == null) target = transform;
            if (profile != null) profile.Load(this);
        }

        public void SetHighlighted(bool state) { _highlighted = state; }

        public void SetTarget(Transform transform)
        {
            target = transform;
            Refresh();
        }

        /// <summary>Whether the transform is the target or under it.</summary>
        public bool Includes(Transform transform)
        {
            var root = target != null ? target : this.transform;
            for (var t = transform; t != null; t = t.parent)
                if (t == root) return true;
            return false;
        }

        public void ProfileLoad(HighlightProfile newProfile)
        {
            if (newProfile == null) return;
            profile = newProfile;
            newProfile.Load(this);
        }

        public void Refresh(bool discardCachedMeshes = false) { RefreshCount++; }

        public void UpdateMaterialProperties(bool forceRecreate = false) { }

        /// <summary>Puts back the settings kept in previousSettings (none kept: nothing changes).</summary>
        public void RestorePreviousHighlightEffectSettings()
        {
            if (previousSettings != null) previousSettings.Load(this);
        }
    }
}
