// Stand-in for the Unity engine: Camera (rays through the screen; Render draws nothing), Physics raycasts against
// MeshColliders (ray-triangle tests in world space), Collider and MeshCollider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();
        float m_Aspect = -1;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }

        public float aspect { get => m_Aspect > 0 ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        internal override void OnAdded() { if (!gameObject.m_IsAsset) s_All.Add(this); }
        internal override void OnRemoved() => s_All.Remove(this);
        bool Live => !m_Destroyed && m_Enabled && gameObject.activeInHierarchy;

        public static Camera main
        {
            get { foreach (var c in s_All) if (c.Live && c.gameObject.CompareTag("MainCamera")) return c; return null; }
        }
        public static Camera[] allCameras
        {
            get
            {
                var l = s_All.FindAll(c => c.Live);
                l.Sort((a, b) => a.depth.CompareTo(b.depth));
                return l.ToArray();
            }
        }

        // The renderer is not rebuilt: nothing is drawn.
        public void Render() { }

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2f * pos.x / pixelWidth - 1f, ny = 2f * pos.y / pixelHeight - 1f;
            Quaternion r = transform.rotation;
            var d = new Vector3(nx * TanHalf * aspect, ny * TanHalf, 1f);
            return new Ray(transform.position + r * (d * nearClipPlane), r * d);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float sx = l.x / (l.z * TanHalf * aspect), sy = l.y / (l.z * TanHalf);
            return new Vector3((sx + 1f) * 0.5f * pixelWidth, (sy + 1f) * 0.5f * pixelHeight, l.z);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        // One hit per collider (its nearest), nearest first.
        public static RaycastHit[] RaycastAll(Ray ray) => Cast(ray, Mathf.Infinity, DefaultRaycastLayers).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => Cast(ray, maxDistance, DefaultRaycastLayers).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Cast(ray, maxDistance, layerMask).ToArray();

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Collider.s_All.ToArray())
            {
                if (c.m_Destroyed || !c.enabled || c.gameObject.m_IsAsset || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Cast(ray, maxDistance, out var h)) hits.Add(h);
            }
            // Raycast relies on this sort to take the nearest hit. This stub's RaycastAll returns
            // hits nearest first, while Unity's RaycastAll returns them in no guaranteed order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        public bool enabled { get; set; } = true;
        internal override void OnAdded() => s_All.Add(this);
        internal override void OnRemoved() => s_All.Remove(this);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return enabled && Cast(ray, maxDistance, out hitInfo);
        }
        internal virtual bool Cast(Ray ray, float maxDistance, out RaycastHit hit) { hit = default; return false; }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        // The shape is taken from the mesh when it is assigned (or when the collider is added next to a MeshFilter).
        public Mesh sharedMesh
        {
            get => m_Mesh;
            set
            {
                m_Mesh = value;
                m_Vertices = value == null ? new Vector3[0] : value.vertices;
                m_Triangles = value == null ? new int[0] : value.triangles;
            }
        }
        internal override void OnAdded()
        {
            base.OnAdded();
            var mf = GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) sharedMesh = mf.sharedMesh;
        }

        internal override bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (m_Triangles.Length < 3) return false;
            var w = new Vector3[m_Vertices.Length];
            for (int i = 0; i < w.Length; i++) w[i] = transform.TransformPoint(m_Vertices[i]);
            Vector3 o = ray.origin, d = ray.direction;
            float best = maxDistance;
            bool found = false;
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                Vector3 v0 = w[m_Triangles[i]], v1 = w[m_Triangles[i + 1]], v2 = w[m_Triangles[i + 2]];
                Vector3 e1 = v1 - v0, e2 = v2 - v0;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                // det > 0 means the ray meets the front face (Unity winds front faces clockwise)
                if (det < 1e-9f) continue;
                float inv = 1f / det;
                Vector3 s = o - v0;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) * inv;
                if (v < 0f || u + v > 1f) continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0f || t > best) continue;
                best = t;
                found = true;
                hit.m_Collider = this;
                hit.m_Distance = t;
                hit.m_Point = o + d * t;
                hit.m_Normal = Vector3.Cross(e1, e2).normalized;
            }
            return found;
        }
    }
}
