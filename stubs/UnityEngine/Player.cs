// Stand-in for the Unity engine: the player (the host's display and input: it runs the frame loop, prints the screen
// as text and reads typed commands) and UnityEngine.Input, which follows the player's pointer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Input
    {
        internal static Vector3 s_MousePosition;
        internal static bool s_Held, s_Down, s_Up;

        public static Vector3 mousePosition => s_MousePosition;
        /// <summary>
        /// Only button 0 is simulated. Buttons 1 and 2, which Unity reports for the right and
        /// middle mouse buttons, always read false here, and so do their Down and Up checks.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_Held;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;
    }

    public static class Player
    {
        // Set by the gallery stand-in while a pick waits; "pick PATH" answers it (plain "pick" cancels with null).
        public static Action<string> PickHandler;

        const int MinFrames = 5, MaxFrames = 36000, DragSteps = 10;
        const double MaxSeconds = 30;
        // Pointer actions, one per frame, applied at the start of the frame (before Start and Update).
        static readonly Queue<Action> s_Steps = new Queue<Action>();

        static Player() => Frame.EarlyUpdate += () =>
        {
            Input.s_Down = Input.s_Up = false;
            if (s_Steps.Count == 0) return;
            try { s_Steps.Dequeue()(); }
            catch (Exception e) { Debug.LogException(e); }
        };

        public static void Run(TextReader input, TextWriter output)
        {
            Settle(output, MinFrames);
            Print(output);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                output.WriteLine("> " + line);
                if (line == "quit") break;
                int frames = MinFrames;
                try { frames = Math.Max(frames, Do(line, output)); }
                catch (Exception e) { output.WriteLine("error: " + e.Message); }
                Settle(output, frames);
                Print(output);
            }
            output.Flush();
        }

        // ---- commands ----
        static string Next(ref string rest)
        {
            rest = rest.TrimStart();
            int i = rest.IndexOf(' ');
            string tok = i < 0 ? rest : rest.Substring(0, i);
            rest = i < 0 ? "" : rest.Substring(i + 1);
            return tok;
        }

        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // Returns the least number of frames to step afterwards.
        static int Do(string line, TextWriter o)
        {
            string rest = line, cmd = Next(ref rest);
            switch (cmd)
            {
                case "show": return MinFrames;
                case "wait": return (int)(Num(Next(ref rest)) * 60);
                case "pick":
                {
                    var handler = PickHandler;
                    PickHandler = null;
                    if (handler == null) o.WriteLine("no pick pending");
                    else handler(rest.Trim().Length > 0 ? rest.Trim() : null);
                    return MinFrames;
                }
                case "tap":
                {
                    var p = new Vector2(Num(Next(ref rest)), Num(Next(ref rest)));
                    Tap(p, null);
                    return MinFrames;
                }
                case "drag":
                {
                    var a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (a.Length == 4) { Drag(new Vector2(Num(a[0]), Num(a[1])), new Vector2(Num(a[2]), Num(a[3])), null); return MinFrames; }
                    if (a.Length != 3) { o.WriteLine("usage: drag NAME DX DY | drag X Y DX DY"); return MinFrames; }
                    var go = Find(a[0], o);
                    if (go != null) Drag(ScreenPoint(go), new Vector2(Num(a[1]), Num(a[2])), go);
                    return MinFrames;
                }
            }
            string name = Next(ref rest);
            GameObject target = Find(name, o);
            if (target == null) return MinFrames;
            switch (cmd)
            {
                case "click": Tap(ScreenPoint(target), target); break;
                case "tapobj": Tap(ScreenPoint(target), null); break;
                case "type":
                {
                    var field = Control<InputField>(target, name, o);
                    if (field == null) break;
                    string text = rest;
                    Tap(ScreenPoint(target), target);
                    s_Steps.Enqueue(() => field.text = text);
                    break;
                }
                case "select":
                {
                    var dropdown = Control<Dropdown>(target, name, o);
                    int index = int.Parse(Next(ref rest), CultureInfo.InvariantCulture);
                    if (dropdown != null) s_Steps.Enqueue(() => dropdown.value = index);
                    break;
                }
                case "slide":
                {
                    var slider = Control<Slider>(target, name, o);
                    float value = Num(Next(ref rest));
                    if (slider != null) s_Steps.Enqueue(() => slider.value = value);
                    break;
                }
                default: o.WriteLine("unknown command: " + cmd); break;
            }
            return MinFrames;
        }

        static T Control<T>(GameObject go, string name, TextWriter o) where T : Selectable
        {
            var c = go.GetComponent<T>();
            if (c == null) o.WriteLine("not a " + typeof(T).Name + ": " + name);
            else if (!c.IsActive() || !c.IsInteractable()) { o.WriteLine("not interactable: " + name); return null; }
            return c;
        }

        // A press in one frame and the release in the next. With a target, the events go to it (and bubble up from it);
        // without, to what the raycasters find under the point: UI first, else the 3D scene.
        static void Tap(Vector2 p, GameObject target)
        {
            Pointer(p, 0, target);
            Pointer(p, 2, target);
        }

        static void Drag(Vector2 from, Vector2 by, GameObject target)
        {
            Pointer(from, 0, target);
            for (int i = 1; i <= DragSteps; i++) Pointer(from + by * ((float)i / DragSteps), 1, null);
            Pointer(from + by, 2, null);
        }

        static void Pointer(Vector2 p, int kind, GameObject target) => s_Steps.Enqueue(() =>
        {
            Input.s_MousePosition = p;
            if (kind == 0) { Input.s_Held = Input.s_Down = true; EventSystem.Press(p, target); }
            else if (kind == 1) EventSystem.Move(p);
            else { Input.s_Held = false; Input.s_Up = true; EventSystem.Release(p, target); }
        });

        // NAME is an active object's name, or a path tail "A/B/C" (each name the parent of the next). When several
        // objects match, the last one in hierarchy order wins (the topmost pop-up, the newest copy); "NAME#N" takes the
        // N-th match (from 1) in hierarchy order instead.
        static GameObject Find(string name, TextWriter o)
        {
            int hash = name.LastIndexOf('#'), nth = 0;
            string path = hash > 0 && int.TryParse(name.Substring(hash + 1), out nth) ? name.Substring(0, hash) : name;
            string[] parts = path.Split('/');
            var found = new List<GameObject>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeSelf) return;
                Transform a = t;
                int i = parts.Length - 1;
                while (i >= 0 && a != null && a.name == parts[i]) { a = a.parent; i--; }
                if (i < 0) found.Add(t.gameObject);
                for (int c = 0; c < t.childCount; c++) Walk(t.GetChild(c));
            }
            foreach (var root in Frame.Roots()) Walk(root.transform);
            if (nth == 0) nth = found.Count;
            if (nth >= 1 && nth <= found.Count) return found[nth - 1];
            o.WriteLine("no such object: " + name);
            return null;
        }

        // UI: the centre of the object's rect (screen pixels on the overlay canvas). 3D: its renderer's bounds centre
        // through the camera that sees it (a PhysicsRaycaster's, else the main camera).
        static Vector2 ScreenPoint(GameObject go)
        {
            if (go.transform is RectTransform rt) return rt.TransformPoint(rt.rect.center);
            Camera cam = null;
            foreach (var root in Frame.Roots())
                foreach (var r in root.GetComponentsInChildren<PhysicsRaycaster>())
                    if (cam == null && r.IsActive()) cam = r.eventCamera;
            if (cam == null) cam = Camera.main;
            var renderer = go.GetComponent<Renderer>();
            Vector3 centre = renderer != null ? renderer.bounds.center : go.transform.position;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(centre) : (Vector2)centre;
        }

        // Steps the frames asked for, then on while a request, a waiting coroutine or a pointer action is pending,
        // up to 30 s of wall-clock time.
        static void Settle(TextWriter o, int frames)
        {
            for (int i = 0; i < frames; i++) Step();
            var clock = Stopwatch.StartNew();
            for (int n = 0; Frame.Pending || s_Steps.Count > 0; n++)
            {
                if (n >= MaxFrames || clock.Elapsed.TotalSeconds > MaxSeconds) { o.WriteLine("(still busy)"); return; }
                if (s_Steps.Count == 0) Thread.Sleep(1);
                Step();
            }
            for (int i = 0; i < 2; i++) Step();
        }

        static void Step()
        {
            try { Frame.Step(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- the screen as text ----
        static void Print(TextWriter o)
        {
            var ui = new List<string>();
            var scene = new List<string>();
            var skip = new HashSet<GameObject>();
            void Walk(Transform t, int depth)
            {
                var go = t.gameObject;
                if (!go.activeSelf) return;
                string pad = new string(' ', 2 * depth), line = null;
                if (t is RectTransform) line = Describe(go, skip);
                else
                {
                    var r = go.GetComponent<Renderer>();
                    if (r != null && r.enabled)
                    {
                        var tex = r.sharedMaterial != null ? r.sharedMaterial.mainTexture : null;
                        scene.Add(pad + go.name + " texture " + (tex != null ? tex.width + "x" + tex.height : "none"));
                    }
                }
                if (line != null) ui.Add(pad + line);
                for (int c = 0; c < t.childCount; c++) Walk(t.GetChild(c), depth + 1);
            }
            foreach (var root in Frame.Roots()) Walk(root.transform, 0);
            o.WriteLine("== screen ==");
            foreach (var l in ui) o.WriteLine(l);
            o.WriteLine("== 3d ==");
            foreach (var l in scene) o.WriteLine(l);
            o.WriteLine("== end ==");
            o.Flush();
        }

        static string Flat(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");

        // One line for what the object shows; a control's own label objects (input text, placeholder, caption) are
        // part of the control's line.
        static string Describe(GameObject go, HashSet<GameObject> skip)
        {
            var sel = go.GetComponent<Selectable>();
            string m = sel != null && !(sel.IsActive() && sel.IsInteractable()) ? "-" : "";
            switch (sel)
            {
                case InputField f:
                    if (f.textComponent != null) skip.Add(f.textComponent.gameObject);
                    if (f.placeholder != null) skip.Add(f.placeholder.gameObject);
                    return "[Input" + m + "] " + go.name + ": " + (f.text.Length > 0 ? Flat(f.text) : "(" + Flat((f.placeholder as Text)?.text) + ")");
                case Dropdown d:
                    if (d.captionText != null) skip.Add(d.captionText.gameObject);
                    return "[Dropdown" + m + "] " + go.name + ": " + Flat(d.captionText != null ? d.captionText.text
                        : d.options.Count > 0 ? d.options[Mathf.Clamp(d.value, 0, d.options.Count - 1)].text : "");
                case Slider s: return "[Slider" + m + "] " + go.name + ": " + s.value.ToString("0.###", CultureInfo.InvariantCulture);
                case Toggle tg: return "[Toggle" + m + " " + (tg.isOn ? "on" : "off") + "] " + go.name;
                case Button _: return "[Button" + m + "] " + go.name;
            }
            if (skip.Contains(go)) return null;
            var g = go.GetComponent<Graphic>();
            if (g == null || !g.enabled) return null;
            if (g is Text text) return text.text.Length > 0 ? "Text: " + Flat(text.text) : null;
            if (g is Image img && img.sprite != null) return "[Image] " + go.name + " " + (int)img.sprite.rect.width + "x" + (int)img.sprite.rect.height;
            return null;
        }
    }
}
