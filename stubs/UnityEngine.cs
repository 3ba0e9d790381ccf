// Stand-in for Unity's UnityEngine (not Unity itself): only the members that src/ calls, plus the
// entry points a console host needs (Engine: making scene objects, the frame loop and its game
// clock, the build list of scenes; Input.Press/Release). Messages, coroutines, Destroy and scene
// loads behave as ../shared/GAME.md describes; shown changes print a line to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies the prefab's object and its components' public field values, then puts the copy
        /// in the scene, where it gets Awake and OnEnable.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            foreach (var component in original.components.Skip(1))
            {
                var added = copy.AddComponent(component.GetType());
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(added, field.GetValue(component));
            }
            return Engine.Add(copy);
        }

        public static void Destroy(Object obj) => Engine.destroyed.Add((GameObject)obj);

        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene, kept;

        /// <summary>A new object is a prefab until Engine.Add puts it in the scene.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (inScene && component is MonoBehaviour behaviour) Engine.Awaken(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Engine.Render(this, value ? "shown" : "hidden");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component { }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => new Coroutine(this, routine);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Runs to its first yield when started; the frame loop resumes it once what it yielded is over:
    /// a frame (null), game-clock seconds, another Coroutine, or an AsyncOperation.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        object waitingOn;
        float until;
        int yieldedAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            Engine.routines.Add(this);
            Step();
        }

        internal void Resume()
        {
            bool ready = waitingOn switch
            {
                WaitForSeconds _ => Engine.time >= until,
                Coroutine other => other.done,
                AsyncOperation operation => operation.task.Wait(10),
                _ => Engine.frameCount > yieldedAt,
            };
            if (!done && ready) Step();
        }

        void Step()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                // As in Unity, an exception ends the routine and is logged; the game goes on.
                done = true;
                Debug.Log(e);
            }
            if (done) return;
            waitingOn = routine.Current;
            yieldedAt = Engine.frameCount;
            if (waitingOn is WaitForSeconds wait) until = Engine.time + wait.seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal readonly System.Threading.Tasks.Task task;
        internal AsyncOperation(System.Threading.Tasks.Task task) => this.task = task;
    }

    public class Animator : Component
    {
        public void SetTrigger(string name) => Engine.Render(gameObject, name);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class Application
    {
        public static void Quit() => Engine.quitRequested = true;
        public static void OpenURL(string url) => Console.WriteLine("Open link: " + url);
    }

    public enum KeyCode { Return = 13, Escape = 27 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        /// <summary>Host: the key goes down (or up) in the next frame.</summary>
        public static void Press(KeyCode key) => down.Add(key);
        public static void Release(KeyCode key) => up.Add(key);

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }
    }

    /// <summary>
    /// The engine's part, for the host: the scene's objects, the frame loop on a game clock that
    /// advances a fixed step a frame, the build list of scenes and quitting.
    /// </summary>
    public static class Engine
    {
        public const float deltaTime = 0.1f;
        internal static float time;
        internal static int frameCount;
        internal static bool quitRequested;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly HashSet<GameObject> destroyed = new HashSet<GameObject>();
        internal static string[] buildList;
        internal static int? pendingScene;
        internal static SceneManagement.Scene activeScene;
        static Action<string> buildScene;

        public static bool QuitRequested => quitRequested;
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>
        /// No routine running, no scene load, Destroy or Start pending: the game waits for input.
        /// </summary>
        public static bool Idle => routines.Count == 0 && pendingScene == null && destroyed.Count == 0
                                   && !Behaviours().Any(b => !b.started);

        /// <summary>Starts anew with the build list, and loads its first scene with buildScene.</summary>
        public static void Start(string[] scenes, Action<string> buildScene)
        {
            objects.Clear();
            routines.Clear();
            destroyed.Clear();
            time = 0;
            frameCount = 0;
            quitRequested = false;
            Input.EndFrame();
            buildList = scenes;
            Engine.buildScene = buildScene;
            pendingScene = 0;
            LoadPendingScene();
        }

        /// <summary>Puts an object in the scene: its behaviours get Awake, then OnEnable.</summary>
        public static GameObject Add(GameObject gameObject)
        {
            gameObject.inScene = true;
            objects.Add(gameObject);
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList()) Awaken(behaviour);
            return gameObject;
        }

        public static void Frame()
        {
            frameCount++;
            foreach (var behaviour in Behaviours().Where(b => !b.started).ToList())
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in Behaviours().ToList()) Send(behaviour, "Update");
            foreach (var routine in routines.ToList()) routine.Resume();
            routines.RemoveAll(r => r.done);
            foreach (var gameObject in destroyed) Remove(gameObject);
            destroyed.Clear();
            LoadPendingScene();
            Input.EndFrame();
            time += deltaTime;
        }

        public static void RunUntilIdle()
        {
            while (!Idle) Frame();
        }

        internal static void Awaken(MonoBehaviour behaviour)
        {
            Send(behaviour, "Awake");
            Send(behaviour, "OnEnable");
        }

        internal static void Render(GameObject gameObject, string value)
        {
            if (gameObject.inScene) Console.WriteLine(gameObject.name + ": " + value);
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>());

        /// <summary>Calls a message method by name, private ones too, as Unity does.</summary>
        static void Send(MonoBehaviour behaviour, string message)
        {
            if (!behaviour.gameObject.inScene) return;
            for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null) continue;
                try
                {
                    method.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.Log(e.InnerException);
                }
                return;
            }
        }

        static void Remove(GameObject gameObject)
        {
            gameObject.inScene = false;
            objects.Remove(gameObject);
            foreach (var routine in routines.Where(r => r.owner.gameObject == gameObject)) routine.done = true;
            routines.RemoveAll(r => r.done);
        }

        static void LoadPendingScene()
        {
            if (pendingScene is not int index) return;
            pendingScene = null;
            foreach (var gameObject in objects.Where(o => !o.kept).ToList()) Remove(gameObject);
            activeScene = new SceneManagement.Scene(buildList[index], index);
            buildScene(activeScene.name);
        }
    }
}
