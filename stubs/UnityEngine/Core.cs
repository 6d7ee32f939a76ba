// Stand-in for Unity's engine core: objects, components, the script lifecycle, coroutines, the frame
// loop, time, input, the application and scene loading. No engine is rebuilt: `Engine` is the small
// loop that the host drives one frame (1/60 s) at a time, calling the scripts' messages as Unity would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model and player loop on one thread, with no rendering or physics.
    /// Each frame advances time by a fixed 1/60 s scaled by Time.timeScale. The only messages the
    /// loop sends on its own are Awake, OnEnable, Start, Update, OnDisable and OnDestroy, so
    /// FixedUpdate, LateUpdate, OnApplicationPause and Unity's other callbacks are never called.
    /// Instantiate copies objects field by field rather than through Unity's serialization, and the
    /// screen size, identifier and version are fixed values.
    /// </summary>
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        internal Object CloneShallow() => (Object)MemberwiseClone();

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Returns the bare name; Unity's Object.ToString appends the type in parentheses, as in
        /// "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.Instantiate(original, null, position, rotation);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Engine.destroyQueue.Add(obj);
        }

        /// <summary>Keeps the whole object of a component (or the object itself) across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // Marks the topmost ancestor as kept, so calling this on a child keeps its whole
            // hierarchy; Unity's DontDestroyOnLoad works only on root objects and warns when given
            // a child instead.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.root.gameObject.keep = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool keep, isPrefab, pending;
        bool _activeSelf = true;

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject(string name)
        {
            this.name = name;
            isPrefab = Engine.prefabDepth > 0;
            pending = Engine.building > 0;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (!isPrefab) Engine.objects.Add(this);
        }

        public GameObject() : this("New Game Object") { }

        internal bool dormant => isPrefab || pending;
        internal Transform root => transform.parent ? transform.parent.gameObject.root : transform;

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var tree = Tree().Select(go => (go, was: go.activeInHierarchy)).ToList();
            _activeSelf = value;
            if (dormant) return;
            foreach (var (go, was) in tree)
            {
                if (go.destroyed || go.activeInHierarchy == was) continue;
                if (was) Engine.Deactivate(go); else Engine.Activate(go);
            }
        }

        /// <summary>This object and every descendant, parents first.</summary>
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var go in child.gameObject.Tree()) yield return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.type) is null) AddComponent(req.type);
            }
            if (typeof(Transform).IsAssignableFrom(type)) return transform.ReplaceBy(type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (!dormant && activeInHierarchy && c is Behaviour b) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.components).Where(c => !c.destroyed).OfType<T>().ToArray();

        /// <summary>Calls the named method, private or public, on every script of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A message that no script declares is passed over silently here, while Unity's
            // SendMessage by default logs an error when nothing receives it.
            foreach (var c in components.OfType<Behaviour>().ToList())
            {
                Engine.Send(c, methodName, value);
            }
        }

        /// <summary>The first active object of that name in the scene, or null.</summary>
        public static GameObject Find(string name) =>
            Engine.objects.FirstOrDefault(go => !go.destroyed && go.name == name && go.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken, started, live;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject.dormant || !gameObject.activeInHierarchy) return;
                if (value) Engine.Wake(this); else Engine.Disable(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this && c.root == routine)) co.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this)) co.done = true;
        }

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var (pos, rot, scale) = (position, rotation, lossyScale);
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            var parentScale = newParent ? newParent.lossyScale : Vector3.one;
            localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
        }

        public Vector3 position
        {
            get => _parent ? _parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = _parent ? _parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => _parent ? _parent.rotation * localRotation : localRotation;
            set => localRotation = _parent ? Quaternion.Inverse(_parent.rotation) * value : value;
        }

        public Vector3 lossyScale => _parent ? Vector3.Scale(_parent.lossyScale, localScale) : localScale;

        /// <summary>
        /// Scales, then rotates by the world rotation, then adds the position. This matches Unity's
        /// full matrix only when no ancestor combines a rotation with a non-uniform scale;
        /// lossyScale here likewise ignores rotation.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = Quaternion.Inverse(rotation) * (point - position);
            var s = lossyScale;
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>Puts a transform of a derived type (a UI object's RectTransform) in this one's place.</summary>
        internal Transform ReplaceBy(Type type)
        {
            if (GetType() == type) return this;
            var t = (Transform)Activator.CreateInstance(type, true);
            (t.gameObject, t.localPosition, t.localRotation, t.localScale) = (gameObject, localPosition, localRotation, localScale);
            (t._parent, t.children) = (_parent, children);
            if (_parent) _parent.children[_parent.children.IndexOf(this)] = t;
            foreach (var child in children) child._parent = t;
            gameObject.components[gameObject.components.IndexOf(this)] = t;
            gameObject.transform = t;
            return t;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal double resumeAt;
        internal int yieldedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }
    }

    /// <summary>Waits the given seconds of scaled game time; one instance may be yielded again and again.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 before the load and 1 after it; Unity's progress climbs during the load and stops
        /// at 0.9 while activation is held back.
        /// </summary>
        public float progress => isDone ? 1 : 0;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)Engine.time;
        public static float timeScale { get; set; } = 1;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None, Escape }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>The touch and keys of this frame, set by the host.</summary>
    public static class Input
    {
        static Touch? _touch;
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        /// <summary>
        /// One touch at most, so touchCount is 0 or 1; Unity reports every finger on the screen.
        /// </summary>
        public static int touchCount => _touch.HasValue ? 1 : 0;

        public static Touch GetTouch(int index)
        {
            if (index != 0 || !_touch.HasValue) throw new ArgumentException("Index out of bounds.");
            return _touch.Value;
        }

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);

        public static void SetTouch(Vector2 position, TouchPhase phase) => _touch = new Touch { position = position, phase = phase };
        public static void PressKey(KeyCode key) => _keysDown.Add(key);

        /// <summary>A touch that began or moved rests after one frame; an ended one goes away.</summary>
        internal static void EndFrame()
        {
            _keysDown.Clear();
            if (!_touch.HasValue) return;
            var touch = _touch.Value;
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) _touch = null;
            else _touch = new Touch { position = touch.position, phase = TouchPhase.Stationary };
        }

        internal static void Reset()
        {
            _touch = null;
            _keysDown.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size in pixels, whatever the display; Unity reports the real screen or
        /// window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static partial class Application
    {
        /// <summary>PERSISTENT_DATA_PATH, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity gives each application a platform-chosen folder. Here the
                // PERSISTENT_DATA_PATH variable or ~/.game-data is used instead and created on
                // every read, so without the variable all runs under one user share one folder.
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The host switches it with its offline and online commands.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Fixed values; Unity returns the bundle identifier and version from the player settings.
        /// </summary>
        public static string identifier => "com.example.game";
        public static string version => "1.0";
        /// <summary>
        /// Stored only: Engine.Frame always advances 1/60 s per frame, whatever this is set to.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Debug.Log("[Application] Quit");
            // Unity's Quit closes the player and is ignored in the Editor. Here it only raises a
            // flag, so the call returns and everything after it still runs.
            Engine.QuitRequested = true;
        }
    }

    public static class Debug
    {
        /// <summary>Every line logged, for whoever listens (the tests).</summary>
        public static event Action<string> Logged;

        public static void Log(object message)
        {
            var line = message?.ToString() ?? "Null";
            Console.Out.WriteLine(line);
            Logged?.Invoke(line);
        }

        /// <summary>
        /// Warnings and errors go to the same console line as plain logs, and errors are marked
        /// only by an "Error: " prefix, while Unity tags each with its LogType. Only LogException
        /// adds to Engine.Errors, so a LogError is not counted there.
        /// </summary>
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log("Error: " + message);

        public static void LogException(Exception exception)
        {
            Engine.Errors.Add(exception);
            Log($"Exception: {exception}");
        }
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>The game imports this namespace; a renamed field's old name is all it holds.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAs : Attribute
    {
        public FormerlySerializedAs(string oldName) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };

        /// <summary>The load happens at the start of the next frame; the operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.pendingLoads.Add((sceneBuildIndex, op));
            return op;
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// The engine's loop, driven by the host: scenes registered by build index, one frame at a time.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<(int index, AsyncOperation op)> pendingLoads = new List<(int, AsyncOperation)>();
        static readonly Dictionary<int, Action> _scenes = new Dictionary<int, Action>();
        static readonly List<(double at, Action action)> _timers = new List<(double, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int activeScene = -1, building, prefabDepth, frame;
        internal static double time;

        /// <summary>Set by Application.Quit; the host stops.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Exceptions thrown by scripts and coroutines (logged and passed over, as Unity does).</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>The live scene objects, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        public static void RegisterScene(int index, Action build) => _scenes[index] = build;

        /// <summary>Destroys every object not kept, then builds the scene; its scripts wake once it is whole.</summary>
        public static void LoadScene(int index)
        {
            foreach (var go in objects.Where(o => o.transform.parent is null && !o.keep).ToList()) DestroyNow(go);
            activeScene = index;
            var first = objects.Count;
            building++;
            try { _scenes[index](); }
            finally { building--; }
            var built = objects.Skip(first).ToList();
            foreach (var go in built) go.pending = false;
            foreach (var go in built.Where(go => !go.destroyed && go.activeInHierarchy)) Activate(go);
        }

        /// <summary>Objects created inside the scope are prefabs: out of the frame loop until instantiated.</summary>
        public static IDisposable PrefabScope()
        {
            prefabDepth++;
            return new Scope(() => prefabDepth--);
        }

        /// <summary>Runs the action once that many seconds of game time have passed.</summary>
        public static void After(float seconds, Action action) => _timers.Add((time + seconds - 1e-4, action));

        /// <summary>One frame: time, scene loads, timers, Start, Update, coroutines, destroys, input.</summary>
        public static void Frame()
        {
            frame++;
            // A fixed step per frame: deltaTime is always 1/60 s times timeScale, unlike Unity,
            // where it follows the real time the frame took. For example, timeScale 2 gives 1/30
            // s, and timeScale 0 gives 0.
            Time.deltaTime = FrameTime * Time.timeScale;
            time += Time.deltaTime;
            foreach (var (index, op) in pendingLoads.ToList())
            {
                pendingLoads.RemoveAt(0);
                LoadScene(index);
                op.isDone = true;
            }
            foreach (var timer in _timers.Where(t => t.at <= time).ToList())
            {
                _timers.Remove(timer);
                Guard(timer.action);
            }
            var scripts = objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<Behaviour>().ToList();
            foreach (var b in scripts.Where(b => b.live && !b.started).ToList())
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in scripts.Where(b => b.live && b.started)) Send(b, "Update");
            foreach (var co in coroutines.ToList())
            {
                if (!co.done && Ready(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            Input.EndFrame();
        }

        /// <summary>Forgets every object (each now counts as destroyed), scene, timer and input: a clean engine for the next test.</summary>
        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingLoads.Clear();
            _scenes.Clear();
            _timers.Clear();
            Errors.Clear();
            Input.Reset();
            AdStubs.Reset();
            GooglePlayGames.PlayGamesPlatform.ResetStub();
            MNPopup.Current = null;
            (activeScene, building, prefabDepth, frame, time) = (-1, 0, 0, 0, 0);
            Time.timeScale = 1;
            QuitRequested = false;
        }

        internal static void Activate(GameObject go)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList())
            {
                if (!go.activeInHierarchy || go.destroyed) return;
                if (b.enabled && !b.destroyed) Wake(b);
            }
        }

        /// <summary>Awake once, then OnEnable.</summary>
        internal static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.live || !b.enabled || b.destroyed || !b.gameObject.activeInHierarchy) return;
            b.live = true;
            Send(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Send(b, "OnDisable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList()) Disable(b);
            foreach (var co in coroutines.Where(c => c.owner.gameObject == go)) co.done = true;
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                objects.Remove(go);
                go.transform._parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    foreach (var co in coroutines.Where(co => co.owner == b)) co.done = true;
                }
                c.destroyed = true;
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static bool Ready(Coroutine co)
        {
            if (co.yieldedFrame >= frame) return false;
            switch (co.waitingOn)
            {
                case WaitForSeconds _: return time >= co.resumeAt;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested, at once.</summary>
        internal static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = top.Current;
                co.yieldedFrame = frame;
                if (top.Current is WaitForSeconds wait) co.resumeAt = time + wait.seconds - 1e-4;
                return;
            }
        }

        /// <summary>Calls a script's message by name, private or public, overrides honoured.</summary>
        internal static void Send(Behaviour target, string message, object arg = null)
        {
            var type = target.GetType();
            if (!_methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                }
                _methods[(type, message)] = method;
            }
            if (method == null) return;
            var args = method.GetParameters().Length == 1 ? new[] { arg } : null;
            Guard(() =>
            {
                var result = method.Invoke(target, args);
                // Any message method that returns an IEnumerator is started as a coroutine, Update
                // included, although Unity refuses to run Update as a coroutine and reports an
                // error instead; for Start, both behave alike.
                if (result is IEnumerator routine && target is MonoBehaviour mono) mono.StartCoroutine(routine);
            });
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        sealed class Scope : IDisposable
        {
            readonly Action _end;
            public Scope(Action end) { _end = end; }
            public void Dispose() => _end();
        }
    }

    /// <summary>Instantiate: a copy of a whole hierarchy, references inside it pointed at the copies.</summary>
    static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            // An Object that is neither a GameObject nor a Component is copied shallowly, so its
            // fields share what the original refers to; Unity's Instantiate copies it through
            // serialization, which gives its serialized plain fields their own copies.
            if (source is null) return (T)original.CloneShallow();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(source, map);
            foreach (var copy in map.Values.ToList()) RemapFields(copy, map);
            root.name = source.name + "(Clone)";
            root.transform._parent = null;
            if (parent) root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            var tree = root.Tree().ToList();
            foreach (var go in tree)
            {
                (go.isPrefab, go.keep, go.pending) = (false, false, Engine.building > 0);
                Engine.objects.Add(go);
            }
            if (!root.dormant)
            {
                foreach (var go in tree.Where(go => go.activeInHierarchy)) Engine.Activate(go);
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = (GameObject)source.CloneShallow();
            map[source] = go;
            go.components = new List<Component>();
            foreach (var c in source.components)
            {
                // MemberwiseClone carries over every field, private and unserialized ones
                // included, and Remap then also rebinds delegates and copies generic lists.
                // Unity's Instantiate copies only serialized fields, so in Unity a private field
                // without SerializeField starts from its initializer in the copy, not from the
                // original's value.
                var copy = (Component)c.CloneShallow();
                copy.gameObject = go;
                if (copy is Behaviour b) (b.awoken, b.started, b.live) = (false, false, false);
                map[c] = copy;
                go.components.Add(copy);
            }
            go.transform = (Transform)map[source.transform];
            foreach (var child in source.transform.children) CloneTree(child.gameObject, map);
            return go;
        }

        static void RemapFields(object target, Dictionary<object, object> map)
        {
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.FieldType.IsValueType && f.FieldType != typeof(string)) f.SetValue(target, Remap(f.GetValue(target), map));
                }
            }
        }

        /// <summary>Objects in the copied hierarchy become their copies; lists, arrays and serializable values are copied.</summary>
        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value is null) return null;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            switch (value)
            {
                case Object _:
                case string _:
                case Type _:
                    return value;
                case Delegate d:
                    var parts = d.GetInvocationList()
                        .Select(p => p.Target != null && map.TryGetValue(p.Target, out var target) ? Delegate.CreateDelegate(p.GetType(), target, p.Method) : p);
                    return Delegate.Combine(parts.ToArray());
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(Remap(arrayCopy.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(Remap(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            if ((type.Attributes & TypeAttributes.Serializable) == 0 && type.Assembly != typeof(Object).Assembly) return value;
            var copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            map[value] = copy;
            RemapFields(copy, map);
            return copy;
        }
    }
}
