// Stand-in for the Unity engine: objects, game objects, components, behaviours, transforms, time and logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal bool doomed;
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal bool IsDoomed
        {
            get
            {
                Component c = this as Component;
                return doomed || destroyed || (c != null && c.gameObject != null && (c.gameObject.doomed || c.gameObject.destroyed));
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && destroyed);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>
        /// The name alone is returned here, while Unity's ToString adds the type in parentheses
        /// after the name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            obj.doomed = true;
            Engine.Current.destroying.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy)
                    go.Deactivate();
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                {
                    c.SendMessageLocal("OnDestroy");
                    c.destroyed = true;
                }
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                if (Engine.HasCurrent)
                    Engine.Current.objects.Remove(go);
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    DestroyNow(comp.gameObject);
                    return;
                }
                Behaviour b = comp as Behaviour;
                if (b != null && b.enabled && comp.gameObject.activeInHierarchy)
                    comp.SendMessageLocal("OnDisable");
                comp.SendMessageLocal("OnDestroy");
                comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, position, rotation);
        }

        private static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Cloner.CloneHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
                copy.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation.Value;
            }
            Cloner.CopyFields(map);
            if (copy.activeSelf && (parent == null || parent.gameObject.activeInHierarchy))
                copy.Activate();
            return map[original];
        }
    }

    /// <summary>Copies a hierarchy as Unity's Instantiate does: serialized fields, references inside it pointed at the copies.</summary>
    internal static class Cloner
    {
        public static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            Engine engine = Engine.Current;
            bool wasBuilding = engine.building;
            engine.building = true;
            GameObject copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            engine.building = wasBuilding;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfValue = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component cc = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(c.GetType());
                ConstructorInfo ctor = c.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null)
                    ctor.Invoke(cc, null);
                cc.Attach(copy);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        public static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                Transform t = pair.Key as Transform;
                if (t != null)
                {
                    Transform ct = (Transform)pair.Value;
                    ct.localPosition = t.localPosition;
                    ct.localRotation = t.localRotation;
                    ct.localScale = t.localScale;
                }
                if (pair.Key is Component)
                {
                    Behaviour b = pair.Key as Behaviour;
                    if (b != null)
                        ((Behaviour)pair.Value).enabledValue = b.enabledValue;
                    CopyObject(pair.Key, pair.Value, map);
                }
            }
        }

        private static void CopyObject(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))
                    continue;
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || (!engineType && !IsSerialized(f)))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        /// <summary>
        /// Only public, non-readonly fields of game types count as serialized here, so private
        /// fields marked SerializeField keep their constructor values in the copy, unlike Unity,
        /// which serializes and copies them.
        /// </summary>
        private static bool IsSerialized(FieldInfo f)
        {
            return f.IsPublic && !f.IsInitOnly;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
                return null;
            Object uo = value as Object;
            if (uo != null)
            {
                Object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            // Delegates are shared with the copy here, while Unity does not serialize delegate
            // fields, so its copies keep their own initial values.
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate)
                return value;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            // Any Serializable type, a Dictionary among them, is copied field by field, private
            // fields included, whereas Unity serializes no dictionaries and, in Serializable
            // classes, only public or SerializeField fields.
            if (type.IsValueType || type.IsSerializable)
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(value), map));
                }
                return copy;
            }
            // Instances of classes not marked Serializable are shared by reference with the copy,
            // whereas Unity leaves such fields out of serialization, so its copy keeps the value
            // its own field initializer gave.
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroyOnLoad;
        private readonly Transform transformValue;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            bool rect = components.Contains(typeof(RectTransform));
            this.name = name;
            transformValue = rect ? new RectTransform() : new Transform();
            transformValue.Attach(this);
            Engine.Current.objects.Add(this);
            if (!Engine.Current.building)
                Activate();
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                    AddComponent(type);
            }
        }

        public Transform transform { get { return transformValue; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed)
                    return false;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelfValue)
                        return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (Engine.Current.building)
                return;
            if (!wasActive && activeInHierarchy)
                Activate();
            else if (wasActive && !activeInHierarchy)
                Deactivate();
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            if (!Engine.Current.building && activeInHierarchy)
                c.Wake();
            return c;
        }

        public static GameObject Find(string name)
        {
            // Only the text after the last slash is used, and it is matched against every active
            // object by name, whatever its parents; Unity instead follows a name with a slash down
            // the hierarchy like a path.
            if (name != null && name.Contains("/"))
                name = name.Substring(name.LastIndexOf('/') + 1);
            return Engine.Current.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy && !o.destroyed);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.Current.objects.Where(o => o.tag == tag && o.activeInHierarchy && !o.destroyed).ToArray();
        }

        /// <summary>Awake and OnEnable for this hierarchy, now active.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy)
                return;
            foreach (Component c in components.ToArray())
                c.Wake();
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    child.gameObject.Activate();
            }
        }

        internal void Deactivate()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    child.gameObject.Deactivate();
            }
            foreach (Component c in components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.enabledValue && b.awake)
                    c.SendMessageLocal("OnDisable");
            }
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        internal void Attach(GameObject go)
        {
            owner = go;
            go.components.Add(this);
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public bool CompareTag(string tag)
        {
            return owner.CompareTag(tag);
        }

        internal void SendMessageLocal(string message, params object[] args)
        {
            Messages.Call(this, message, args);
        }

        /// <summary>Awake once and OnEnable each time the object becomes active.</summary>
        internal virtual void Wake()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awake;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                if (!awake || !gameObject.activeInHierarchy)
                    return;
                SendMessageLocal(value ? "OnEnable" : "OnDisable");
                MonoBehaviour mb = this as MonoBehaviour;
                if (value && mb != null && !mb.started && !Engine.Current.starting.Contains(mb))
                    Engine.Current.starting.Add(mb);
            }
        }

        public bool isActiveAndEnabled { get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; } }

        internal override void Wake()
        {
            if (!awake)
            {
                awake = true;
                SendMessageLocal("Awake");
            }
            if (enabledValue && !destroyed)
            {
                SendMessageLocal("OnEnable");
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && !mb.started && !Engine.Current.starting.Contains(mb))
                    Engine.Current.starting.Add(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.Current.invokes.Add(new InvokeEntry { target = this, method = methodName, time = Time.time + time });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.Current.invokes.Add(new InvokeEntry { target = this, method = methodName, time = Time.time + time, repeat = Mathf.Max(repeatRate, 0.0001f) });
        }

        public void CancelInvoke(string methodName)
        {
            Engine.Current.invokes.RemoveAll(e => e.target == (object)this && e.method == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.Current.invokes.Any(e => e.target == (object)this && e.method == methodName);
        }

    }

    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentValue != null)
                    t = t.parentValue;
                return t;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentValue != null)
                parentValue.children.Remove(this);
            parentValue = p;
            if (p != null)
                p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (Engine.Current.building)
                return;
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive)
                gameObject.Activate();
            else if (wasActive && !isActive)
                gameObject.Deactivate();
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentValue)
            {
                if (t == p)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scales are multiplied axis by axis and rotations are ignored, while Unity derives
        /// lossyScale from the world matrix, so under a rotated, non-uniformly scaled parent the
        /// two give different results.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                for (Transform t = parentValue; t != null; t = t.parentValue)
                    s = Vector3.Scale(s, t.localScale);
                return s;
            }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? rotation * translation : translation;
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                localRotation = localRotation * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero)
                rotation = Quaternion.LookRotation(dir);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// There are no anchors or pivot here: anchoredPosition is just the x and y of
        /// localPosition, whereas Unity measures it from the anchor reference point to the pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        internal RectTransform()
        {
        }
    }

    public static class Time
    {
        public static float deltaTime { get { Engine e = Engine.Current; return e.inFixedStep ? e.fixedDeltaTime : e.deltaTime; } }

        public static float fixedDeltaTime
        {
            get { return Engine.Current.fixedDeltaTime; }
            set { Engine.Current.fixedDeltaTime = value; }
        }

        public static float time { get { return Engine.Current.time; } }

    }

    /// <summary>
    /// Only logEnabled is declared, unlike Unity's ILogger, which also declares the Log methods, a
    /// log filter and a log handler.
    /// </summary>
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    internal sealed class EngineLogger : ILogger
    {
        public bool logEnabled
        {
            get { return !Engine.HasCurrent || Engine.Current.logEnabled; }
            // Setting this needs a running engine, because Engine.Current throws without one;
            // Unity's logger accepts the value at any time.
            set { Engine.Current.logEnabled = value; }
        }
    }

    public static class Debug
    {
        private static readonly ILogger logger = new EngineLogger();
        private static readonly object gate = new object();

        public static ILogger unityLogger { get { return logger; } }

        public static void Log(object message)
        {
            Write(message);
        }

        /// <summary>
        /// Warnings are written exactly as Log writes them, with no warning level, unlike Unity,
        /// which marks them as warnings in its log.
        /// </summary>
        public static void LogWarning(object message)
        {
            Write(message);
        }

        public static void LogError(object message)
        {
            if (Engine.HasCurrent)
                Engine.Current.Errors.Add(Convert.ToString(message));
            Write(message);
        }

        public static void LogException(Exception exception)
        {
            if (Engine.HasCurrent)
                Engine.Current.Errors.Add(exception.ToString());
            Write(exception);
        }

        private static void Write(object message)
        {
            if (!logger.logEnabled)
                return;
            lock (gate)
                Console.WriteLine(message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// The value is only stored and changes nothing, whereas in Unity it decides whether the
        /// player keeps running when it loses focus.
        /// </summary>
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Nothing stops here: only QuitRequested is set, and frames keep running until the host
        /// acts on it, unlike a Unity player, which shuts down.
        /// </summary>
        public static void Quit()
        {
            Engine.Current.QuitRequested = true;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// The value is only stored and has no effect, unlike Unity, where it controls whether the
        /// device may dim or sleep.
        /// </summary>
        public static int sleepTimeout { get; set; }

        public static int width { get { return Engine.Current.State<ScreenState>().width; } }

        public static int height { get { return Engine.Current.State<ScreenState>().height; } }

        public static bool fullScreen { get { return Engine.Current.State<ScreenState>().fullScreen; } }

        /// <summary>
        /// The new size shows in Screen.width and height at once, whereas Unity applies a
        /// resolution change only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            ScreenState s = Engine.Current.State<ScreenState>();
            s.width = width;
            s.height = height;
            s.fullScreen = fullscreen;
        }
    }

    internal sealed class ScreenState
    {
        public int width = 1280;
        public int height = 720;
        public bool fullScreen;
    }

    public sealed class AsyncOperation
    {
        internal int sceneIndex;

        public float progress { get; internal set; }

        public bool isDone { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is discarded, unlike Unity, which keeps it in a public header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        /// <summary>
        /// The height is discarded, unlike Unity, which keeps it in a public height field.
        /// </summary>
        public SpaceAttribute(float height)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Hosting;

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings { get { return Engine.Current.SceneCount; } }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation op = new AsyncOperation { sceneIndex = sceneBuildIndex };
            Engine.Current.loading = op;
            return op;
        }
    }
}
