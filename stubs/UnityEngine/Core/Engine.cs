// Stand-in for Unity's engine: the player loop (lifecycle calls, coroutines, Invoke timers, destroys, scene loads).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Internal state of the engine stand-in; EngineHost is its public face.</summary>
    internal static class Engine
    {
        internal const double Eps = 1e-6;

        internal static readonly List<GameObject> objects = new List<GameObject>();      // creation order
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();     // creation order
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        static readonly Dictionary<AsyncOperation, int> loadIndex = new Dictionary<AsyncOperation, int>();
        internal static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();

        [ThreadStatic] internal static GameObject constructing;   // the object a component is being created for
        static int buildDepth;                                    // > 0 while a scene is built: Awake/OnEnable wait
        static bool atEndOfFrame;
        internal static int frame, targetFrameRate = -1;
        internal static double time;

        /// <summary>
        /// Unity measures deltaTime from real frame time, but this stub uses a fixed step of
        /// 1/targetFrameRate, or 1/60 when targetFrameRate is zero or below, so at 30 each frame is
        /// about 0.0333 seconds.
        /// </summary>
        internal static float StepSize => 1f / (targetFrameRate > 0 ? targetFrameRate : 60);

        sealed class Timer { public MonoBehaviour owner; public string method; public double due; public int frame; public bool done; }

        // ---- registration and lifecycle ----

        internal static void Register(List<GameObject> gos)
        {
            objects.AddRange(gos);
            foreach (GameObject go in gos) behaviours.AddRange(go.components.OfType<Behaviour>());
        }
        internal static void Register(Component c) { if (c is Behaviour b) behaviours.Add(b); }

        /// <summary>Awake/OnEnable for a new object or copy (the whole tree) if it runs.</summary>
        internal static void StartLife(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if ((object)go != null && go.Running) Activate(go.transform.root.gameObject);
        }

        /// <summary>Awake (first time) then OnEnable, unless a scene is being built.</summary>
        internal static void Activate(Behaviour b)
        {
            if (buildDepth > 0 || b.m_Destroyed || !b.gameObject.Running) return;
            if (!b.awakeCalled) { b.awakeCalled = true; Call(b, "Awake"); }
            if (b.enabled && !b.enableCalled && !b.m_Destroyed && b.gameObject.Running) { b.enableCalled = true; Call(b, "OnEnable"); }
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject go in root.Tree(false).ToList())
                foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
                    Activate(b);
        }

        static void Disable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void RunningChanged(GameObject go, bool wasRunning)
        {
            bool now = go.Running;
            if (now && !wasRunning) Activate(go);
            else if (!now && wasRunning)
                foreach (GameObject g in go.Tree(true).ToList())
                    foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                    {
                        Disable(b);
                        if (b is MonoBehaviour m) StopCoroutines(m, null);
                    }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled) Activate(b);
            else Disable(b);
        }

        // ---- reflection calls ----

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The method of that name and parameter count, any access level, the most derived first.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == parameters);
            return methods[key] = m;
        }

        internal static object Call(Component target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            return m == null ? null : Invoke(target, m, args);
        }

        static object Invoke(Component target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        /// <summary>SendMessage to one component: true if it has the method.</summary>
        internal static bool CallMessage(Component c, string name, object value)
        {
            MethodInfo one = FindMethod(c.GetType(), name, 1), none = FindMethod(c.GetType(), name, 0);
            if (one != null && (value != null || none == null))
            {
                Type p = one.GetParameters()[0].ParameterType;
                object arg = value == null ? (p.IsValueType ? Activator.CreateInstance(p) : null) : value;
                if (!p.IsInstanceOfType(arg) && arg != null)
                    try { arg = Convert.ChangeType(arg, p); }
                    catch (Exception) { Debug.LogError("SendMessage " + name + ": can't pass a " + value.GetType().Name + " as " + p.Name); return true; }
                Invoke(c, one, new[] { arg });
                return true;
            }
            if (none == null) return false;
            Invoke(c, none, new object[0]);
            return true;
        }

        // ---- the frame ----

        internal static void Step()
        {
            frame++;
            Input.BeginFrame();
            for (int n = mainThread.Count; n > 0 && mainThread.TryDequeue(out Action a); n--)
                try { a(); } catch (Exception e) { Debug.LogException(e); }

            foreach (Behaviour b in behaviours.ToArray())
                if (b.enableCalled && !b.startCalled && !b.m_Destroyed)
                {
                    b.startCalled = true;
                    if (Call(b, "Start") is IEnumerator routine && b is MonoBehaviour m) m.StartCoroutine(routine);
                }
            // FixedUpdate runs exactly once per Step here, just before Update; Unity runs it on
            // its own fixed timestep, zero or more times a frame depending on the time that has
            // passed.
            RunHook("FixedUpdate");
            RunHook("Update");
            ResumeCoroutines(false);
            RunTimers();
            RunHook("LateUpdate");
            ResumeCoroutines(true);
            RunDestroys();
            ActivateLoadedScene();
            // The clock moves only here, by the fixed step, so Time.time counts the Steps taken
            // and not the wall-clock time Unity reports.
            time += Time.deltaTime;
        }

        static void RunHook(string name)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.enableCalled && b.startCalled && !b.m_Destroyed) Call(b, name);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: the routine is null"); return null; }
            if (!owner || !owner.gameObject.Running)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, owner) && (routine == null || ReferenceEquals(c.routine, routine))) c.stopped = true;
        }

        /// <summary>Runs the routine to its next wait; a nested IEnumerator runs inline, a finished one resumes its parent.</summary>
        static void Advance(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.Done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitFor = y;
                c.waitFrame = frame;
                c.waitAtEndOfFrame = atEndOfFrame;
                if (y is WaitForSeconds w) c.resumeAt = time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.finished = true;
            foreach (Coroutine parent in coroutines.ToArray())
                if (!parent.Done && ReferenceEquals(parent.waitFor, c)) Advance(parent);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            atEndOfFrame = endOfFrame;
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.Done && Ready(c, endOfFrame)) Advance(c);
            coroutines.RemoveAll(c => c.Done);
            atEndOfFrame = false;
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.waitFor;
            if (w is WaitForEndOfFrame) return endOfFrame && !(c.waitFrame == frame && c.waitAtEndOfFrame);
            if (endOfFrame || c.waitFrame >= frame) return false;
            switch (w)
            {
                case null: return true;
                case WaitForSeconds _: return time >= c.resumeAt - Eps;
                case Coroutine other: return other.finished;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
            }
            PropertyInfo isDone = w.GetType().GetProperty("isDone");
            return isDone == null || isDone.PropertyType != typeof(bool) || (bool)isDone.GetValue(w);
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour owner, string method, float delay) =>
            timers.Add(new Timer { owner = owner, method = method, due = time + delay, frame = frame });

        static void RunTimers()
        {
            foreach (Timer t in timers.ToArray())
            {
                if (t.done || t.frame >= frame || time < t.due - Eps) continue;
                t.done = true;
                if (!t.owner) continue;
                MethodInfo m = FindMethod(t.owner.GetType(), t.method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
                else Invoke(t.owner, m, new object[0]);
            }
            timers.RemoveAll(t => t.done);
        }

        // ---- Destroy ----

        internal static void Destroy(Object obj, float delay)
        {
            if ((object)obj != null) destroys.Add((obj, time + delay));
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToArray())
                if (time >= d.due - Eps) { destroys.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>OnDisable then OnDestroy (a GameObject: its whole tree), then the object is gone (== null).</summary>
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> tree = go.Tree(true).ToList();
                    List<Behaviour> bs = tree.SelectMany(g => g.components.OfType<Behaviour>()).ToList();
                    foreach (Behaviour b in bs) Disable(b);
                    foreach (Behaviour b in bs) if (b.awakeCalled && !b.m_Destroyed) Call(b, "OnDestroy");
                    go.transform.m_Parent?.children.Remove(go.transform);
                    foreach (GameObject g in tree)
                    {
                        g.m_Destroyed = true;
                        foreach (Component c in g.components) Gone(c);
                    }
                    objects.RemoveAll(g => g.m_Destroyed);
                    behaviours.RemoveAll(b => b.m_Destroyed);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component of a GameObject is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b1) { Disable(b1); if (b1.awakeCalled) Call(b1, "OnDestroy"); }
                    c.gameObject.components.Remove(c);
                    Gone(c);
                    if (c is Behaviour b2) behaviours.Remove(b2);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void Gone(Component c)
        {
            c.m_Destroyed = true;
            if (c is Behaviour b) b.enableCalled = false;
            if (c is MonoBehaviour m) StopCoroutines(m, null);
        }

        // ---- scenes ----

        /// <summary>Unloads the scene (not DontDestroyOnLoad objects), builds the new one, then Awake/OnEnable in creation order.</summary>
        internal static void BuildScene(Action build)
        {
            foreach (GameObject go in objects.ToArray())
                if ((object)go.transform.m_Parent == null && go.IsLive && !go.dontDestroyOnLoad) DestroyNow(go);
            buildDepth++;
            try { build(); }
            finally { buildDepth--; }
            if (buildDepth > 0) return;
            foreach (GameObject go in objects.ToArray())
                if (go.Running)
                    foreach (Behaviour b in go.components.OfType<Behaviour>().ToList()) Activate(b);
        }

        internal static AsyncOperation LoadLevelAsync(int index)
        {
            if (!scenes.ContainsKey(index)) { Debug.LogError("Scene with build index " + index + " couldn't be loaded: it was not registered."); return null; }
            var op = new AsyncOperation();
            loads.Add(op);
            loadIndex[op] = index;
            return op;
        }

        static void ActivateLoadedScene()
        {
            // Unity spreads an async load over several frames, but here the oldest queued load
            // jumps to 0.9 and, if activation is allowed, is built and marked done within the same
            // Step; a load held by allowSceneActivation blocks the loads queued after it.
            if (loads.Count == 0) return;
            AsyncOperation op = loads[0];
            if (op.progress < 0.9f) op.progress = 0.9f;
            if (!op.allowSceneActivation) return;
            loads.RemoveAt(0);
            int index = loadIndex[op];
            loadIndex.Remove(op);
            BuildScene(scenes[index]);
            op.progress = 1f;
            op.isDone = true;
        }

        /// <summary>Drops everything without running hooks; the clock and frame count go back to 0.</summary>
        internal static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.components) { c.m_Destroyed = true; if (c is Behaviour b) b.enableCalled = false; }
            }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); timers.Clear(); destroys.Clear();
            loads.Clear(); loadIndex.Clear(); scenes.Clear();
            while (mainThread.TryDequeue(out _)) { }
            buildDepth = 0; frame = 0; time = 0; targetFrameRate = -1;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Input.Reset();
            PlayerPrefs.Reset();
        }
    }
}
