// Stand-in for the Unity engine: audio, rendering, particles, animation and cameras; they keep their state and draw or play nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    /// <summary>A sound; a length of 0 stands for one that never ends by itself.</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    /// <summary>Plays its clip: playing from Play until Stop, or for the clip's length when it does not loop.</summary>
    public sealed class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        [NonSerialized] private bool playing;
        [NonSerialized] private float startTime;
        [NonSerialized] private Engine engine;

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null || !isActiveAndEnabled)
                    return false;
                return loop || clip.length <= 0f || engine.Time - startTime < clip.length;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
                return;
            engine = Engine.Current;
            startTime = engine.Time;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
                Play();
        }

        private void OnDisable()
        {
            playing = false;
        }
    }

    /// <summary>Keeps its parameters and playback speed.</summary>
    public sealed class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed = 1f;

        /// <summary>
        /// Any name is stored here, unlike Unity, which warns that a parameter not defined in the
        /// controller does not exist and sets nothing. GetBool here gives false only for a name
        /// that was never set.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    /// <summary>Emits for its duration (forever when looping); its last particles live startLifetime more seconds.</summary>
    public sealed class ParticleSystem : Component
    {
        /// <summary>The main settings, as Unity's ps.main.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get { return system.duration; }
                set { system.duration = value; }
            }

            public bool loop
            {
                get { return system.loop; }
                set { system.loop = value; }
            }

            public bool playOnAwake
            {
                get { return system.playOnAwake; }
                set { system.playOnAwake = value; }
            }

            /// <summary>
            /// Here this is a plain float, unlike Unity, where startLifetime is a curve type; a
            /// float converts to that type implicitly, but reading it there does not give a float.
            /// </summary>
            public float startLifetime
            {
                get { return system.startLifetime; }
                set { system.startLifetime = value; }
            }
        }

        private float duration = 5f;
        private bool loop = true;
        private bool playOnAwake = true;
        private float startLifetime = 5f;
        [NonSerialized] private bool playing;
        [NonSerialized] private bool emitting;
        [NonSerialized] private float playTime;
        [NonSerialized] private float stopTime;
        [NonSerialized] private float clearTime = float.NegativeInfinity;
        [NonSerialized] private Engine engine;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isEmitting
        {
            get { return State() == 2; }
        }

        public bool isPlaying
        {
            get { return State() > 0; }
        }

        public bool isStopped
        {
            get { return State() == 0; }
        }

        private float EmissionEnd
        {
            get
            {
                if (!emitting)
                    return stopTime;
                return loop ? float.PositiveInfinity : playTime + duration;
            }
        }

        private int State()
        {
            if (!playing || gameObject == null || !gameObject.activeInHierarchy)
                return 0;
            float now = engine.Time;
            float end = EmissionEnd;
            if (now < end)
                return 2;
            if (end > clearTime && now < end + startLifetime)
                return 1;
            return 0;
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.PlayThis();
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.StopThis(stopBehavior);
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.engine != null)
                    ps.clearTime = ps.engine.Time;
            }
        }

        private void PlayThis()
        {
            if (!gameObject.activeInHierarchy || isEmitting)
                return;
            bool alive = isPlaying;
            engine = Engine.Current;
            playTime = engine.Time;
            if (!alive)
                clearTime = float.NegativeInfinity;
            playing = true;
            emitting = true;
        }

        private void StopThis(ParticleSystemStopBehavior stopBehavior)
        {
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                playing = false;
                emitting = false;
                return;
            }
            if (!emitting || engine == null)
                return;
            stopTime = Math.Min(engine.Time, EmissionEnd);
            emitting = false;
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> found = new List<ParticleSystem> { this };
            if (withChildren)
                AddChildren(transform, found);
            return found;
        }

        private static void AddChildren(Transform parent, List<ParticleSystem> found)
        {
            foreach (Transform child in parent)
            {
                found.AddRange(child.GetComponents<ParticleSystem>());
                AddChildren(child, found);
            }
        }

        internal override void Wake()
        {
            playing = false;
            emitting = false;
            if (playOnAwake)
                PlayThis();
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This stub makes a new shader for any name, unlike Unity, which returns null for a shader
        /// name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    /// <summary>Shader properties kept by name: colours, floats, texture offsets and scales.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Shader shader { get; set; }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 value;
            return offsets.TryGetValue(name, out value) ? value : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            scales[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 value;
            return scales.TryGetValue(name, out value) ? value : new Vector2(1f, 1f);
        }
    }

    /// <summary>Draws nothing; material is this renderer's own copy of sharedMaterial, made on first use as in Unity.</summary>
    public class Renderer : Component
    {
        private Material sharedMaterialValue;
        [NonSerialized] private bool instanced;

        public Material sharedMaterial
        {
            get
            {
                // An unset material is replaced here by a new default material, unlike Unity,
                // where a renderer with no material assigned gives null.
                if (sharedMaterialValue == null)
                    sharedMaterialValue = new Material(Shader.Find("Default"));
                return sharedMaterialValue;
            }
            set
            {
                sharedMaterialValue = value;
                instanced = false;
            }
        }

        public Material material
        {
            get
            {
                if (!instanced)
                {
                    Material copy = new Material(sharedMaterial);
                    copy.name = sharedMaterial.name + " (Instance)";
                    sharedMaterialValue = copy;
                    instanced = true;
                }
                return sharedMaterialValue;
            }
            set
            {
                sharedMaterialValue = value;
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Keeps its line's points.</summary>
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return positions[index];
        }
    }

    /// <summary>3D text: its string and colour.</summary>
    public sealed class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>Renders nothing; Camera.main is the first enabled camera on an active object tagged MainCamera.</summary>
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    foreach (Camera c in go.GetComponents<Camera>())
                    {
                        if (c.enabled)
                            return c;
                    }
                }
                return null;
            }
        }
    }
}
