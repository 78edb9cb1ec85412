// Stand-in for the Unity engine: the frame loop that the host drives. One Frame call advances the
// clock and runs the MonoBehaviour life cycle in Unity's order: Start, Update, coroutines,
// LateUpdate, OnGUI for each queued input event and for Repaint, then the frame's destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<Action> nextFrame = new List<Action>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (Type k = t; k != null && m == null; k = k.BaseType)
                m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(t, name)] = m;
        }

        static object Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Unity] " + b.GetType().Name + "." + name + ": " + e.InnerException); return null; }
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Added(MonoBehaviour b)
        {
            behaviours.Add(b);
            Call(b, "Awake");
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            var due = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action a in due) a();

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.started && Live(b))
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.started && Live(b)) Call(b, "Update");
            // Coroutines of a disabled behaviour pause here, whereas Unity keeps them running
            // until the behaviour is destroyed or its object is deactivated.
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b))
                    foreach (Coroutine co in b.coroutines.ToArray()) { Step(b, co); if (co.done) b.coroutines.Remove(co); }
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.started && Live(b)) Call(b, "LateUpdate");

            // No Layout event is sent, whereas Unity calls OnGUI with a Layout event ahead of each
            // other event.
            foreach (Event e in Input.TakeEvents().Append(new Event(EventType.Repaint)))
            {
                if (e.type == EventType.Repaint) GUI.drawn.Clear();
                e.mousePosition = Input.guiMouse;
                Event.current = e;
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.started && Live(b)) { GUI.color = Color.white; Call(b, "OnGUI"); }
            }
            Event.current = null;

            EndFrame();
            Input.EndFrame();
        }

        internal static void Step(MonoBehaviour b, Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                // Only real-time waits and nested coroutines hold a coroutine back, so a scaled
                // WaitForSeconds or any other yielded value resumes on the next frame, whereas
                // Unity waits out the scaled seconds.
                if (co.waitingOn is WaitForSecondsRealtime w && Time.realtimeSinceStartup < w.until) return;
                if (co.waitingOn is Coroutine c && !c.done) return;
                co.waitingOn = null;
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Console.WriteLine("[Unity] coroutine of " + b.GetType().Name + ": " + e); more = false; co.stack.Clear(); }
                if (!more) { if (co.stack.Count > 0) co.stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = cur;
                return;
            }
            co.done = true;
        }

        static void EndFrame()
        {
            bool any = doomed.Count > 0;
            while (doomed.Count > 0)
            {
                Object o = doomed[0];
                doomed.RemoveAt(0);
                DestroyNow(o);
            }
            if (any)
            {
                Object.live.RemoveAll(o => o.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in g.components.ToArray()) DestroyNow(c);
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (o is Component c)
            {
                // Only OnDestroy is called, whereas Unity first calls OnDisable on a behaviour
                // that was enabled and active.
                if (c is MonoBehaviour b) Call(b, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        /// <summary>Destroys every root object that was not kept with DontDestroyOnLoad.</summary>
        internal static void Unload()
        {
            foreach (GameObject g in Object.live.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null && !g.keepOnLoad).ToArray())
                DestroyNow(g);
            Object.live.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }
    }
}
