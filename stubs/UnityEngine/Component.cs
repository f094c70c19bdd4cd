// Stand-in for the Unity engine (not the real engine): Component, Behaviour, MonoBehaviour (coroutines, InvokeRepeating) and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);

        // Called once when the component joins the scene (not for prefab assets).
        internal virtual void OnSceneAdd() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && !go.isAsset && mb.awoken && go.activeInHierarchy)
                {
                    if (value) EngineHost.Enable(mb); else EngineHost.Disable(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnableCalled, startQueued, started;
        internal override void OnSceneAdd() => EngineHost.behaviours.Add(this);

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineHost.FindMethod(GetType(), methodName, value == null ? 0 : 1)
                ?? throw new MissingMethodException(GetType().Name, methodName);
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return EngineHost.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in EngineHost.coroutines) if (c.owner == this && c.method == methodName) c.done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost.coroutines) if (c.owner == this) c.done = true;
        }

        /// <summary>
        /// No check of repeatRate in this stub, unlike Unity, which throws when the repeat rate is
        /// not above 0.00001; here the repeater is recorded whatever rate it is given.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.repeaters.Add(new EngineHost.Repeater { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(string className)
        {
            Type t = Serializer.FindType(className);
            if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t)) { Debug.LogError($"Instance of {className} couldn't be created: no such ScriptableObject class"); return null; }
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            Serializer.FillDefaults(so);
            return so;
        }
    }
}
