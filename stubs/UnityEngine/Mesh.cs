// Stand-in for the Unity engine: Mesh, MeshFilter, Renderer/MeshRenderer, Material and Shader (data only; nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        Vector4[] m_Tangents = new Vector4[0];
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

        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = PerVertex(value, "normals") ?? m_Normals; }
        public Vector2[] uv { get => Copy(m_UV); set => m_UV = PerVertex(value, "uv") ?? m_UV; }
        public Vector2[] uv2 { get => Copy(m_UV2); set => m_UV2 = PerVertex(value, "uv2") ?? m_UV2; }
        public Color[] colors { get => Copy(m_Colors); set => m_Colors = PerVertex(value, "colors") ?? m_Colors; }
        public Vector4[] tangents { get => Copy(m_Tangents); set => m_Tangents = PerVertex(value, "tangents") ?? m_Tangents; }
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
        public int subMeshCount { get => 1; set { } }
        public bool isReadable => true;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        internal Vector3[] RawVertices => m_Vertices;
        internal int[] RawTriangles => m_Triangles;
        internal Vector2[] RawUV => m_UV;

        public int[] GetTriangles(int submesh) => triangles;
        public void SetTriangles(int[] tris, int submesh) => triangles = tris;
        public void SetTriangles(List<int> tris, int submesh) => triangles = tris.ToArray();
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); else uv2 = u.ToArray(); }
        public void GetVertices(List<Vector3> l) { l.Clear(); l.AddRange(m_Vertices); }
        public void GetUVs(int channel, List<Vector2> l) { l.Clear(); l.AddRange(channel == 0 ? m_UV : m_UV2); }

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_UV2 = new Vector2[0];
            m_Colors = new Color[0]; m_Tangents = new Vector4[0]; m_Triangles = new int[0]; m_Bounds = default;
        }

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
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }

        internal override Object CloneAsset()
        {
            var m = (Mesh)MemberwiseClone();
            m.m_Vertices = Copy(m_Vertices); m.m_Normals = Copy(m_Normals); m.m_UV = Copy(m_UV); m.m_UV2 = Copy(m_UV2);
            m.m_Colors = Copy(m_Colors); m.m_Tangents = Copy(m_Tangents); m.m_Triangles = Copy(m_Triangles);
            return m;
        }
        internal Mesh Duplicate() { var m = (Mesh)CloneAsset(); m.name = name + " Instance"; return m; }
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
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Owned = true; }
                else if (!m_Owned) { m_Mesh = m_Mesh.Duplicate(); m_Owned = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
        void ICloneCallback.OnCloned(Component copy, Dictionary<Object, Object> map) => ((MeshFilter)copy).m_Owned = false;
    }

    public class Renderer : Component, ICloneCallback
    {
        Material[] m_Materials = new Material[0];
        bool m_Owned;
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Owned = false; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Owned = false; } }
        // The first read gives this object its own copies, as in Unity.
        public Material material
        {
            get { Own(); return sharedMaterial; }
            set { sharedMaterial = value; m_Owned = true; }
        }
        public Material[] materials
        {
            get { Own(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Owned = true; }
        }
        void Own()
        {
            if (m_Owned) return;
            if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) };
            else for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Owned = true;
        }

        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var m = mf != null ? mf.sharedMesh : null;
                if (m == null || m.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(m.RawVertices[0]), Vector3.zero);
                foreach (var v in m.RawVertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }
        void ICloneCallback.OnCloned(Component copy, Dictionary<Object, Object> map)
        {
            var r = (Renderer)copy;
            r.m_Owned = false;
            r.enabled = enabled;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; name = "New Material"; color = Color.white; }
        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (var p in source.m_Props) m_Props[p.Key] = p.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

        T Get<T>(string key, T def) => m_Props.TryGetValue(key, out var v) && v is T t ? t : def;
        public bool HasProperty(string name) => m_Props.ContainsKey(name) || name == "_MainTex" || name == "_Color";
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.clear);
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => m_Props[name] = (float)value;
        public int GetInt(string name) => (int)Get(name, 0f);
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetTextureScale(string name, Vector2 v) => m_Props[name + "_ST_scale"] = v;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public void SetTextureOffset(string name, Vector2 v) => m_Props[name + "_ST_offset"] = v;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }

        internal override Object CloneAsset() => new Material(this);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        Shader() { }
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }
}
