// Stand-in for the Unity engine: the running scene and its frame loop, and the host's part that
// the example and the tests drive it with (scene builder, frames, input, prefabs, inspector fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static double now;
        internal static string sceneName = "", pendingScene;
        static bool building;

        /// <summary>Builds the scene of the given name, as the editor's saved scene would.</summary>
        public static Action<string> Builder { get; set; }

        /// <summary>Ends the running scene and builds the named one; its objects wake on the next frame.</summary>
        public static void Load(string name)
        {
            foreach (GameObject go in scene.ToList()) Kill(go);
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            Physics2D.Clear();
            sceneName = name;
            pendingScene = null;
            building = true;
            Builder?.Invoke(name);
        }

        public static void Step(int frames = 1, float deltaTime = 1f / 60)
        {
            for (int i = 0; i < frames; i++) Frame(deltaTime);
        }

        public static void Hold(params KeyCode[] keys)
        {
            Input.held.Clear();
            Input.held.UnionWith(keys);
        }

        /// <summary>The key goes down on the next frame.</summary>
        public static void Press(KeyCode key) => Input.down.Add(key);

        public static void Mouse(float x, float y) => Input.mousePosition = new Vector3(x, y);

        /// <summary>Takes the object and its children out of the scene, to be instantiated later.</summary>
        public static GameObject Prefab(GameObject go)
        {
            scene.Remove(go);
            foreach (Transform child in go.transform.children) Prefab(child.gameObject);
            return go;
        }

        /// <summary>Sets a field, private or not, as the editor's inspector does.</summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, Members) is FieldInfo f)
                {
                    f.SetValue(target, value);
                    return;
                }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static void Frame(float dt)
        {
            if (building)
            {
                building = false;
                foreach (GameObject go in scene.Where(go => go.transform.parent is null).ToList()) Wake(go);
            }
            now += dt;
            // Unlike Unity, which keeps fixedDeltaTime at its own step and may run FixedUpdate
            // zero or several times a frame, here FixedUpdate runs exactly once per frame with
            // fixedDeltaTime equal to dt.
            Time.deltaTime = Time.fixedDeltaTime = Time.unscaledDeltaTime = dt;
            Time.time = (float)now;
            Time.frameCount++;

            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && Receives(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            Broadcast("FixedUpdate");
            Physics2D.Simulate(dt);
            Broadcast("Update");
            foreach (Coroutine c in coroutines.ToList())
                if (coroutines.Contains(c) && c.frame < Time.frameCount && now >= c.resumeAt) Advance(c);
            foreach (var call in invokes.Where(call => call.at <= now).ToList())
            {
                invokes.Remove(call);
                if (call.owner != null) Send(call.owner, call.method);
            }
            Broadcast("LateUpdate");

            foreach (var d in destroys.Where(d => d.at <= now).ToList())
            {
                destroys.Remove(d);
                Kill(d.obj);
            }
            Input.down.Clear();
            if (pendingScene != null) Load(pendingScene);
        }

        internal static IEnumerable<GameObject> Active() => scene.Where(go => go.activeInHierarchy).ToList();

        static List<MonoBehaviour> Behaviours() => Active().SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();

        static bool Receives(MonoBehaviour b) => !b.destroyed && b.enabled && b.awoken && b.gameObject.activeInHierarchy;

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && Receives(b)) Send(b, message);
        }

        internal static void Trigger(string message, Collider2D a, Collider2D b)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                foreach (MonoBehaviour m in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                    if (Receives(m)) Send(m, message, other);
        }

        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, Members);
                methods[(type, message)] = method;
            }
            method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
        }

        // Awake for the behaviours of an active scene object and its children that have not had it.
        internal static void Wake(GameObject go)
        {
            if (building || !scene.Contains(go) || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            foreach (Transform child in go.transform.children.ToList()) Wake(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            c.frame = Time.frameCount;
            // Only WaitForSeconds delays a coroutine here. Any other yielded value, such as a
            // nested coroutine or WaitForEndOfFrame, resumes it on the next frame, where Unity
            // would wait for it.
            if (!c.routine.MoveNext()) coroutines.Remove(c);
            else c.resumeAt = c.routine.Current is WaitForSeconds wait ? now + wait.seconds : 0;
        }

        internal static void Destroy(Object obj, float delay) => destroys.Add((obj, now + delay));

        static void Kill(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                return;
            }
            if (obj is not GameObject go) return;
            foreach (Transform child in go.transform.children.ToList()) Kill(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.transform.parent?.children.Remove(go.transform);
            scene.Remove(go);
            // A coroutine stops here only when its owner's whole object is destroyed. In Unity it
            // also stops when that object is deactivated or the behaviour alone is destroyed.
            coroutines.RemoveAll(c => c.owner.gameObject == go);
        }

        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            foreach (var (from, to) in map)
                if (to is Component && to is not Transform) CopyFields(from, to, map);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Wake(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject from, Dictionary<Object, Object> map)
        {
            var go = new GameObject(from.name) { tag = from.tag, layer = from.layer, activeSelf = from.activeSelf };
            map[from] = go;
            map[from.transform] = go.transform;
            foreach (Component c in from.components.Where(c => c is not Transform))
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in from.transform.children)
            {
                Transform t = CopyTree(child.gameObject, map).transform;
                t.parent = go.transform;
                t.localPosition = child.localPosition;
                t.localRotation = child.localRotation;
            }
            return go;
        }

        // The stand-in's components copy all their state; the game's scripts only their serialized
        // fields, the rest start from their initial values, as in Unity.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Members))
                    if (t.Assembly == typeof(Object).Assembly ? t != typeof(MonoBehaviour) : f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Remap(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(Remap(item, map));
                    return listCopy;
                default:
                    return value;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Only these few keys exist here, numbered from 0 in this order, unlike Unity's much larger
    /// KeyCode.
    /// </summary>
    public enum KeyCode { None, Space, E, W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// An axis name other than Horizontal or Vertical gives 0 here, where Unity throws
        /// ArgumentException for an axis that is not set up. Only the listed keys count, and no
        /// joystick input.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow),
            _ => 0f
        };

        static float Axis(KeyCode key, KeyCode arrow) => held.Contains(key) || held.Contains(arrow) ? 1f : 0f;
    }

    public static class Debug
    {
        /// <summary>
        /// All three print to standard output the same way, with no severity or stack trace, unlike
        /// Unity's console.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
        /// <summary>
        /// Draws nothing here; in Unity these lines show in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Every Gizmos draw call is empty here, where Unity draws in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        // The running scene ends at the end of the frame, and the named one is built.
        public static void LoadScene(string sceneName) => Host.pendingScene = sceneName;

        public static Scene GetActiveScene() => new Scene { name = Host.sceneName };
    }
}
