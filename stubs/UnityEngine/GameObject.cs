// Stand-in for the Unity engine: GameObject, Component and Behaviour (components, activity, hierarchy lookups, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal readonly bool m_IsAsset;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object", false) { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_IsAsset = Frame.s_BuildingAsset;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!m_IsAsset) Frame.s_Objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        /// <summary>
        /// Any int is stored as the layer in this stub. Unity rejects values outside 0 to 31 with
        /// an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            RefreshTree();
        }

        // Brings Awake/OnEnable/OnDisable of the subtree in line with its activity.
        internal void RefreshTree()
        {
            if (m_IsAsset || m_Destroyed) return;
            foreach (var c in m_Components.ToArray())
                if (c is Behaviour b && !b.m_Destroyed) b.RefreshState();
            foreach (var child in m_Transform.m_Children.ToArray())
                child.m_GameObject.RefreshTree();
        }

        // Awake for a freshly built (instantiated) tree, parents before children.
        internal void ActivateTree() => RefreshTree();

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = AddComponentRaw(componentType);
            if (c is Behaviour b) b.RefreshState();
            return c;
        }

        [ThreadStatic] internal static GameObject s_Constructing;
        /// <summary>
        /// Component attributes are ignored in this stub. Unity adds the components named by
        /// [RequireComponent] and refuses a second instance of a type marked
        /// [DisallowMultipleComponent].
        /// </summary>
        internal Component AddComponentRaw(Type t)
        {
            if (t == typeof(Transform)) return m_Transform;
            if (t == typeof(RectTransform))
            {
                if (m_Transform is RectTransform r) return r;
                var nt = new RectTransform();
                nt.m_GameObject = this;
                nt.TakeOver(m_Transform);
                m_Transform = nt;
                m_Components[0] = nt;
                return nt;
            }
            var prev = s_Constructing;
            s_Constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            finally { s_Constructing = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb && !m_IsAsset) Frame.s_Behaviours.Add(mb);
            c.OnAdded();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in m_Components) if (c is T t) l.Add(t);
            return l.ToArray();
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l, true);
            return l.Count > 0 ? l[0] : default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (var c in GetComponentsInChildren<Component>(includeInactive)) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l, false);
            return l.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(this, includeInactive, result, false);
        }
        static bool Collect<T>(GameObject go, bool includeInactive, List<T> l, bool first)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (var c in go.m_Components)
                if (c is T t) { l.Add(t); if (first) return true; }
            foreach (var child in go.m_Transform.m_Children)
                if (Collect(child.m_GameObject, includeInactive, l, first) && first) return true;
            return false;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) l.AddRange(t.m_GameObject.GetComponents<T>());
            return l.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                any |= Messages.Send(t.m_GameObject, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        // ---- finding ----
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (var go in Frame.s_Objects)
            {
                if (go.m_Destroyed || go.name != parts[0] || !go.activeInHierarchy) continue;
                if (name.StartsWith("/") && go.m_Transform.m_Parent != null) continue;
                if (parts.Length == 1) return go;
                var t = go.m_Transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        // ---- destruction: OnDisable, then OnDestroy, then gone (children with the parent) ----
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            var all = new List<GameObject>();
            Gather(this, all);
            foreach (var go in all)
                foreach (var c in go.m_Components.ToArray())
                    if (c is Behaviour b) b.BeforeDestroy();
            foreach (var go in all)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb) mb.CallOnDestroy();
            if (m_Transform.m_Parent != null) m_Transform.m_Parent.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            foreach (var go in all)
            {
                foreach (var c in go.m_Components) { c.m_Destroyed = true; c.OnRemoved(); }
                go.m_Destroyed = true;
            }
        }
        static void Gather(GameObject go, List<GameObject> all)
        {
            if (go.m_Destroyed) return;
            all.Add(go);
            foreach (var c in go.m_Transform.m_Children.ToArray()) Gather(c.m_GameObject, all);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public Component() { m_GameObject = GameObject.s_Constructing; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        internal virtual void OnAdded() { }
        internal virtual void OnRemoved() { }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName) => m_GameObject.SendMessageUpwards(methodName);
        public void SendMessageUpwards(string methodName, object value) => m_GameObject.SendMessageUpwards(methodName, value);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, value, options);
        // Destroying a component removes only it; a Transform cannot be removed.
        internal override void DestroyNow()
        {
            // Destroying a Transform is silently ignored in this stub, where Unity logs an error.
            // No dependency check is made either, so a component that another one requires through
            // [RequireComponent] is removed here, while Unity refuses to remove it.
            if (m_Destroyed || this is Transform) return;
            if (this is Behaviour b) b.BeforeDestroy();
            if (this is MonoBehaviour mb) mb.CallOnDestroy();
            m_GameObject?.m_Components.Remove(this);
            m_Destroyed = true;
            OnRemoved();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; RefreshState(); }
        }
        // as in Unity, a behaviour counts as active and enabled only once its OnEnable has come
        public bool isActiveAndEnabled => this is MonoBehaviour b ? b.m_EnabledState : m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
        internal virtual void RefreshState() { }
        internal virtual void BeforeDestroy() { }
    }
}
