using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Drops a round blob shadow just under the avatar. It looks straight down,
    /// first through the voxel grid and then with a physics raycast, and places
    /// itself on the first surface found beneath the feet.
    /// </summary>
    public class MazeDropShadow : MonoBehaviour
    {
        [Header("Settings")]
        [UnityEngine.Tooltip("Diameter of the shadow blob in world units.")]
        public float shadowSize = 0.85f;

        [UnityEngine.Tooltip("Opacity of the blob (0-1).")]
        [Range(0f, 1f)]
        public float opacity = 0.5f;

        [UnityEngine.Tooltip("How far below the feet to look for a surface to project onto.")]
        public float maxCastDistance = 60f;

        [UnityEngine.Tooltip("Lifts the blob slightly off the surface (towards the camera) to avoid z-fighting.")]
        public float surfaceOffset = 0.03f;

        /// <summary>
        /// The property id is looked up once and shared by every instance.
        /// </summary>
        private static readonly int ColorProperty = Shader.PropertyToID("_Color");

        [SerializeField] private MeshRenderer _shadowRenderer;

        private MazeAvatar _avatar;
        private MaterialPropertyBlock _materialProperties;

        /// <summary>
        /// Default down direction; replaced by the voxel volume's forward axis
        /// when one is available.
        /// </summary>
        private static readonly Vector3 MazeDown = Vector3.forward;

        #region Unity Methods

        private void Awake()
        {
            _avatar = GetComponentInParent<MazeAvatar>();

            if (_shadowRenderer == null)
            {
                _shadowRenderer = GetComponent<MeshRenderer>();
            }

            // Opacity is applied only once here, so later changes to opacity take effect only
            // after ApplyOpacity runs again.
            ApplyOpacity();

            // With no MazeAvatar parent the component hides and disables itself for good. Nothing
            // re-enables it.
            if (_avatar == null)
            {
                SetVisible(false);
                enabled = false;
            }
        }

        private void OnEnable()
        {
            // Stays hidden until LateUpdate finds a surface, so no stale position is shown.
            if (_shadowRenderer != null) _shadowRenderer.enabled = false;
        }

        private void OnDisable()
        {
            if (_shadowRenderer != null) _shadowRenderer.enabled = false;
        }

        private void LateUpdate()
        {
            if (_avatar == null || _avatar.isLoading)
            {
                SetVisible(false);
                return;
            }

            // Falls back to world +Z when there is no voxel volume.
            var down = MazeDown;

            if (Singleton<World>.Instance != null && Singleton<World>.Instance.modifyTerrain != null
                && Singleton<World>.Instance.modifyTerrain.voxelObject != null)
            {
                down = Singleton<World>.Instance.modifyTerrain.voxelObject.transform.forward;
            }

            var up = -down;

            // Start above the feet; hits on the avatar itself are skipped.
            var rayOrigin = _avatar.transform.position + up * 3f;

            // The voxel grid is tried first. The physics cast runs only when the voxel search
            // finds nothing or rejects its hit.
            if (TryFindVoxelSurface(down, out var landingPoint) || TryFindPhysicsSurface(rayOrigin, down, out landingPoint))
            {
                transform.position = landingPoint + up * surfaceOffset;
                // The blob's local Z points down. The scale keeps Z at 1, so only X and Y set the
                // blob's width.
                transform.rotation = Quaternion.LookRotation(down);
                transform.localScale = new Vector3(shadowSize, shadowSize, 1f);
                SetVisible(true);
            }
            else
            {
                SetVisible(false);
            }
        }

        #endregion

        #region Private Methods

        private void SetVisible(bool visible)
        {
            // Writes only on a change, so calling this every frame costs nothing when the state is
            // steady.
            if (_shadowRenderer != null && _shadowRenderer.enabled != visible) _shadowRenderer.enabled = visible;
        }

        private void ApplyOpacity()
        {
            if (_shadowRenderer == null || _shadowRenderer.sharedMaterial == null || !_shadowRenderer.sharedMaterial.HasProperty(ColorProperty)) return;

            // A property block changes this renderer only and leaves the shared material
            // untouched.
            _materialProperties = new MaterialPropertyBlock();
            _shadowRenderer.GetPropertyBlock(_materialProperties);

            var color = _shadowRenderer.sharedMaterial.GetColor(ColorProperty);
            color.a = opacity;
            _materialProperties.SetColor(ColorProperty, color);
            _shadowRenderer.SetPropertyBlock(_materialProperties);
        }

        /// <summary>
        /// Walks the voxel grid downwards from the avatar's feet and returns the point on
        /// the top face of the first solid voxel it meets.
        /// </summary>
        private bool TryFindVoxelSurface(Vector3 down, out Vector3 landingPoint)
        {
            landingPoint = default;

            if (Singleton<World>.Instance == null || Singleton<World>.Instance.modifyTerrain == null) return false;

            var voxelObject = Singleton<World>.Instance.modifyTerrain.voxelObject;
            if (voxelObject == null || voxelObject.GetCurrentFrame() == null) return false;

            var frame = voxelObject.GetCurrentFrame();
            // Voxel size in world units, including the frame's scale. For example, VoxelSize 0.1
            // under scale 2 gives 0.2. The grid indices below use the unscaled local size.
            var voxelSize = frame.transform.TransformVector(Vector3.forward * voxelObject.VoxelSize).magnitude;
            var avatarFeet = _avatar.transform.position;

            // Just inside the avatar so its own voxel is the first one met.
            var probePoint = frame.transform.InverseTransformPoint(avatarFeet + down * 0.01f);
            var x = Mathf.FloorToInt(probePoint.x / voxelObject.VoxelSize);
            var y = Mathf.FloorToInt(probePoint.y / voxelObject.VoxelSize);
            var z = Mathf.FloorToInt(probePoint.z / voxelObject.VoxelSize);

            // A negative z is allowed: feet above the volume start the scan at layer 0. The scan
            // runs along increasing z, the volume's forward axis, which is the down direction used
            // here.
            if (x < 0 || x >= frame.XSize || y < 0 || y >= frame.YSize || z >= frame.ZSize) return false;

            var voxels = frame.isEditingVoxels && frame.EditingVoxels != null ? frame.EditingVoxels : frame.Voxels;
            if (voxels == null) return false;

            for (var zz = Mathf.Max(0, z); zz < frame.ZSize; zz++)
            {
                // Voxels are stored x-fastest, at x + XSize * (y + YSize * z). A data value of 0
                // is treated as empty.
                if (voxels[x + frame.XSize * (y + frame.YSize * zz)].data == 0) continue;

                // The voxel's top face lies half a voxel from its centre, against the travel direction.
                var voxelTop = frame.GetVoxelWorldPosition(x, y, zz) - down * (voxelSize * 0.5f);
                var travel = Vector3.Dot(voxelTop - avatarFeet, down);

                // Reject a surface more than one voxel above the feet or beyond the cast distance.
                if (travel < -voxelSize || travel > maxCastDistance) return false;

                // The point lies on the line straight down through the feet, not at the voxel's
                // centre, so the blob stays under the avatar sideways.
                landingPoint = avatarFeet + down * travel;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Casts downwards, dismissing anything that is part of the avatar itself,
        /// and returns the closest remaining hit.
        /// </summary>
        private bool TryFindPhysicsSurface(Vector3 origin, Vector3 down, out Vector3 landingPoint)
        {
            landingPoint = default;

            // The extra 3 makes up for the origin being lifted 3 units. The cast hits every layer
            // and ignores triggers.
            var hits = Physics.RaycastAll(origin, down, maxCastDistance + 3f, ~0, QueryTriggerInteraction.Ignore);
            var closest = float.MaxValue;

            for (var hitIndex = 0; hitIndex < hits.Length; hitIndex++)
            {
                // RaycastAll returns hits in no set order, so the nearest hit that is not part of
                // the avatar is tracked by hand.
                if (hits[hitIndex].collider.transform.IsChildOf(_avatar.transform)) continue;
                if (hits[hitIndex].distance >= closest) continue;

                closest = hits[hitIndex].distance;
                landingPoint = hits[hitIndex].point;
            }

            return closest < float.MaxValue;
        }

        #endregion
    }
}
