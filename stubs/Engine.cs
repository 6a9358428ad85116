// Stand-in for Unity's player loop (the StandIn driver), coroutines, Time, Application, Debug, scenes, Resources,
// Screen, Cursor, Display and QualitySettings that only holds what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Drives the stand-in: scenes are built in code, frames are run one by one.</summary>
    public static class StandIn
    {
        const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6, OnApplicationQuit = 7;
        /// <summary>
        /// FixedUpdate, OnGUI and the physics and rendering callbacks are not in this list. Methods
        /// with those names on scripts therefore never run here, unlike in Unity.
        /// </summary>
        static readonly string[] MessageNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit" };

        sealed class Kind
        {
            public MethodInfo[] Messages = new MethodInfo[MessageNames.Length];
            public int Order;
        }

        static readonly Dictionary<Type, Kind> s_kinds = new Dictionary<Type, Kind>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static readonly List<Object> s_all = new List<Object>();            // game objects and components, creation order
        static readonly List<Coroutine> s_routines = new List<Coroutine>();
        static readonly List<Object> s_doomed = new List<Object>();
        static readonly List<AsyncOperation> s_loads = new List<AsyncOperation>();
        static string s_pending, s_scene = "";
        static bool s_inFrame, s_building, s_loading, s_initialised;
        static int s_frame;

        public static bool Quitting { get; private set; }
        public static event Action Resetting;
        public static event Action FrameStarting;
        public static event Action FrameEnded;

        public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

        public static void AddResource(string path, Object asset) => Resources.Items.Add(new KeyValuePair<string, Object>(path, asset));

        /// <summary>Every live object of the loaded scene(s) and DontDestroyOnLoad, inactive too, in creation order.</summary>
        public static T[] All<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in s_all)
                if (o is T t && !o._dead && !IsAsset(o)) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Marks root and its children as a prefab asset: outside the scene, no messages, not found by Find*.</summary>
        public static void MakeAsset(GameObject root)
        {
            root._asset = true;
            foreach (var c in root.GetComponentsInChildren<Component>(true)) c._lit = false;
        }

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, destroys, scene loads.</summary>
        public static void Frame(float seconds)
        {
            s_inFrame = true;
            s_frame++;
            Time.Advance(seconds);
            FrameStarting?.Invoke();

            for (bool any = true; any;)
            {
                any = false;
                foreach (var c in Ordered(-1))
                    if (c._lit && !c._started && !c._dead)
                    {
                        c._started = true;
                        if (Info(c.GetType()).Messages[Start] == null) continue;
                        any = true;   // a Start may enable more
                        if (Send(c, Start) is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
                    }
            }
            foreach (var c in Ordered(Update))
                if (c._lit && c._started && !c._dead) Send(c, Update);

            foreach (var co in s_routines.ToArray())
            {
                if (co._done) continue;
                if (!co._owner || !co._owner._go.activeInHierarchy) co._done = true;
                else if (co._frame < s_frame && Ready(co)) Step(co);
            }
            s_routines.RemoveAll(co => co._done);

            foreach (var c in Ordered(LateUpdate))
                if (c._lit && c._started && !c._dead) Send(c, LateUpdate);

            while (s_doomed.Count > 0)
            {
                var doomed = s_doomed.ToArray();
                s_doomed.Clear();
                foreach (var o in doomed) Kill(o);
            }
            s_all.RemoveAll(o => o._dead);
            LoadPending();
            foreach (var op in s_loads.ToArray())
            {
                if (op._frame >= s_frame) continue;
                // Progress jumps from 0 to 0.9 on the first frame after the request, unlike Unity,
                // where it rises as the scene really loads.
                op.progress = 0.9f;
                if (!op.allowSceneActivation) continue;
                s_loads.Remove(op);
                s_pending = op._scene;
                LoadPending();
                op.progress = 1f;
                op.isDone = true;
            }
            s_inFrame = false;
            FrameEnded?.Invoke();
        }

        /// <summary>Ends every object and all static state (time, scenes, quit flag), then raises Resetting.</summary>
        public static void Reset()
        {
            foreach (var o in s_all.ToArray())
                if (o is GameObject g && g._transform._parent is null) Kill(g);
            s_all.Clear();
            s_routines.Clear();
            s_doomed.Clear();
            s_loads.Clear();
            s_scenes.Clear();
            Resources.Items.Clear();
            s_pending = null;
            s_scene = "";
            s_inFrame = s_building = s_loading = s_initialised = Quitting = false;
            s_frame = 0;
            Time.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            QualitySettings.vSyncCount = 1;
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
            Resetting?.Invoke();
        }

        // ---- objects ----

        internal static void Register(Object o)
        {
            o._id = Object.NextId();
            s_all.Add(o);
        }

        static bool IsAsset(Object o)
        {
            var go = o as GameObject ?? (o as Component)?._go;
            for (var t = go?._transform; t is not null; t = t._parent)
                if (t._go._asset) return true;
            return false;
        }

        internal static bool Active(Object o)
            => o is GameObject g ? g.activeInHierarchy : !(o is Component c) || c._go.activeInHierarchy;

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (var o in s_all)
            {
                if (ReferenceEquals(o, go)) return i;
                if (o is GameObject g && !g._dead && g._transform._parent is null) i++;
            }
            return i;
        }

        internal static Component Add(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) && !(go._transform is RectTransform) ? RectTransform.Replace(go) : go._transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = go;
            go._components.Add(c);
            Register(c);
            Wake(c);
            return c;
        }

        /// <summary>The subtree of go became active (on) or inactive in the hierarchy.</summary>
        internal static void Activation(GameObject go, bool on)
        {
            foreach (var c in go._components.ToArray())
                if (on) Wake(c);
                else Sleep(c, true);
            foreach (var t in go._transform._children.ToArray())
                if (t._go._active) Activation(t._go, on);
        }

        /// <summary>Awake (once) and OnEnable, when the component is on an active object and may get messages.</summary>
        internal static void Wake(Component c)
        {
            var go = c._go;
            if (s_building || c._dead || !go.activeInHierarchy || IsAsset(go)) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Send(c, Awake);
            }
            if (!c._lit && c.Enabled && !c._dead && go.activeInHierarchy)
            {
                c._lit = true;
                Send(c, OnEnable);
            }
        }

        /// <summary>OnDisable if it had OnEnable; coroutines stop when the object is deactivated.</summary>
        internal static void Sleep(Component c, bool stopRoutines)
        {
            if (stopRoutines && c is MonoBehaviour mb) StopRoutines(mb, null);
            if (!c._lit) return;
            c._lit = false;
            Send(c, OnDisable);
        }

        internal static void Destroy(Object o)
        {
            if (s_inFrame) s_doomed.Add(o);
            else Kill(o);
        }

        // Destroys now: OnDisable, OnDestroy, then the object (and its children) equal null.
        static void Kill(Object o)
        {
            if (o is null || o._dead) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Activation(go, false);
                End(go);
                go._transform.Attach(null);
            }
            else if (o is Component c)
            {
                // Returns without a message here, unlike Unity, which logs an error when asked to
                // destroy a Transform. The Transform goes away only with its GameObject.
                if (c is Transform) return;
                Sleep(c, true);
                if (c._awoken) Send(c, OnDestroy);
                c._dead = true;
                c._go._components.Remove(c);
            }
            else o._dead = true;
        }

        static void End(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb) StopRoutines(mb, null);
                if (c._awoken) Send(c, OnDestroy);
                c._dead = true;
            }
            go._dead = true;
            foreach (var t in go._transform._children.ToArray()) End(t._go);
        }

        static Kind Info(Type type)
        {
            if (s_kinds.TryGetValue(type, out var k)) return k;
            k = new Kind();
            for (int i = 0; i < MessageNames.Length; i++)
                for (var t = type; t != null && k.Messages[i] == null; t = t.BaseType)
                    k.Messages[i] = t.GetMethod(MessageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            k.Order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return s_kinds[type] = k;
        }

        // Calls a message; an exception is logged, as Unity does, and the frame goes on.
        static object Send(Component c, int message)
        {
            var m = Info(c.GetType()).Messages[message];
            if (m == null) return null;
            try
            {
                return m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // Live components that have the message (-1: all not yet started), by [DefaultExecutionOrder], then creation.
        static Component[] Ordered(int message)
            => s_all.OfType<Component>()
                .Where(c => c._lit && !c._dead && (message < 0 ? !c._started : Info(c.GetType()).Messages[message] != null))
                .OrderBy(c => Info(c.GetType()).Order).ThenBy(c => c._id).ToArray();

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?._go;
            if (source is null)
            {
                var copy = original.Copy();
                copy._id = Object.NextId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = CopyTree(source, map);
            foreach (var c in map.Values.OfType<Component>().ToArray())
                if (!(c is Transform)) RemapFields(c, map);
            go.name = source.name + "(Clone)";
            if (parent is not null) go._transform.Attach(parent);
            if (place) go._transform.SetPositionAndRotation(position, rotation);
            if (go.activeInHierarchy) Activation(go, true);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = (GameObject)source.Copy();
            go._asset = go._keep = false;
            go._components = new List<Component>();
            Register(go);
            map[source] = go;
            foreach (var c in source._components)
            {
                if (c._dead) continue;
                var k = (Component)c.Copy();
                k._go = go;
                k._awoken = k._lit = k._started = false;
                go._components.Add(k);
                map[c] = k;
                Register(k);
                if (k is Transform t)
                {
                    go._transform = t;
                    t._parent = null;
                    t._children = new List<Transform>();
                }
            }
            foreach (var child in source._transform._children)
            {
                if (child._dead) continue;
                var copy = CopyTree(child._go, map);
                copy._transform._parent = go._transform;
                go._transform._children.Add(copy._transform);
            }
            return go;
        }

        static bool Own(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform);

        // Points fields at the copies of what they referred to in the original hierarchy; arrays, lists and
        // [Serializable] plain objects are copied too, as Unity's serialization does.
        static void RemapFields(object obj, Dictionary<object, object> map)
        {
            // Every instance field below the engine base classes is remapped, including private
            // fields without [SerializeField] and [NonSerialized] fields. Unity's Instantiate
            // carries only serialized fields.
            for (var t = obj.GetType(); !Own(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(obj), r = Remap(v, map);
                    if (!ReferenceEquals(v, r)) f.SetValue(obj, r);
                }
        }

        static readonly MethodInfo s_memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object Remap(object v, Dictionary<object, object> map)
        {
            // A null field stays null in the clone. Unity's serializer fills a null [Serializable]
            // class field with a new instance.
            if (v is null || v is string || v is Delegate || v.GetType().IsValueType) return v;
            // A plain object reached twice stays one shared copy here. Unity's serialization
            // without [SerializeReference] gives each field its own copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Object) return v;
            var type = v.GetType();
            if (v is Array a && a.Rank == 1)
            {
                var copy = (Array)a.Clone();
                map[v] = copy;
                if (!type.GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[v] = list;
                foreach (var e in (IList)v) list.Add(Remap(e, map));
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.Assembly.GetName().Name.StartsWith("System"))
            {
                var copy = s_memberwise.Invoke(v, null);
                map[v] = copy;
                RemapFields(copy, map);
                return copy;
            }
            return v;
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner._go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            s_routines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_routines)
                if (ReferenceEquals(co._owner, owner) && (routine == null || ReferenceEquals(co._root, routine))) co._done = true;
        }

        // Runs the routine to its next yield; a yielded IEnumerator runs nested at once.
        static void Step(Coroutine co)
        {
            co._frame = s_frame;
            while (!co._done)
            {
                var top = co._stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co._done = true;
                    return;
                }
                if (co._done) return;
                if (!more)
                {
                    co._stack.Pop();
                    if (co._stack.Count > 0) continue;
                    // Done: routines waiting for this one go on at once.
                    co._done = true;
                    foreach (var waiter in s_routines.ToArray())
                        if (!waiter._done && ReferenceEquals(waiter._wait, co)) Step(waiter);
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co._stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other && other._done) continue;
                co._wait = y;
                if (y is WaitForSeconds w) co._until = Time.time + w._seconds;
                return;
            }
        }

        static bool Ready(Coroutine co) => co._wait switch
        {
            WaitForSeconds _ => Time.time >= co._until,
            Coroutine other => other._done,
            AsyncOperation op => op.isDone,
            _ => true,
        };

        // ---- scenes ----

        internal static bool Request(string name)
        {
            if (!s_scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return false;
            }
            s_pending = name;
            if (!s_inFrame) LoadPending();
            return true;
        }

        internal static AsyncOperation RequestAsync(string name)
        {
            if (!s_scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation { _scene = name, _frame = s_frame };
            s_loads.Add(op);
            return op;
        }

        static void LoadPending()
        {
            if (s_loading) return;
            s_loading = true;
            try
            {
                while (s_pending != null)
                {
                    var name = s_pending;
                    s_pending = null;
                    Load(name);
                }
            }
            finally
            {
                s_loading = false;
            }
        }

        // Ends the old scene (but DontDestroyOnLoad and assets), builds the new one, then wakes it.
        static void Load(string name)
        {
            foreach (var o in s_all.ToArray())
                if (o is GameObject g && !g._dead && g._transform._parent is null && !g._keep && !g._asset) Kill(g);
            s_all.RemoveAll(o => o._dead);
            s_scene = name;
            s_building = true;
            try
            {
                s_scenes[name]();
            }
            finally
            {
                s_building = false;
            }
            // Awake and OnEnable are sent in creation order here, without [DefaultExecutionOrder].
            // Unity applies the execution order to these as well when a scene loads.
            foreach (var o in s_all.ToArray())
                if (o is Component c) Wake(c);
            if (s_initialised) return;
            s_initialised = true;
            RunInitialisers();
        }

        // [RuntimeInitializeOnLoadMethod(AfterSceneLoad)] static methods of the loaded assemblies, once.
        static void RunInitialisers()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                foreach (var n in entry.GetReferencedAssemblies())
                    try { Assembly.Load(n); } catch (Exception) { }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                string an = asm.GetName().Name;
                if (asm.IsDynamic || an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib") continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.AfterSceneLoad)
                        {
                            try { m.Invoke(null, null); }
                            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                        }
            }
        }

        internal static void Quit()
        {
            if (Quitting) return;
            foreach (var o in s_all.ToArray())
                if (o is Component c && !c._dead && c._awoken && !IsAsset(c)) Send(c, OnApplicationQuit);
            Quitting = true;
        }
    }

    public class YieldInstruction { }

    /// <summary>A running coroutine; yield it to wait for its end.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal float _until;
        internal int _frame;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _root = routine;
            _stack.Push(routine);
        }
    }

    /// <summary>Waits scaled time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    /// <summary>A wait whose keepWaiting is asked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Waits unscaled time (Time.realtimeSinceStartup).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1f;
                return false;
            }
        }
        public override void Reset() => _until = -1f;
    }

    /// <summary>A scene loading in the background; it activates at a frame's end once allowed.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string _scene;
        internal int _frame;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    /// <summary>Frame time; realtimeSinceStartup is the sum of the frames' lengths, not the wall clock.</summary>
    public static class Time
    {
        static double s_time, s_unscaled;
        public static float time => (float)s_time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)s_unscaled;
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)s_unscaled;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            // deltaTime has no upper limit here, unlike Unity, which caps it at
            // Time.maximumDeltaTime.
            deltaTime = seconds * timeScale;
            s_unscaled += seconds;
            s_time += deltaTime;
        }

        internal static void Clear()
        {
            s_time = s_unscaled = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub. Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>True when the program was started with -batchmode.</summary>
        public static bool isBatchMode => Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;
        /// <summary>
        /// This value is only stored. Async loads here take the same frames whatever it is, unlike
        /// Unity, where it sets how much time loading gets.
        /// </summary>
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>$ANTWORLD_DATA, else ~/.local/share/AntWorld; made when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("ANTWORLD_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "AntWorld");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>OnApplicationQuit to every script, then StandIn.Quitting.</summary>
        public static void Quit() => StandIn.Quit();
    }

    /// <summary>Writes to the console; warnings and errors are marked.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Error: " + exception);
    }

    /// <summary>Assets registered with StandIn.AddResource under a path such as "Music/Piece1".</summary>
    public static class Resources
    {
        internal static readonly List<KeyValuePair<string, Object>> Items = new List<KeyValuePair<string, Object>>();

        public static T Load<T>(string path) where T : Object
        {
            foreach (var p in Items) if (p.Key == path && p.Value is T t) return t;
            return null;
        }

        /// <summary>Everything of type T at the path or in the folder below it.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.TrimEnd('/') + "/";
            var list = new List<T>();
            foreach (var p in Items)
                if ((p.Key == path || folder == "/" || p.Key.StartsWith(folder, StringComparison.Ordinal)) && p.Value is T t) list.Add(t);
            return list.ToArray();
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>The stand-in's screen is always 1920 x 1080; the mode asked for is kept.</summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        // The player keeps the window's mode from run to run among its own preferences: here a file in the data folder.
        static string ModeFile => Path.Combine(Application.persistentDataPath, "screen-mode");
        public static FullScreenMode fullScreenMode
        {
            get => File.Exists(ModeFile) && Enum.TryParse(File.ReadAllText(ModeFile), out FullScreenMode mode) ? mode : FullScreenMode.FullScreenWindow;
            set => File.WriteAllText(ModeFile, value.ToString());
        }
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        /// <summary>
        /// Width and height are ignored, and Screen keeps reporting 1920 x 1080, unlike Unity,
        /// which changes the resolution.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => fullScreenMode = fullscreenMode;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// These values are only stored. Unity applies them to the system cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed at 1920 x 1080 here. Unity reports the real display's size.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        /// <summary>
        /// Fixed at Linear here. Unity reports the project's colour space setting.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Scenes are the ones registered with StandIn.RegisterScene.</summary>
    public static class SceneManager
    {
        /// <summary>Loads at the end of the current frame, or at once when no frame runs.</summary>
        public static void LoadScene(string sceneName) => StandIn.Request(sceneName);
        /// <summary>Null when the scene is not registered.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => StandIn.RequestAsync(sceneName);
    }
}
