// Stand-in for the Unity engine: the frame loop (Start, Update, coroutines, Invoke, end of frame, deferred Destroy)
// with simulated time, and Time. The player steps it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Frame
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> s_TimedDestroy = new List<KeyValuePair<Object, double>>();
        internal static bool s_BuildingAsset;

        public static int Count { get; private set; }
        public static readonly List<Func<bool>> PendingSources = new List<Func<bool>>();
        public static event Action EarlyUpdate;

        public static bool Pending
        {
            get
            {
                foreach (var c in s_Coroutines) if (Waiting(c)) return true;
                foreach (var f in PendingSources.ToArray()) if (f()) return true;
                return false;
            }
        }

        static bool Waiting(Coroutine c)
        {
            if (c.m_Done) return false;
            switch (c.m_Wait)
            {
                // a finished one still counts until the next Step resumes the coroutine
                case AsyncOperation _: case CustomYieldInstruction _: return true;
                case Coroutine child: return Waiting(child);
                default: return false;
            }
        }

        public static List<GameObject> Roots()
        {
            var l = new List<GameObject>();
            foreach (var go in s_Objects) if (!go.m_Destroyed && go.m_Transform.m_Parent == null) l.Add(go);
            return l;
        }
        internal static int RootIndex(Transform t) => Roots().IndexOf(t.m_GameObject);

        public static void Step()
        {
            Count++;
            Time.Advance();
            EarlyUpdate?.Invoke();

            for (int i = 0; i < s_Behaviours.Count; i++)
            {
                var b = s_Behaviours[i];
                if (b.m_Destroyed || !b.m_EnabledState || b.m_Started) continue;
                b.m_Started = true;
                Messages.Call(b, "Start");
            }
            foreach (var b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_EnabledState && b.m_Started) Messages.Call(b, "Update");

            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && Ready(c)) Advance(c);
            foreach (var b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_EnabledState && b.m_Started) Messages.Call(b, "LateUpdate");

            foreach (var e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.Owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (Time.s_Time + 1e-6 < e.At) continue;
                if (e.Rate > 0) e.At += e.Rate; else s_Invokes.Remove(e);
                var m = Messages.Find(e.Owner.GetType(), e.Method, null);
                if (m == null || m.GetParameters().Length != 0) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                else Messages.Invoke(m, e.Owner, null);
            }

            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && c.m_Wait is WaitForEndOfFrame) Advance(c);

            foreach (var p in s_TimedDestroy.ToArray())
                if (Time.s_Time + 1e-6 >= p.Value) { s_TimedDestroy.Remove(p); QueueDestroy(p.Key); }
            while (s_DestroyQueue.Count > 0)
            {
                var list = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in list) if (o) o.DestroyNow();
            }

            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Objects.RemoveAll(g => g.m_Destroyed);
        }

        static bool Ready(Coroutine c)
        {
            if (Count <= c.m_YieldFrame) return false;
            switch (c.m_Wait)
            {
                case WaitForSeconds _: return Time.s_Time + 1e-6 >= c.m_WakeTime;
                case WaitForEndOfFrame _: return false;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case Coroutine child: return child.m_Done;
                default: return true; // null, numbers, Task (one frame), anything else
            }
        }

        internal static void Advance(Coroutine c)
        {
            if (c.m_Done) return;
            if (c.m_Owner.m_Destroyed) { c.m_Done = true; return; }
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.m_Done) return;
            if (!more)
            {
                c.m_Done = true;
                c.m_Owner.m_Coroutines.Remove(c);
                // a coroutine waiting on this one goes on at once
                var parent = c.m_Parent;
                if (parent != null && !parent.m_Done && parent.m_Wait == c) Advance(parent);
                return;
            }
            object y = c.m_Routine.Current;
            if (y is Coroutine yc && !yc.m_Done) yc.m_Parent = c;
            c.m_YieldFrame = Count;
            if (y is WaitForSeconds w) c.m_WakeTime = Time.s_Time + w.m_Seconds;
            else if (y is IEnumerator e && !(y is CustomYieldInstruction))
            {
                var child = new Coroutine(c.m_Owner, e) { m_Parent = c };
                c.m_Owner.m_Coroutines.Add(child);
                s_Coroutines.Add(child);
                c.m_Wait = child;
                Advance(child);
                return;
            }
            c.m_Wait = y;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) =>
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, At = Time.s_Time + time, Rate = rate });

        internal static void QueueDestroy(Object o) { if (!s_DestroyQueue.Contains(o)) s_DestroyQueue.Add(o); }
        internal static void DestroyAt(Object o, double t) => s_TimedDestroy.Add(new KeyValuePair<Object, double>(o, t));

        internal sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double At;
            public float Rate;
        }
    }

    public static class Time
    {
        const double FrameLength = 1.0 / 60.0;
        internal static double s_Time;
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        public static float time => (float)s_Time;
        /// <summary>
        /// deltaTime is always 1/60 s (about 0.0167), and time grows by exactly that much on each
        /// Frame.Step, however much real time passes between steps. Unity instead reports the
        /// measured length of the last frame, scaled by its time scale.
        /// </summary>
        public static float deltaTime => (float)FrameLength;
        public static int frameCount => Frame.Count;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        internal static void Advance() => s_Time += FrameLength;
    }
}
