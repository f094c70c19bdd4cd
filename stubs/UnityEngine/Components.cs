// Stand-in for the Unity engine (not the real engine): Camera, Animator, rendering, sound and particle components (nothing is drawn or heard).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float NearClip = 0.3f;
        public float fieldOfView = 60f;   // vertical, degrees
        public float orthographicSize = 5f;
        public int pixelHeight => Screen.height;

        internal override void OnSceneAdd() => EngineHost.cameras.Add(this);

        public static Camera main =>
            EngineHost.cameras.FirstOrDefault(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy && c.tag == "MainCamera");

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        static float Aspect => Screen.width / (float)Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            // Always projects as a perspective camera from fieldOfView and the screen aspect, and
            // orthographicSize plays no part; Unity projects an orthographic camera by its
            // orthographicSize instead.
            Vector3 l = transform.rotation.inverse * (p - transform.position);
            float th = TanHalf;
            return new Vector3((l.x / (l.z * th * Aspect) + 1) / 2 * Screen.width, (l.y / (l.z * th) + 1) / 2 * Screen.height, l.z);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            float th = TanHalf;
            var d = new Vector3((s.x / Screen.width * 2 - 1) * th * Aspect, (s.y / Screen.height * 2 - 1) * th, 1);
            Quaternion rot = transform.rotation;
            return new Ray(transform.position + rot * (d * NearClip), rot * d);
        }

        // v.z is the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float th = TanHalf;
            var l = new Vector3((v.x * 2 - 1) * th * Aspect * v.z, (v.y * 2 - 1) * th * v.z, v.z);
            return transform.position + transform.rotation * l;
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName;
    }

    // Parameters plus clips from the prefab data; a started clip fires its events (methods by name on the object's
    // MonoBehaviours) at their times as later frames advance it by deltaTime * speed.
    public class Animator : Behaviour
    {
        [Serializable]
        internal class Clip
        {
            public string name, trigger;
            public float length;
            public List<ClipEvent> events;
            public List<ClipActive> active;
        }

        // A curve on a child's active flag (m_IsActive): the clip shows or hides the object at that path when it starts.
        [Serializable]
        internal class ClipActive
        {
            public string path;
            public bool value;
        }

        [Serializable]
        internal class ClipEvent
        {
            public float time;
            public string function, arg;
        }

        class Playing { public Clip clip; public float time; }

        [SerializeField] List<Clip> clips = new List<Clip>();
        public float speed = 1f;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<Playing> playing = new List<Playing>();

        internal override void OnSceneAdd() => EngineHost.animators.Add(this);

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; }
        }

        public void SetBool(string name, bool value)
        {
            bool was = parameters.TryGetValue(name, out var v) && v is bool b && b;
            parameters[name] = value;
            if (value && !was) Begin(name);
        }
        /// <summary>
        /// Only stores the value and starts or stops no clip, whereas in Unity an integer parameter
        /// can drive state transitions.
        /// </summary>
        public void SetInteger(string name, int value) => parameters[name] = value;
        /// <summary>
        /// The trigger is not stored: it starts the clips whose trigger or name matches and is
        /// otherwise lost, whereas Unity keeps a trigger set until a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => Begin(name);
        public void Play(string stateName) => Begin(stateName);
        public void Stop() => playing.Clear();

        void Begin(string key)
        {
            foreach (var clip in clips.Where(c => c.trigger == key || c.name == key))
            {
                playing.RemoveAll(p => p.clip == clip);
                playing.Add(new Playing { clip = clip });
            }
        }

        internal void Tick(float dt)
        {
            foreach (var p in playing.ToArray())
            {
                float from = p.time;
                p.time += dt * speed;
                if (from == 0) foreach (var a in p.clip.active) transform.Find(a.path).gameObject.SetActive(a.value);
                foreach (var e in p.clip.events)
                    if ((e.time > from || (from == 0 && e.time == 0)) && e.time <= p.time && p.time > from) Fire(e);
                if (p.time >= p.clip.length && p.time > from)
                {
                    bool held = parameters.TryGetValue(p.clip.trigger ?? "", out var v) && v is bool b && b;
                    if (held) p.time = 0; else playing.Remove(p);
                }
                if (destroyed) return;
            }
        }

        void Fire(ClipEvent e)
        {
            bool received = false;
            foreach (var mb in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                var m = EngineHost.FindMethod(mb.GetType(), e.function, 1) ?? EngineHost.FindMethod(mb.GetType(), e.function, 0);
                if (m == null) continue;
                received = true;
                var ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { ps[0].ParameterType == typeof(AnimationEvent)
                    ? new AnimationEvent { functionName = e.function } : Convert.ChangeType(e.arg, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
                EngineHost.Invoke(mb, m, args);
            }
            if (!received) Debug.LogError($"AnimationEvent '{e.function}' on animator {name} has no receiver!");
        }
    }

    public class Sprite : Object { }
    public class Texture : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public bool HasProperty(string name) => true;   // the stand-in shader has every property

        internal Material Copy()
        {
            var m = new Material { name = name + " (Instance)", color = color };
            foreach (var kv in floats) m.floats[kv.Key] = kv.Value;
            foreach (var kv in textures) m.textures[kv.Key] = kv.Value;
            return m;
        }
    }

    // .material / .materials give this renderer its own copies on first use, like Unity.
    public class Renderer : Behaviour
    {
        [SerializeField] Material[] m_materials = new Material[0];
        bool instanced;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        public Material material { get { Instance(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] materials { get { Instance(); return m_materials; } set { m_materials = value; instanced = true; } }

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            m_materials = m_materials.Length == 0 ? new[] { new Material { name = "Default-Material (Instance)" } } : m_materials.Select(m => m?.Copy()).ToArray();
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        internal Vector3 velocity;
        /// <summary>
        /// The velocity changes at once, while Unity adds the force during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force) => velocity += force * (0.02f / mass);   // one fixed step of 0.02 s
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        internal bool playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] float duration = 5f;
        internal bool playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public MainModule main => new MainModule { ps = this };

        // Like Unity's, a handle onto the particle system: setting through a copy changes the system.
        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get => ps.duration; set => ps.duration = value; }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Every name is accepted and true is returned, while Unity returns false for a name that
        /// is not an exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        /// <summary>
        /// Only names set earlier give true here, while Unity answers true with the current value
        /// for any exposed parameter, whether it was set or not.
        /// </summary>
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
