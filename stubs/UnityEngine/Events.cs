// Stand-in for the Unity engine (not the real engine): UnityEvent with runtime listeners and persistent (prefab) listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A listener set in the prefab data: a method by name on a target object, with an optional fixed argument.
    [Serializable]
    internal class PersistentCall
    {
        internal const int None = 0, Number = 1, Text = 2, Bool = 3, Reference = 4;
        [SerializeField] internal Object target;
        [SerializeField] internal string method;
        [SerializeField] internal int mode;
        [SerializeField] internal double number;
        [SerializeField] internal string text;
        [SerializeField] internal bool flag;
        [SerializeField] internal Object reference;

        internal void Invoke(bool hasArg, object arg)
        {
            if (!target) return;
            var type = target.GetType();
            MethodInfo m = mode == None && !hasArg ? EngineHost.FindMethod(type, method, 0)
                : EngineHost.FindMethod(type, method, 1) ?? EngineHost.FindMethod(type, method, 0);
            // A method that can't be found throws here, while Unity skips a persistent call whose
            // method it can't resolve.
            if (m == null) throw new MissingMethodException(type.Name, method);
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                Type p = m.GetParameters()[0].ParameterType;
                object v = mode switch { Number => number, Text => text, Bool => flag, Reference => reference, _ => arg };
                if (v != null && !p.IsInstanceOfType(v))
                    v = p.IsEnum ? Enum.ToObject(p, Convert.ToInt64(v)) : Convert.ChangeType(v, p, System.Globalization.CultureInfo.InvariantCulture);
                args = new[] { v };
            }
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> calls = new List<PersistentCall>();
        internal void InvokePersistent(bool hasArg, object arg) { foreach (var c in calls.ToArray()) c.Invoke(hasArg, arg); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(false, null);
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(true, arg0);
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}
