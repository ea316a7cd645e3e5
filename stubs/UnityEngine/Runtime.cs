// Stand-in for Unity's player loop: messages, coroutines, Invoke, Destroy, triggers, scene loading, and the host API EngineHost (headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation() { }
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;          // what the routine last yielded
        internal double resumeAt;      // for WaitForSeconds
        internal int yieldFrame;
        internal bool done;
        internal Coroutine() { }
    }

    // The engine's state and frame loop (main thread only).
    static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        static readonly List<(int frame, Action action)> laterActions = new List<(int, Action)>();
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        static string pendingLevel;
        static AsyncOperation pendingOp;
        internal static bool building, inStep;
        internal static double time;
        internal static int frameCount;
        internal static string loadedLevelName = "";
        const double Eps = 1e-6;

        // As in Unity, an exception escaping a script's own thread is logged and ends that thread, not the app.
        static Engine() { System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e => { Debug.LogException(e); return true; }); }

        // ---- registration ----
        internal static void RegisterRoot(GameObject go) { roots.Add(go); }
        internal static void UnregisterRoot(GameObject go) { roots.Remove(go); }
        internal static void RegisterComponent(Component c) { components.Add(c); }

        internal static bool Live(Component c) { return !c.destroyed && c.go != null && !c.go.IsAsset; }

        internal static List<GameObject> AllObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            foreach (var r in roots.ToArray()) if (!r.assetFlag && !r.destroyed) Collect(r.transform, list, includeInactive);
            return list;
        }

        static void Collect(Transform t, List<GameObject> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            list.Add(t.gameObject);
            foreach (var c in t.children) Collect(c, list, includeInactive);
        }

        internal static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (var r in roots.ToArray())
                {
                    if (r.assetFlag || r.destroyed || r.name != first || !r.activeSelf) continue;
                    Transform t = slash < 0 ? r.transform : r.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in AllObjects(false)) if (go.name == name) return go;
            return null;
        }

        // ---- messages ----
        internal static MethodInfo[] Methods(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var found)) return found;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                return methodCache[(type, name)] = list.ToArray();
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, object arg, bool hasArg)
        {
            var ms = Methods(type, name);
            if (hasArg)
                foreach (var m in ms)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
                }
            foreach (var m in ms) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        // Calls a message on one behaviour; exceptions are logged. Returns false when it has no such method.
        internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, arg, hasArg);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Only Start and Awake that return IEnumerator are run as coroutines here. Unity
                // does not run Awake as a coroutine, but does run Start and messages such as
                // OnTriggerEnter that way.
                if (r is IEnumerator e && (name == "Start" || name == "Awake")) StartRoutine(mb, e, null);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (Exception ex) { Debug.LogException(ex); }
            return true;
        }

        internal static void SendMessage(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && Call(mb, name, arg, hasArg)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---- lifecycle ----
        internal static void Refresh(GameObject go)
        {
            if (building || go.destroyed || go.IsAsset) return;
            var list = new List<GameObject>();
            Collect(go.transform, list, true);
            foreach (var g in list)
                foreach (var c in g.components.ToArray()) RefreshComponent(c);
        }

        internal static void RefreshComponent(Component c)
        {
            if (building || !(c is MonoBehaviour mb) || !Live(c)) return;
            bool active = mb.go.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (!Live(mb)) return;
                active = mb.go.activeInHierarchy;
            }
            bool on = active && mb.enabledField && mb.awoken;
            if (on && !mb.enabledState) { mb.enabledState = true; Call(mb, "OnEnable"); }
            else if (!on && mb.enabledState) { mb.enabledState = false; Call(mb, "OnDisable"); }
            if (!active) StopRoutines(mb, null, null);
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            destroyQueue.Add((obj, t > 0f ? time + t : double.NegativeInfinity));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.destroyed = true;
                go.transform.destroyed = true;
                components.Remove(go.transform);
                Transform p = go.transform.parentT;
                if (p != null) p.children.Remove(go.transform); else roots.Remove(go);
                go.transform.parentT = null;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.enabledState) { mb.enabledState = false; Call(mb, "OnDisable"); }
                    if (mb.awoken) Call(mb, "OnDestroy");
                    StopRoutines(mb, null, null);
                    invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
                }
                c.destroyed = true;
                c.go?.components.Remove(c);
                components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.go == null || !owner.go.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            routines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopRoutines(MonoBehaviour owner, string methodName, IEnumerator routine)
        {
            foreach (var co in routines.ToArray())
                if (ReferenceEquals(co.owner, owner) && (methodName == null || co.methodName == methodName) && (routine == null || ReferenceEquals(co.routine, routine)))
                    Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            routines.Remove(co);
        }

        static void Resume(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); more = false; }
            if (!more || co.done) { Finish(co); return; }
            object w = co.routine.Current;
            co.yieldFrame = frameCount;
            if (w is IEnumerator nested) w = StartRoutine(co.owner, nested, null);
            co.wait = w;
            if (w is WaitForSeconds ws) co.resumeAt = time + ws.seconds;
        }

        // kind: 0 = fixed update, 1 = update (null, seconds, www, async op, nested), 2 = end of frame
        static void ResumeRoutines(int kind)
        {
            foreach (var co in routines.ToArray())
            {
                if (co.done) continue;
                if (!Live(co.owner) || !co.owner.go.activeInHierarchy) { Finish(co); continue; }
                object w = co.wait;
                bool ready;
                if (w is WaitForFixedUpdate) ready = kind == 0 && co.yieldFrame < frameCount;
                else if (w is WaitForEndOfFrame) ready = kind == 2;
                else if (kind != 1 || co.yieldFrame >= frameCount) ready = false;
                else if (w is WaitForSeconds) ready = time + Eps >= co.resumeAt;
                else if (w is WWW www) ready = www.isDone;
                else if (w is AsyncOperation op) ready = op.isDone;
                else if (w is Coroutine child) ready = child.done;
                else ready = true;
                if (ready) Resume(co);
            }
        }

        // ---- Invoke and later actions ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float t) { invokes.Add((owner, method, time + t)); }

        internal static void Later(Action action) { laterActions.Add((frameCount + 1, action)); }

        static void RunInvokes()
        {
            foreach (var la in laterActions.ToArray())
            {
                if (la.frame > frameCount) continue;
                laterActions.Remove(la);
                try { la.action(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            foreach (var inv in invokes.ToArray())
            {
                if (inv.due > time + Eps) continue;
                invokes.Remove(inv);
                if (!Live(inv.owner)) continue;
                if (FindMethod(inv.owner.GetType(), inv.method, null, false) == null)
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                else Call(inv.owner, inv.method);
            }
        }

        // ---- triggers ----
        static void Physics()
        {
            // Triggers are simulated as world-box overlap between every pair of enabled, active
            // colliders on different GameObjects, with no Rigidbody or isTrigger requirement, and
            // only OnTrigger messages are sent. Unity needs a Rigidbody on one side and a trigger
            // collider, and sends OnCollision messages for solid contacts. Boxes that only meet at
            // a face count as overlapping only when one of them has zero extent on that axis.
            var live = new List<(Collider c, Vector3 min, Vector3 max)>();
            foreach (var comp in components.ToArray())
                if (comp is Collider col && col.enabledField && Live(col) && col.go.activeInHierarchy)
                {
                    col.WorldBox(out Vector3 min, out Vector3 max);
                    live.Add((col, min, max));
                }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i]; var b = live[j];
                    if (a.c.go == b.c.go) continue;
                    if (Overlap(a.min.x, a.max.x, b.min.x, b.max.x) && Overlap(a.min.y, a.max.y, b.min.y, b.max.y) && Overlap(a.min.z, a.max.z, b.min.z, b.max.z))
                        now.Add((a.c, b.c));
                }
            foreach (var pair in now)
                TriggerMessage(pair, touching.Contains(pair) || touching.Contains((pair.Item2, pair.Item1)) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching)
                if (!now.Contains(pair) && !now.Contains((pair.Item2, pair.Item1)) && Live(pair.Item1) && Live(pair.Item2)
                    && pair.Item1.go.activeInHierarchy && pair.Item2.go.activeInHierarchy)
                    TriggerMessage(pair, "OnTriggerExit");
            touching.Clear();
            touching.UnionWith(now);
        }

        static bool Overlap(float a0, float a1, float b0, float b1)
        {
            if (a0 == a1 || b0 == b1) return a0 <= b1 && b0 <= a1;
            return a0 < b1 && b0 < a1;
        }

        static void TriggerMessage((Collider a, Collider b) pair, string msg)
        {
            foreach (var c in pair.a.go.components.ToArray()) if (c is MonoBehaviour mb && Live(mb)) Call(mb, msg, pair.b, true);
            foreach (var c in pair.b.go.components.ToArray()) if (c is MonoBehaviour mb && Live(mb)) Call(mb, msg, pair.a, true);
        }

        // ---- frame ----
        static void Each(string message, bool startedOnly)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.enabledState && (mb.started || !startedOnly) && Live(mb) && Methods(mb.GetType(), message).Length > 0)
                    Call(mb, message);
        }

        /// <summary>
        /// Each step runs exactly one FixedUpdate pass, then advances time by a fixed 0.02 in the
        /// finally block, even when a call throws. Unity runs as many FixedUpdate passes as real
        /// elapsed time needs, which can be zero or several per frame.
        /// </summary>
        internal static void Step()
        {
            frameCount++;
            inStep = true;
            try
            {
                Input.NewFrame();
                for (int pass = 0; pass < 10; pass++)
                {
                    bool any = false;
                    foreach (var c in components.ToArray())
                        if (c is MonoBehaviour mb && mb.enabledState && !mb.started && Live(mb))
                        {
                            mb.started = true;
                            any = true;
                            Call(mb, "Start");
                        }
                    if (!any) break;
                }
                Each("FixedUpdate", true);
                ResumeRoutines(0);
                Physics();
                Each("Update", true);
                ResumeRoutines(1);
                Each("LateUpdate", true);
                RunInvokes();
                ResumeRoutines(2);
                foreach (var d in destroyQueue.ToArray())
                {
                    if (d.due > time + Eps) continue;
                    destroyQueue.Remove(d);
                    try { DestroyNow(d.obj); } catch (Exception ex) { Debug.LogException(ex); }
                }
                if (pendingLevel != null)
                {
                    string level = pendingLevel;
                    AsyncOperation op = pendingOp;
                    pendingLevel = null;
                    pendingOp = null;
                    LoadNow(level);
                    if (op != null) op.isDone = true;
                }
            }
            finally
            {
                inStep = false;
                time += 0.02;
            }
        }

        // ---- scenes ----
        // Application.LoadLevel*: at the end of the current (or next) frame; the host's LoadScene between frames: at once.
        internal static AsyncOperation RequestLoad(string name, bool now)
        {
            var op = new AsyncOperation();
            if (now && !inStep && !building) { LoadNow(name); op.isDone = true; return op; }
            pendingLevel = name;
            pendingOp = op;
            return op;
        }

        static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var r in roots.ToArray())
                if (!r.assetFlag && !r.dontDestroy) DestroyNow(r);
            loadedLevelName = name;
            building = true;
            try { build(); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { building = false; }
            foreach (var c in components.ToArray()) RefreshComponent(c);
        }

        internal static void Reset()
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && Live(mb) && mb.awoken) Call(mb, "OnApplicationQuit");
            building = false;
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear();
            components.Clear();
            routines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            laterActions.Clear();
            touching.Clear();
            pendingLevel = null;
            pendingOp = null;
            time = 0;
            frameCount = 0;
            loadedLevelName = "";
            Input.Reset();
            PlayerPrefs.Invalidate();
            AndroidJavaObject.ResetActivity();
        }
    }

    // Host API: what the Player and the tests use to run the engine.
    public static class EngineHost
    {
        static string persistentDataPath;

        public static void RegisterScene(string name, Action build) { Engine.scenes[name] = build; }

        public static void LoadScene(string name) { Engine.RequestLoad(name, true); }

        public static void Step() { Engine.Step(); }

        public static string PersistentDataPath
        {
            get
            {
                // The persistent data path defaults to a folder under the system temp directory
                // and is created on every read, unlike Unity, which gives a per-application user
                // data folder.
                if (persistentDataPath == null) persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TalvoTo");
                System.IO.Directory.CreateDirectory(persistentDataPath);
                return persistentDataPath;
            }
            set { persistentDataPath = value; PlayerPrefs.Invalidate(); }
        }

        public static string ResourcesOverridePath { get; set; }

        public static bool Verbose { get; set; }

        public static List<GameObject> AllObjects() { return Engine.AllObjects(true); }

        public static GameObject NewPrefab(string name) { return new GameObject(name, true); }

        public static void PressKey(KeyCode k) { Input.Press(k); }

        public static Vector3 MousePosition { get { return Input.mousePosition; } set { Input.mousePositionValue = value; } }

        public static void Reset() { Engine.Reset(); }
    }
}
