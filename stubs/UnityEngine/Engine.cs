// Stand-in for the Unity engine: the host side (what Unity's editor and player do), which Unity has no API for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Hosting
{
    /// <summary>One running engine: its objects, time, prefs, network hosts and scene. Tests may hold several.</summary>
    public sealed class Engine : IDisposable
    {
        [ThreadStatic] private static Engine current;

        private readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private readonly Dictionary<Type, object> states = new Dictionary<Type, object>();
        internal readonly List<GameObject> objects = new List<GameObject>();
        internal readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal readonly List<Object> destroying = new List<Object>();
        internal AsyncOperation loading;
        internal bool building;
        internal float time, deltaTime, fixedTime, fixedDeltaTime = 0.02f, accumulator;
        internal bool inFixedStep;
        internal bool logEnabled = true;
        internal int activeScene = -1;

        /// <summary>What Debug.LogError and LogException reported, for hosts and tests.</summary>
        public List<string> Errors { get; } = new List<string>();

        public Engine(string ipAddress = "127.0.0.1", string dataPath = null)
        {
            IpAddress = ipAddress;
            DataPath = dataPath ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-standin-" + ipAddress);
        }

        /// <summary>The engine whose code is running now.</summary>
        public static Engine Current
        {
            get
            {
                if (current == null)
                    throw new InvalidOperationException("No engine is running: use Engine.Run or Step.");
                return current;
            }
        }

        internal static bool HasCurrent { get { return current != null; } }

        /// <summary>This instance's own network address (Network.player.ipAddress).</summary>
        public string IpAddress { get; }

        /// <summary>This instance's data folder (PlayerPrefs are saved there).</summary>
        public string DataPath { get; }

        /// <summary>Set by Application.Quit.</summary>
        public bool QuitRequested { get; internal set; }

        public float Time { get { return time; } }

        /// <summary>Network messages that engines of this process have sent and their peers not yet received.</summary>
        public static long MessagesInFlight { get { return UnityEngine.Networking.TransportConnection.InFlight(); } }

        public int ActiveScene { get { return activeScene; } }

        public int SceneCount { get { return scenes.Count; } }

        /// <summary>Layer names by index, as in the project's tag manager.</summary>
        public string[] Layers { get; } = new string[32];

        public void RegisterScene(int buildIndex, Action build)
        {
            scenes[buildIndex] = build;
        }

        /// <summary>Loads a scene at once, as the player does with the first scene.</summary>
        public void LoadScene(int buildIndex)
        {
            Run(() => ActivateScene(buildIndex));
        }

        /// <summary>Runs code inside this engine (its objects, time and statics).</summary>
        public void Run(Action action)
        {
            Engine previous = current;
            current = this;
            try
            {
                action();
            }
            finally
            {
                current = previous;
            }
        }

        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>Steps one frame: fixed steps with physics, Start, Update, Invoke, LateUpdate, scene loading, destruction.</summary>
        public void Step(float dt)
        {
            Run(() =>
            {
                deltaTime = dt;
                accumulator += dt;
                CallStarts();
                while (accumulator >= fixedDeltaTime)
                {
                    accumulator -= fixedDeltaTime;
                    fixedTime += fixedDeltaTime;
                    time = fixedTime;
                    inFixedStep = true;
                    Broadcast("FixedUpdate");
                    Physics.Simulate(fixedDeltaTime);
                    inFixedStep = false;
                }
                time = fixedTime + accumulator;
                CallStarts();
                Broadcast("Update");
                RunInvokes();
                Broadcast("LateUpdate");
                FlushDestroyed();
                UpdateLoading();
                FlushDestroyed();
            });
        }

        /// <summary>
        /// Objects are only marked destroyed, with no OnDisable or OnDestroy, unlike a Unity player
        /// shutting down, which sends both.
        /// </summary>
        public void Dispose()
        {
            Run(() =>
            {
                foreach (object state in states.Values)
                {
                    IDisposable d = state as IDisposable;
                    if (d != null)
                        d.Dispose();
                }
                states.Clear();
                foreach (GameObject go in objects.ToArray())
                    go.destroyed = true;
                objects.Clear();
            });
        }

        /// <summary>The state a part of the stand-in keeps for this engine.</summary>
        internal T State<T>() where T : class, new()
        {
            object state;
            if (!states.TryGetValue(typeof(T), out state))
            {
                state = new T();
                states[typeof(T)] = state;
            }
            return (T)state;
        }

        /// <summary>Turns a built object into a prefab: an asset outside the scene that is never awake and that Instantiate copies.</summary>
        public GameObject AsPrefab(GameObject go)
        {
            objects.Remove(go);
            foreach (Transform child in go.transform.children)
                AsPrefab(child.gameObject);
            return go;
        }

        /// <summary>Every live object in this engine.</summary>
        public IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToArray(); } }

        /// <summary>Finds an object by name, inactive ones too (for hosts and tests).</summary>
        public GameObject FindAny(string name)
        {
            return objects.FirstOrDefault(o => !o.destroyed && o.name == name);
        }

        internal void ActivateScene(int buildIndex)
        {
            Action build;
            if (!scenes.TryGetValue(buildIndex, out build))
                throw new ArgumentException("No scene registered for build index " + buildIndex);

            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
                    Object.DestroyNow(go);
            }
            FlushDestroyed();

            activeScene = buildIndex;
            building = true;
            int first = objects.Count;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in objects.Skip(first).ToArray())
            {
                if (go.transform.parent == null)
                    go.Activate();
            }
        }

        private void UpdateLoading()
        {
            AsyncOperation op = loading;
            if (op == null)
                return;
            // Progress rises by a fixed 0.3 each frame up to 0.9, so from 0 it takes three Step
            // calls to reach 0.9 and a fourth, if activation is allowed, to load the scene; in
            // Unity progress follows the actual loading work.
            if (op.progress < 0.9f)
                op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
            else if (op.allowSceneActivation)
            {
                loading = null;
                ActivateScene(op.sceneIndex);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        private void CallStarts()
        {
            while (starting.Count > 0)
            {
                MonoBehaviour[] ready = starting.Where(b => b.isActiveAndEnabled && !b.IsDoomed).ToArray();
                if (ready.Length == 0)
                    break;
                foreach (MonoBehaviour b in ready)
                {
                    starting.Remove(b);
                    b.started = true;
                    b.SendMessageLocal("Start");
                }
            }
        }

        internal void Broadcast(string message)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && b.started && b.enabled && !b.IsDoomed)
                        b.SendMessageLocal(message);
                }
            }
        }

        private void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.OrderBy(e => e.time).ToArray())
            {
                if (!invokes.Contains(entry) || entry.time > time)
                    continue;
                if (entry.target.destroyed)
                {
                    invokes.Remove(entry);
                    continue;
                }
                if (entry.repeat > 0f)
                    entry.time += entry.repeat;
                else
                    invokes.Remove(entry);
                entry.target.SendMessageLocal(entry.method);
            }
        }

        internal void FlushDestroyed()
        {
            while (destroying.Count > 0)
            {
                Object[] doomed = destroying.ToArray();
                destroying.Clear();
                foreach (Object o in doomed)
                    Object.DestroyNow(o);
            }
        }
    }

    internal sealed class InvokeEntry
    {
        public MonoBehaviour target;
        public string method;
        public float time;
        public float repeat;
    }

    /// <summary>Calls messages by name, as Unity does, whatever their visibility.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            lock (cache)
            {
                MethodInfo found;
                if (cache.TryGetValue(key, out found))
                    return found;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                }
                cache[key] = found;
                return found;
            }
        }

        public static void Call(object target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args.Length);
            if (m == null)
                return;
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
