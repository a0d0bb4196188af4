// Stand-in for UnityEngine.Camera (Unity engine): a perspective or orthographic view from its transform onto the screen; draws nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_Aspect;
        bool m_AspectSet;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool allowMSAA { get; set; } = true;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>Normalized viewport rectangle on the screen.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The viewport in pixels of what the camera renders to (its target texture when it has one, else the screen), the part of the rect on it.</summary>
        public Rect pixelRect
        {
            get
            {
                var r = rect;
                float w = Width, h = Height, x = Mathf.Clamp01(r.xMin), y = Mathf.Clamp01(r.yMin);
                return new Rect(x * w, y * h, (Mathf.Clamp01(r.xMax) - x) * w, (Mathf.Clamp01(r.yMax) - y) * h);
            }
            set => rect = new Rect(value.x / Width, value.y / Height, value.width / Width, value.height / Height);
        }

        float Width => targetTexture != null ? targetTexture.width : Screen.width;
        float Height => targetTexture != null ? targetTexture.height : Screen.height;

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        /// <summary>Width over height; follows the pixel rectangle until set, and again after ResetAspect.</summary>
        public float aspect
        {
            get
            {
                if (m_AspectSet) return m_Aspect;
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_Aspect = value; m_AspectSet = true; }
        }

        public void ResetAspect() { m_AspectSet = false; }

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        public void Render() { }

        public delegate void CameraCallback(Camera cam);
        /// <summary>Called after a camera renders: the stand-in renders nothing, so it is never raised.</summary>
        public static CameraCallback onPostRender;

        /// <summary>The projection matrix set, else an OpenGL-style one from the field of view (or orthographic size), aspect and clip planes.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_ProjectionSet) return m_Projection;
                float n = nearClipPlane, f = farClipPlane;
                var halfExtent = HalfExtent();
                var m = new Matrix4x4();
                if (orthographic)
                {
                    m.m00 = 1f / halfExtent.x; m.m11 = 1f / halfExtent.y; m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    m.m00 = 1f / halfExtent.x; m.m11 = 1f / halfExtent.y; m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
            set { m_Projection = value; m_ProjectionSet = true; }
        }
        Matrix4x4 m_Projection;
        bool m_ProjectionSet;

        /// <summary>Camera space as Unity's view uses it: x right, y up, z the depth along forward.</summary>
        Vector3 ToView(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 FromView(Vector3 view) => transform.position + transform.rotation * view;

        /// <summary>Half the view's height and width at depth 1 (perspective) or in world units (orthographic).</summary>
        Vector2 HalfExtent()
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = ToView(position);
            var half = HalfExtent();
            float scale = orthographic ? 1f : v.z;
            return new Vector3((v.x / (half.x * scale) + 1f) * 0.5f, (v.y / (half.y * scale) + 1f) * 0.5f, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfExtent();
            float scale = orthographic ? 1f : position.z;
            return FromView(new Vector3((position.x * 2f - 1f) * half.x * scale, (position.y * 2f - 1f) * half.y * scale, position.z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>Pixels from the bottom-left of the screen; z is the depth in world units in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        /// <summary>The world point under a screen pixel at depth z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>A ray from the near plane through the screen point (z ignored).</summary>
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            var near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(pos.x, pos.y, farClipPlane));
            return new Ray(near, far - near);
        }
    }
}
