// Stand-in for the Unity engine: Mesh, MeshFilter, Renderer/MeshRenderer, Material and Shader (data only; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Triangles = new int[0];
        Bounds m_Bounds;

        public Mesh() { name = ""; }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        T[] PerVertex<T>(T[] v, string what)
        {
            if (v != null && v.Length != 0 && v.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return null;
            }
            return Copy(v);
        }

        // Arrays are copied in and out, as in Unity.
        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = PerVertex(value, "normals") ?? m_Normals; }
        public Vector2[] uv { get => Copy(m_UV); set => m_UV = PerVertex(value, "uv") ?? m_UV; }
        public int[] triangles
        {
            get => Copy(m_Triangles);
            set
            {
                var t = Copy(value);
                foreach (int i in t)
                    if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                m_Triangles = t;
                RecalculateBounds();
            }
        }
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds();
            m_Bounds.SetMinMax(min, max);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal override Object CloneAsset()
        {
            var m = (Mesh)MemberwiseClone();
            m.m_Vertices = Copy(m_Vertices); m.m_Normals = Copy(m_Normals); m.m_UV = Copy(m_UV); m.m_Triangles = Copy(m_Triangles);
            return m;
        }
    }

    public sealed class MeshFilter : Component, ICloneCallback
    {
        Mesh m_Mesh;
        bool m_Owned;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Owned = false; } }
        // The first read gives this object its own copy, as in Unity.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh();
                else if (!m_Owned) { m_Mesh = (Mesh)m_Mesh.CloneAsset(); m_Mesh.name += " Instance"; }
                m_Owned = true;
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
        void ICloneCallback.OnCloned(Component copy, Dictionary<Object, Object> map) => ((MeshFilter)copy).m_Owned = false;
    }

    public class Renderer : Component, ICloneCallback
    {
        Material m_Material;
        bool m_Owned;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_Owned = false; } }
        // The first read gives this object its own copy, as in Unity.
        public Material material
        {
            get
            {
                if (m_Material == null) m_Material = new Material(Shader.Find("Standard"));
                else if (!m_Owned) m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                m_Owned = true;
                return m_Material;
            }
            set { m_Material = value; m_Owned = true; }
        }
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var m = mf != null ? mf.sharedMesh : null;
                var v = m != null ? m.vertices : new Vector3[0];
                // This box encloses each vertex after the transform and never reads the mesh's
                // stored bounds. Unity instead transforms the mesh's local bounding box, so its
                // box can be larger for a rotated object.
                var b = new Bounds(v.Length > 0 ? transform.TransformPoint(v[0]) : transform.position, Vector3.zero);
                foreach (var p in v) b.Encapsulate(transform.TransformPoint(p));
                return b;
            }
        }
        void ICloneCallback.OnCloned(Component copy, Dictionary<Object, Object> map) => ((Renderer)copy).m_Owned = false;
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public Material(Shader shader) { this.shader = shader; name = "New Material"; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }

        internal override Object CloneAsset() => new Material(this);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        Shader() { }
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name gives a shader, cached per name, in this stub; Unity's Shader.Find
            // gives null for a shader it does not know.
            if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }
}
