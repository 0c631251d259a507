// Stand-in for the Unity engine: Resources (views from Resources/<path>.json, textures and sprites from .png/.jpg,
// TextAssets from .txt) and AssetBundles (a JSON file mapping asset names to views).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg" };
        static readonly string[] s_TextExt = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm" };

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type t = systemTypeInstance ?? typeof(Object);
            path = path.Replace('\\', '/').TrimStart('/');
            string kind = typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) ? "GameObject"
                : t == typeof(Sprite) ? "Sprite"
                : t == typeof(Texture2D) || t == typeof(Texture) ? "Texture2D"
                : t == typeof(TextAsset) ? "TextAsset" : null;
            if (kind == null)
            {
                // Types other than GameObject, components, Sprite, Texture2D, Texture and
                // TextAsset load nothing here; Unity also loads assets such as materials, meshes
                // and audio clips.
                if (t != typeof(Object)) return null;
                kind = Find(path, ".json") != null ? "GameObject" : Find(path, s_ImageExt) != null ? "Texture2D" : "TextAsset";
            }
            string key = kind + ":" + path.ToLowerInvariant();
            if (!s_Cache.TryGetValue(key, out var o) || o == null)
            {
                o = LoadKind(path, kind);
                if (o == null) return null;
                s_Cache[key] = o;
            }
            if (typeof(Component).IsAssignableFrom(t)) return ((GameObject)o).GetComponent(t);
            return t.IsInstanceOfType(o) ? o : null;
        }

        // Resources paths ignore case, as in Unity.
        static string Find(string path, params string[] exts)
        {
            foreach (var e in exts)
            {
                string f = Path.Combine(Root, path + e);
                if (File.Exists(f)) return f;
            }
            string dir = Root;
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1 && dir != null; i++)
                dir = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) : null;
            if (dir == null || !Directory.Exists(dir)) return null;
            foreach (var e in exts)
            {
                string f = Directory.GetFiles(dir).FirstOrDefault(x => string.Equals(Path.GetFileName(x), parts[parts.Length - 1] + e, StringComparison.OrdinalIgnoreCase));
                if (f != null) return f;
            }
            return null;
        }

        static Object LoadKind(string path, string kind)
        {
            string name = Path.GetFileName(path);
            switch (kind)
            {
                case "GameObject":
                    {
                        string f = Find(path, ".json");
                        return f == null ? null : ViewLoader.Build(JObject.Parse(File.ReadAllText(f)), name);
                    }
                case "Texture2D":
                    {
                        string f = Find(path, s_ImageExt);
                        if (f == null) return null;
                        var tex = new Texture2D(2, 2) { name = name };
                        return tex.LoadImage(File.ReadAllBytes(f)) ? tex : null;
                    }
                case "Sprite":
                    {
                        var tex = Load<Texture2D>(path);
                        if (tex == null) return null;
                        var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        s.name = name;
                        return s;
                    }
                default:
                    {
                        string f = Find(path, s_TextExt);
                        return f == null ? null : new TextAsset(File.ReadAllBytes(f)) { name = name };
                    }
            }
        }

        /// <summary>
        /// Nothing is unloaded and the cache keeps every loaded asset; Unity frees assets that are
        /// no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class AssetBundle : Object
    {
        static readonly HashSet<string> s_Open = new HashSet<string>();
        readonly string m_Path;
        readonly JObject m_Json;
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        AssetBundle(string path, JObject json) { m_Path = path; m_Json = json; name = Path.GetFileName(path); }

        public static AssetBundle LoadFromFile(string path)
        {
            string full;
            try { full = Path.GetFullPath(path); } catch (Exception) { full = path; }
            if (s_Open.Contains(full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            JObject json;
            try { json = JObject.Parse(File.ReadAllText(full)); }
            catch (Exception) { Debug.LogError("Unable to open archive file: " + path); return null; }
            s_Open.Add(full);
            return new AssetBundle(full, json);
        }
        /// <summary>
        /// The bundle is read before the request is returned, so the work is done synchronously;
        /// Unity loads it in the background and the request completes later.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(LoadFromFile(path));

        string Key(string n)
        {
            if (m_Json[n] != null) return n;
            foreach (var p in m_Json.Properties())
                if (string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(p.Name), n, StringComparison.OrdinalIgnoreCase)) return p.Name;
            return null;
        }

        public T LoadAsset<T>(string n) where T : Object => LoadAsset(n, typeof(T)) as T;
        public Object LoadAsset(string n, Type type)
        {
            if (m_Destroyed) return null;
            string k = Key(n);
            if (k == null || !(m_Json[k] is JObject view)) return null;
            if (!m_Loaded.TryGetValue(k, out var o) || o == null)
                m_Loaded[k] = o = ViewLoader.Build(view, Path.GetFileNameWithoutExtension(k));
            if (typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
            return type.IsInstanceOfType(o) ? o : null;
        }
        /// <summary>
        /// As with LoadFromFileAsync, the asset is loaded at once rather than in the background as
        /// in Unity.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync<T>(string n) where T : Object => new AssetBundleRequest(LoadAsset(n, typeof(T)));
        public AssetBundleRequest LoadAssetAsync(string n, Type type) => new AssetBundleRequest(LoadAsset(n, type));

        // Instances made from the bundle's assets stay; with true the loaded assets go too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Open.Remove(m_Path);
            if (unloadAllLoadedObjects) foreach (var o in m_Loaded.Values) DestroyImmediate(o);
            m_Loaded.Clear();
            m_Destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle m_Bundle;
        internal AssetBundleCreateRequest(AssetBundle b) { m_Bundle = b; }
        public AssetBundle assetBundle => m_Bundle;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object m_Asset;
        internal AssetBundleRequest(Object asset) { m_Asset = asset; }
        public Object asset => m_Asset;
    }

    // Builds a prefab asset from a view object (the format is in the project's design notes).
    static class ViewLoader
    {
        sealed class Ctx { public GameObject Root; public readonly List<Action> Deferred = new List<Action>(); }
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject Build(JObject view, string defaultName)
        {
            bool prev = Frame.s_BuildingAsset;
            Frame.s_BuildingAsset = true;
            try
            {
                var ctx = new Ctx();
                var go = BuildObject(view, null, defaultName, ctx);
                foreach (var d in ctx.Deferred) d();
                return go;
            }
            finally { Frame.s_BuildingAsset = prev; }
        }

        static GameObject BuildObject(JObject o, Transform parent, string defaultName, Ctx ctx)
        {
            var comps = o["components"] as JArray ?? new JArray();
            bool rect = parent is RectTransform || comps.Any(c => (string)c["type"] == "RectTransform");
            var go = new GameObject((string)o["name"] ?? defaultName, rect);
            if (ctx.Root == null) ctx.Root = go;
            if (o["active"] != null) go.m_ActiveSelf = (bool)o["active"];
            if (o["tag"] != null) go.tag = (string)o["tag"];
            if (o["layer"] != null) go.layer = (int)o["layer"];
            if (parent != null) go.transform.SetParentRaw(parent);
            foreach (JObject c in comps.OfType<JObject>())
            {
                string tn = (string)c["type"];
                object target;
                if (tn == "Transform" || tn == "RectTransform") target = go.transform;
                else
                {
                    Type t = FindType(tn);
                    if (t == null || !typeof(Component).IsAssignableFrom(t)) { Warn("unknown component type '" + tn + "' in " + go.name); continue; }
                    target = go.AddComponent(t);
                }
                foreach (var p in c.Properties())
                    if (p.Name != "type") SetMember(target, p.Name, p.Value, ctx);
            }
            if (o["children"] is JArray children)
                foreach (JObject ch in children.OfType<JObject>()) BuildObject(ch, go.transform, "GameObject", ctx);
            return go;
        }

        static void Warn(string s) => Console.Error.WriteLine("Resources: " + s);

        internal static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var t)) return t;
            try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in asms) if ((t = a.GetType(name)) != null) break;
            if (t == null) t = Search(asms, x => x.Namespace == null && x.Name == name);
            if (t == null) t = Search(asms, x => x.Namespace != null && (x.Namespace == "UnityEngine" || x.Namespace.StartsWith("UnityEngine.")) && x.Name == name);
            if (t != null) s_Types[name] = t;
            return t;
        }
        static Type Search(Assembly[] asms, Func<Type, bool> pred)
        {
            foreach (var a in asms)
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types; }
                foreach (var x in ts) if (x != null && !x.IsNested && pred(x)) return x;
            }
            return null;
        }

        static void SetMember(object target, string member, JToken value, Ctx ctx)
        {
            FieldInfo f = null; PropertyInfo p = null;
            for (Type t = target.GetType(); t != null && f == null && p == null; t = t.BaseType)
            {
                f = t.GetField(member, Inst);
                if (f == null) { p = t.GetProperty(member, Inst); if (p != null && p.GetSetMethod(true) == null) p = null; }
            }
            if (f == null && p == null) { Warn("no member '" + member + "' on " + target.GetType().Name); return; }
            Type mt = f?.FieldType ?? p.PropertyType;
            // UnityEvent members in a view are silently skipped, so loaded assets have no
            // persistent listeners, unlike prefabs loaded in Unity.
            for (Type b = mt; b != null; b = b.BaseType) if (b.Name == "UnityEventBase") return;
            Action set = () =>
            {
                try
                {
                    object v = Convert(value, mt, ctx);
                    if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
                }
                catch (Exception e) { Warn("cannot set " + target.GetType().Name + "." + member + ": " + (e.InnerException ?? e).Message); }
            };
            if (HasRef(value)) ctx.Deferred.Add(set); else set();
        }

        static bool HasRef(JToken v) =>
            v.Type == JTokenType.String ? ((string)v).StartsWith("#") : v.Children().Any(HasRef);

        static float F(JToken a, int i, float def = 0) => a is JArray arr && arr.Count > i ? (float)arr[i] : def;

        static object Convert(JToken v, Type mt, Ctx ctx)
        {
            if (v.Type == JTokenType.Null) return mt.IsValueType ? Activator.CreateInstance(mt) : null;
            if (mt.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(mt, (string)v) : Enum.ToObject(mt, (long)v);
            if (mt == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
            if (mt == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
            if (mt == typeof(Vector4)) return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            if (mt == typeof(Quaternion)) return new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3, 1));
            if (mt == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), F(v, 3, 1));
            if (mt == typeof(Color32)) return (Color32)new Color(F(v, 0), F(v, 1), F(v, 2), F(v, 3, 1));
            if (mt == typeof(Rect)) return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            if (typeof(Object).IsAssignableFrom(mt) || mt.IsInterface && v.Type == JTokenType.String)
            {
                if (v.Type == JTokenType.String) return Reference((string)v, mt, ctx);
                if (mt == typeof(Mesh) && v is JObject mo) return BuildMesh(mo);
                if (mt == typeof(Material) && v is JObject mat) return BuildMaterial(mat);
                return null;
            }
            if (mt.IsArray && v is JArray arr)
            {
                var et = mt.GetElementType();
                var a = Array.CreateInstance(et, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(arr[i], et, ctx), i);
                return a;
            }
            if (mt.IsGenericType && mt.GetGenericTypeDefinition() == typeof(List<>) && v is JArray larr)
            {
                var et = mt.GetGenericArguments()[0];
                var l = (System.Collections.IList)Activator.CreateInstance(mt);
                foreach (var e in larr) l.Add(Convert(e, et, ctx));
                return l;
            }
            return v.ToObject(mt);
        }

        static object Reference(string s, Type mt, Ctx ctx)
        {
            GameObject go;
            if (s.StartsWith("#"))
            {
                go = s == "#" ? ctx.Root : ctx.Root.transform.Find(s.Substring(1))?.gameObject;
                if (go == null) { Warn("no object at '" + s + "' under " + ctx.Root.name); return null; }
            }
            else if (s.StartsWith("@"))
            {
                go = Resources.Load<GameObject>(s.Substring(1));
                if (go == null) { Warn("no view '" + s.Substring(1) + "'"); return null; }
            }
            else
            {
                var o = Resources.Load(s, mt == typeof(Texture) ? typeof(Texture2D) : mt);
                if (o == null) Warn("no resource '" + s + "' for " + mt.Name);
                return o;
            }
            if (mt == typeof(GameObject) || mt == typeof(Object)) return go;
            var c = go.GetComponent(mt);
            if (c == null) Warn("no " + mt.Name + " on '" + s + "'");
            return c;
        }

        static Vector3[] V3(JToken a) => a == null ? null : a.Select(x => new Vector3(F(x, 0), F(x, 1), F(x, 2))).ToArray();

        static Mesh BuildMesh(JObject o)
        {
            var m = new Mesh { name = (string)o["name"] ?? "" };
            m.vertices = V3(o["vertices"]) ?? new Vector3[0];
            if (o["triangles"] != null) m.triangles = o["triangles"].Select(x => (int)x).ToArray();
            if (o["uv"] != null) m.uv = o["uv"].Select(x => new Vector2(F(x, 0), F(x, 1))).ToArray();
            if (o["normals"] != null) m.normals = V3(o["normals"]);
            else m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        static Material BuildMaterial(JObject o)
        {
            var m = new Material(Shader.Find((string)o["shader"] ?? "Standard")) { name = (string)o["name"] ?? "Material" };
            if (o["mainTexture"] != null) m.mainTexture = Resources.Load<Texture2D>((string)o["mainTexture"]);
            if (o["color"] != null) m.color = (Color)Convert(o["color"], typeof(Color), null);
            return m;
        }
    }
}
