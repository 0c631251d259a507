// Stand-in for the Unity engine: MonoBehaviour (messages found by reflection, coroutines, Invoke) and the yield types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_EnabledState, m_DestroyCalled;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        internal override void RefreshState()
        {
            if (m_Destroyed || m_GameObject == null || m_GameObject.m_IsAsset) return;
            bool active = m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Messages.Call(this, "Awake");
                if (m_Destroyed) return;
                active = m_GameObject.activeInHierarchy;
            }
            bool on = active && m_Enabled && m_Awoken;
            if (on != m_EnabledState)
            {
                m_EnabledState = on;
                Messages.Call(this, on ? "OnEnable" : "OnDisable");
            }
            if (!m_GameObject.activeInHierarchy) StopAllCoroutines();
        }

        internal override void BeforeDestroy()
        {
            if (m_EnabledState) { m_EnabledState = false; Messages.Call(this, "OnDisable"); }
            StopAllCoroutines();
            CancelInvoke();
        }
        internal void CallOnDestroy()
        {
            if (m_DestroyCalled || !m_Awoken) return;
            m_DestroyCalled = true;
            Messages.Call(this, "OnDestroy");
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            Frame.s_Coroutines.Add(c);
            Frame.Advance(c);
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, value);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var r = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
            if (r == null) return null;
            var c = StartCoroutine(r);
            if (c != null) c.m_MethodName = methodName;
            return c;
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) Stop(c);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_Routine == routine) Stop(c);
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) Stop(routine);
        }
        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines.ToArray()) Stop(c);
        }
        void Stop(Coroutine c) { c.m_Done = true; m_Coroutines.Remove(c); }

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => Frame.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // Only a rate of zero or less throws here; Unity throws for any rate at or below
            // 0.00001, as its own message says.
            if (repeatRate <= 0) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            Frame.AddInvoke(this, methodName, time, repeatRate);
        }
        public void CancelInvoke() => Frame.s_Invokes.RemoveAll(i => i.Owner == this);

    }

    // Finds and calls message methods by name: private or public, declared on the class or inherited.
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo Lookup(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(Flags))
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) { m = mi; break; }
            s_Cache[(type, name)] = m;
            return m;
        }

        internal static void Call(MonoBehaviour b, string name)
        {
            var m = Lookup(b.GetType(), name);
            if (m == null) return;
            object r = Invoke(m, b, null);
            if (r is IEnumerator e && name == "Start" && !b.m_Destroyed) b.StartCoroutine(e);
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // A method taking the value (or nothing), anywhere up the class chain.
        internal static MethodInfo Find(Type type, string name, object value)
        {
            MethodInfo one = null, none = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (ps.Length == 0) none = none ?? mi;
                    else if (ps.Length == 1 && one == null && (value == null
                        ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null
                        : ps[0].ParameterType.IsInstanceOfType(value))) one = mi;
                }
            return value == null ? none ?? one : one ?? none;
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.m_Destroyed) continue;
                var m = Find(b.GetType(), name, value);
                if (m == null) continue;
                any = true;
                Invoke(m, b, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return any;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal string m_MethodName;
        internal object m_Wait;
        internal Coroutine m_Parent;
        internal int m_YieldFrame;
        internal double m_WakeTime;
        internal bool m_Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone = true;
        public virtual bool isDone => m_IsDone;
        /// <summary>
        /// Progress here is only 0 or 1; Unity reports values in between while an operation such as
        /// a scene load is running.
        /// </summary>
        public virtual float progress => isDone ? 1f : 0f;
    }
}
