// Plain stand-in for Unity's Camera and GeometryUtility: settings kept, Camera.main found by tag, projections and frustum planes by a plain pinhole model (vertical field of view, Screen size, looking along transform.forward); Render draws nothing.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum DepthTextureMode { None = 0 }

    public class Camera : Behaviour
    {
        internal const float nearClipPlane = 0.3f, farClipPlane = 1000f;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }

        public static Camera main => FindAll<Camera>(false).FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public void Render() { }

        internal static float aspect => (float)Screen.width / Screen.height;
        // Half the view's height at distance z along forward.
        internal float HalfHeight(float z) => orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(p.z);
            return new Vector3((p.x / (h * aspect) + 1f) * 0.5f * Screen.width, (p.y / h + 1f) * 0.5f * Screen.height, p.z);
        }

        // From the screen point on the near plane, away from the eye (along forward when orthographic).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float h = HalfHeight(nearClipPlane);
            var onNear = new Vector3((pos.x / Screen.width * 2f - 1f) * h * aspect, (pos.y / Screen.height * 2f - 1f) * h, nearClipPlane);
            Vector3 origin = transform.position + transform.rotation * onNear;
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        // OpenGL convention as Unity: the camera looks down -z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane, h = HalfHeight(1f);
                var m = new Matrix4x4 { m00 = 1f / (h * aspect), m11 = 1f / h };
                if (orthographic) { m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f; }
                else { m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f; }
                return m;
            }
        }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 p = t.position, f = t.forward;
            float h = camera.HalfHeight(1f), w = h * Camera.aspect;
            Plane[] sides = camera.orthographic
                ? new[] { new Plane(t.right, p - t.right * w), new Plane(-t.right, p + t.right * w), new Plane(t.up, p - t.up * h), new Plane(-t.up, p + t.up * h) }
                : new[] { new Plane(t.rotation * new Vector3(1f, 0f, w), p), new Plane(t.rotation * new Vector3(-1f, 0f, w), p),
                          new Plane(t.rotation * new Vector3(0f, 1f, h), p), new Plane(t.rotation * new Vector3(0f, -1f, h), p) };
            return new[] { sides[0], sides[1], sides[2], sides[3], new Plane(f, p + f * Camera.nearClipPlane), new Plane(-f, p + f * Camera.farClipPlane) };
        }

        // False once the box lies wholly behind one plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                Vector3 far = bounds.center + new Vector3(n.x >= 0f ? e.x : -e.x, n.y >= 0f ? e.y : -e.y, n.z >= 0f ? e.z : -e.z);
                if (plane.GetDistanceToPoint(far) < 0f) return false;
            }
            return true;
        }
    }
}
