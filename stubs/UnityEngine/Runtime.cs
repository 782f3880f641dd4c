// Stand-in for Unity's player loop (not Unity's code): lifecycle messages by reflection, coroutines,
// deferred destruction, Instantiate, trigger overlaps, scene loading, Time, and the host API
// (EngineHost, not Unity's) that drives it all one fixed-length frame at a time on one thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

[assembly: InternalsVisibleTo("Cardboard")]

namespace UnityEngine
{
    /// <summary>Not Unity's: the host program and tests drive the engine through this class.</summary>
    public static class EngineHost
    {
        /// <summary>Length of every frame, in unscaled seconds.</summary>
        public const float FrameTime = 1f / 30f;
        internal static event Action FrameEnded;

        public static void RegisterScene(int buildIndex, string name, Action build) => Engine.scenes[buildIndex] = (name, build);
        public static void RegisterPrefab(string name, Func<GameObject> build) => Engine.prefabBuilders[name] = build;
        /// <summary>Builds the scene of build index 0, as the player does on start.</summary>
        public static void LoadFirstScene() => Run(() => Engine.LoadNow(0));
        /// <summary>Runs one frame; Task continuations queued on the loop run before it returns.</summary>
        public static void Frame() => Run(Engine.FrameBody);
        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
        /// <summary>Runs as many frames as cover s unscaled seconds.</summary>
        public static void RunSeconds(float s) => Frames(Mathf.CeilToInt(s / FrameTime - 1e-4f));
        /// <summary>Runs a between frames on the loop's thread and scheduler (a host's click, say).</summary>
        public static void Run(Action a)
        {
            Engine.loopThread = Thread.CurrentThread;
            var t = Task.Factory.StartNew(a, CancellationToken.None, TaskCreationOptions.None, Engine.scheduler);
            Engine.scheduler.Drain();
            if (t.IsFaulted) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(t.Exception.InnerException).Throw();
        }
        /// <summary>True once the game called Application.Quit.</summary>
        public static bool HasQuit => Application.quit;
        internal static void EndFrame() { Input.EndFrame(); FrameEnded?.Invoke(); }
    }

    sealed class LoopScheduler : TaskScheduler
    {
        readonly Queue<Task> queue = new Queue<Task>();
        public override int MaximumConcurrencyLevel => 1;
        protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
        protected override bool TryExecuteTaskInline(Task task, bool wasQueued) => Thread.CurrentThread == Engine.loopThread && TryExecuteTask(task);
        protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
        internal void Drain()
        {
            while (true)
            {
                Task t;
                lock (queue) { if (queue.Count == 0) return; t = queue.Dequeue(); }
                TryExecuteTask(t);
            }
        }
    }

    public static class Time
    {
        static float levelLoad;
        public static float time { get; private set; }
        static float unscaledTime;
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Unity's smoothDeltaTime is a smoothed average of recent frame times, but this stub
        /// returns deltaTime as it is.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        /// <summary>Frames are simulated, so this is the unscaled frame clock.</summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoad;
        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame has the same length here: deltaTime is always FrameTime times timeScale
            // (1/30 s at scale 1). Unity measures the real time the last frame took, so its
            // deltaTime varies.
            deltaTime = EngineHost.FrameTime * timeScale;
            time += deltaTime; unscaledTime += EngineHost.FrameTime;
        }
        internal static void LevelLoaded() => levelLoad = time;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float due;
        internal int frame;
        internal bool done;
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Unity's progress climbs from 0 while the load runs and stops at 0.9 while activation is
        /// held back. This stub reports 0.9 from the moment of the request until the load
        /// completes, then 1.
        /// </summary>
        public float progress => isDone ? 1 : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() => isDone = true;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        internal static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly List<MonoBehaviour> liveList = new List<MonoBehaviour>(), startQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();
        static List<GameObject> created;
        static int suspend;
        static (int index, AsyncOperation op)? pendingLoad;
        internal static int activeScene = -1;
        internal static LoopScheduler scheduler = new LoopScheduler();
        internal static Thread loopThread;

        // ---- objects and lifecycle ----
        internal static void Register(GameObject go) { objects.Add(go); created?.Add(go); }
        internal static void Attach(GameObject go, Component c) { c.go = go; go.comps.Add(c); }

        internal static void Sync(GameObject go)
        {
            if (suspend > 0 || go.asset || go.destroyed) return;
            foreach (var c in go.comps.ToArray()) if (c is MonoBehaviour mb) Sync(mb);
            foreach (var ch in go.tr.children.ToArray()) Sync(ch.gameObject);
        }
        internal static void Sync(Component c)
        {
            if (!(c is MonoBehaviour mb) || suspend > 0 || mb.destroyed || mb.go.asset) return;
            bool act = mb.go.activeInHierarchy;
            if (act && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); act = mb.go.activeInHierarchy && !mb.destroyed; }
            bool want = act && mb._enabled && !mb.destroyed;
            if (want && !mb.live)
            {
                mb.live = true; liveList.Add(mb);
                Call(mb, "OnEnable");
                if (!mb.started && !startQueue.Contains(mb)) startQueue.Add(mb);
            }
            else if (!want && mb.live) { mb.live = false; liveList.Remove(mb); Call(mb, "OnDisable"); }
            if (!act) StopCoroutines(mb, co => true);
        }
        internal static void Awaken(ScriptableObject so) { Call(so, "Awake"); Call(so, "OnEnable"); }

        internal static MethodInfo Message(Type t, string name)
        {
            lock (messages)
            {
                if (messages.TryGetValue((t, name), out var m)) return m;
                for (var x = t; m == null && x != null && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject); x = x.BaseType)
                    m = x.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                return messages[(t, name)] = m;
            }
        }
        static object Call(Object target, string name) { var m = Message(target.GetType(), name); return m == null ? null : Invoke(target, m, null); }

        /// <summary>A method taking the value (or, failing that, nothing), private ones included.</summary>
        internal static MethodInfo FindMethod(Type t, string name, object arg)
        {
            var key = (t, name, arg?.GetType());
            lock (found) return found.TryGetValue(key, out var m) ? m : found[key] = Lookup(t, name, arg);
        }
        static readonly Dictionary<(Type, string, Type), MethodInfo> found = new Dictionary<(Type, string, Type), MethodInfo>();
        static MethodInfo Lookup(Type t, string name, object arg)
        {
            MethodInfo none = null, withNull = null;
            for (var x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
                foreach (var m in x.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != name) continue;
                    var p = m.GetParameters();
                    if (p.Length == 0) none ??= m;
                    else if (p.Length == 1 && arg != null && p[0].ParameterType.IsInstanceOfType(arg)) return m;
                    else if (p.Length == 1 && arg == null && !p[0].ParameterType.IsValueType) withNull ??= m;
                }
            return none ?? withNull;
        }
        /// <summary>Exceptions are logged, as Unity does, and the loop goes on.</summary>
        internal static object Invoke(object target, MethodInfo m, object arg)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
        internal static bool Send(GameObject go, string name, object arg)
        {
            bool any = false;
            foreach (var c in go.comps.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                var m = FindMethod(c.GetType(), name, arg);
                if (m != null) { any = true; Invoke(c, m, arg); }
            }
            return any;
        }

        // ---- destruction ----
        internal static void Destroy(Object o, float t)
        {
            if (!o) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            pendingDestroy.Add((o, Time.time + t));
        }
        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case Transform _: Debug.LogError("Destroying the transform component is not permitted."); return;
                case GameObject go:
                    go.tr._parent?.children.Remove(go.tr);
                    go.tr._parent = null;
                    Kill(go);
                    return;
                case Component c:
                    Dying(c);
                    c.go.comps.Remove(c);
                    c.destroyed = true;
                    return;
                default: o.destroyed = true; return;
            }
        }
        static void Dying(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            StopCoroutines(mb, co => true);
            startQueue.Remove(mb);
            if (mb.live) { mb.live = false; liveList.Remove(mb); Call(mb, "OnDisable"); }
            if (mb.awoken) { mb.awoken = false; Call(mb, "OnDestroy"); }
        }
        static void Kill(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) Dying(c);
            foreach (var ch in go.tr.children.ToArray()) Kill(ch.gameObject);
            foreach (var c in go.comps) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object orig, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if ((object)orig == null || orig.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(orig is GameObject) && !(orig is Component))
            {
                Object copy = orig is Material mat ? new Material(mat) : (Object)Activator.CreateInstance(orig.GetType(), true);
                map[orig] = copy;
                if (!(orig is Material)) CopyFields(orig, copy, map, typeof(Object));
                copy.name = orig.name + "(Clone)";
                if (copy is ScriptableObject so) Awaken(so);
                return copy;
            }
            GameObject src = orig as GameObject ?? ((Component)orig).gameObject, root;
            suspend++;
            try
            {
                root = CloneTree(src, map);
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map, typeof(Component));
                root.name = src.name + "(Clone)";
                if ((worldStays || parent == null) && src.tr.parent != null)
                {
                    root.tr.localPosition = src.tr.position; root.tr.localRotation = src.tr.rotation; root.tr.localScale = src.tr.lossyScale;
                }
                if (parent != null) root.tr.SetParent(parent, worldStays);
                if (pos.HasValue) root.tr.position = pos.Value;
                if (rot.HasValue) root.tr.rotation = rot.Value;
            }
            finally { suspend--; }
            Sync(root);
            return (Object)map[orig];
        }
        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g.active = src.active;
            map[src] = g; map[src.tr] = g.tr;
            g.tr.localPosition = src.tr.localPosition; g.tr.localRotation = src.tr.localRotation; g.tr.localScale = src.tr.localScale;
            foreach (var c in src.comps)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(g, n);
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                map[c] = n;
            }
            foreach (var ch in src.tr.children)
            {
                var cg = CloneTree(ch.gameObject, map);
                cg.tr._parent = g.tr; g.tr.children.Add(cg.tr);
            }
            return g;
        }
        /// <summary>Unity serializes public and [SerializeField] fields of serializable types: those are
        /// copied (deeply, references into the copied hierarchy remapped); the engine's own types copy all state.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, Type stop)
        {
            for (var t = src.GetType(); t != null && t != stop && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (f.IsInitOnly && !engine)) continue;
                    if (!engine && (!(f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), false)) || !JsonUtility.Serializable(f.FieldType))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
        }
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (!t.IsValueType && map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length); map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t); map[v] = nl;
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            if (t.Namespace == "System.Collections.Generic") return map[v] = Activator.CreateInstance(t, v);
            if (!t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate) return v;
            object n = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            if (!t.IsValueType) map[v] = n;
            CopyFields(v, n, map, typeof(object));
            return n;
        }

        // ---- prefabs and scenes ----
        /// <summary>Objects made while building are held back from Awake until the build is over.</summary>
        static List<GameObject> Build(Action build)
        {
            var outer = created; created = new List<GameObject>(); suspend++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { suspend--; }
            var list = created; created = outer;
            return list;
        }
        internal static GameObject Prefab(string name)
        {
            if (prefabs.TryGetValue(name, out var p)) return p;
            if (!prefabBuilders.TryGetValue(name, out var f)) return null;
            GameObject root = null;
            foreach (var go in Build(() => root = f())) { go.asset = true; objects.Remove(go); }
            if (root == null) return null;
            return prefabs[name] = root;
        }
        internal static AsyncOperation RequestLoad(int index)
        {
            if (!scenes.ContainsKey(index))
            {
                Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            pendingLoad = (index, op);
            return op;
        }
        internal static void LoadNow(int index)
        {
            if (!scenes.TryGetValue(index, out var s)) { Debug.LogError("No scene registered at build index " + index); return; }
            foreach (var go in objects.ToArray()) if (go.tr.parent == null) DestroyNow(go);
            pendingDestroy.RemoveAll(p => !p.obj);
            activeScene = index;
            Time.LevelLoaded();
            Console.WriteLine("[EngineHost] Loading scene " + index + " '" + s.name + "'");
            // Scene objects wake in the order they were built.
            foreach (var go in Build(s.build)) foreach (var c in go.comps.ToArray()) Sync(c);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator e, string name)
        {
            if (e == null) return null;
            if (!mb.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!"); return null; }
            var co = new Coroutine { owner = mb, methodName = name };
            co.stack.Push(e);
            coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.ToArray()) if (co.owner == (object)mb && which(co)) { co.done = true; coroutines.Remove(co); }
        }
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
                if (!more)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner && !(y is CustomYieldInstruction)) { co.stack.Push(inner); continue; }
                co.wait = y; co.frame = Time.frameCount;
                if (y is WaitForSeconds w) co.due = Time.time + w.seconds;
                return;
            }
        }
        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= co.frame) return false;
            return co.wait switch
            {
                WaitForSeconds _ => Time.time >= co.due,
                AsyncOperation op => op.isDone,
                Coroutine c => c.done,
                CustomYieldInstruction c => !c.keepWaiting,
                _ => true
            };
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.owner && Ready(co, endOfFrame)) Step(co);
        }

        // ---- the frame ----
        internal static void FrameBody()
        {
            Time.BeginFrame();
            while (startQueue.Count > 0)
            {
                var batch = startQueue.ToArray(); startQueue.Clear();
                foreach (var mb in batch)
                    if (mb.live && !mb.started && !mb.destroyed)
                    {
                        mb.started = true;
                        if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, "Start");
                    }
            }
            // FixedUpdate runs exactly once per frame here, just before Update, with
            // Time.deltaTime still equal to the frame's delta. Unity runs FixedUpdate on its own
            // fixed timestep, so a frame can see zero, one or several calls, and there
            // Time.deltaTime gives fixedDeltaTime.
            Each("FixedUpdate");
            Each("Update");
            RunCoroutines(false);
            // OnAnimatorIK is called once a frame with layer index 0 for each started behaviour on
            // an object whose Animator is active and enabled. Unity calls it during animation
            // evaluation, once for each layer that has IK Pass turned on, and not at all if no
            // layer has it.
            foreach (var mb in liveList.ToArray())
                if (mb.live && mb.started && mb.GetComponent<Animator>() is Animator an && an.isActiveAndEnabled && FindMethod(mb.GetType(), "OnAnimatorIK", 0) is MethodInfo ik) Invoke(mb, ik, 0);
            Each("LateUpdate");
            RunCoroutines(true);
            foreach (var p in pendingDestroy.ToArray())
                if (p.due <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.obj); }
            if (pendingLoad.HasValue && pendingLoad.Value.op.allowSceneActivation) { var (index, op) = pendingLoad.Value; pendingLoad = null; LoadNow(index); op.Complete(); }
            Triggers();
            EngineHost.EndFrame();
        }
        static void Each(string message)
        {
            foreach (var mb in liveList.ToArray())
                if (mb.live && mb.started && !mb.destroyed && Message(mb.GetType(), message) is MethodInfo m) Invoke(mb, m, null);
        }
        /// <summary>OnTriggerEnter/Exit go to both objects when a collider's box starts/stops overlapping a trigger's.</summary>
        static void Triggers()
        {
            var cols = new List<(Collider c, Bounds b)>();
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy) foreach (var c in go.comps) if (c is Collider col && col.enabled) cols.Add((col, default));
            if (overlaps.Count == 0 && !cols.Any(p => p.c.isTrigger)) return;
            for (int i = 0; i < cols.Count; i++) cols[i] = (cols[i].c, cols[i].c.bounds);
            var now = new HashSet<(Collider, Collider)>();
            foreach (var (t, tb) in cols)
            {
                if (!t.isTrigger) continue;
                foreach (var (o, ob) in cols)
                    if (o.go != t.go && !(o.isTrigger && o.GetInstanceID() < t.GetInstanceID()) && tb.Intersects(ob)) now.Add((t, o));
            }
            foreach (var (t, o) in now) if (!overlaps.Contains((t, o)) && t && o) { Send(t.go, "OnTriggerEnter", o); if (o) Send(o.go, "OnTriggerEnter", t); }
            foreach (var (t, o) in overlaps) if (!now.Contains((t, o)) && t && o) { Send(t.go, "OnTriggerExit", o); if (o) Send(o.go, "OnTriggerExit", t); }
            overlaps = now;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal bool valid;
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
        public bool IsValid() => valid;
    }

    /// <summary>Scenes by build index, built by the host's registered builders; loading replaces
    /// every object at the end of the frame.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene
        {
            valid = true,
            buildIndex = Engine.activeScene,
            name = Engine.scenes.TryGetValue(Engine.activeScene, out var s) ? s.name : ""
        };
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
        /// <summary>
        /// Unity's async load runs over several frames. Here the load is queued like LoadScene and
        /// done entirely at the end of the current frame, unless allowSceneActivation is false.
        /// Once done, op.isDone becomes true.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
    }
}
