// Stand-in for the Unity engine's UnityEvent family: calls wired in the inspector (persistent calls, run by
// reflection) followed by listeners added at run time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // One call wired in the inspector: a method (by name) of the target, with an optional argument.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> listeners;

        protected List<Delegate> Listeners { get { return listeners ?? (listeners = new List<Delegate>()); } }

        // Clears the listeners added at run time; the persistent calls stay, as in Unity.
        public void RemoveAllListeners() { Listeners.Clear(); }

        // Runs the persistent calls with the event's arguments (none or one), then returns the listeners to call.
        protected Delegate[] RunPersistent(params object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call == null || call.target == null || string.IsNullOrEmpty(call.method)) continue;
                string name = call.method.Substring(call.method.LastIndexOf('.') + 1);
                int wanted = call.argument != null || args.Length > 0 ? 1 : 0;
                MethodInfo m = Find(call.target.GetType(), name, wanted) ?? Find(call.target.GetType(), name, 1 - wanted);
                if (m == null) { Debug.Log("UnityEvent: no method " + name + " on " + call.target.name); continue; }
                object[] pass = new object[m.GetParameters().Length];
                if (pass.Length == 1)
                {
                    Type type = m.GetParameters()[0].ParameterType;
                    if (call.argument == null) pass[0] = args.Length > 0 ? args[0] : type.IsValueType ? Activator.CreateInstance(type) : null;
                    else if (type.IsEnum) pass[0] = Enum.Parse(type, call.argument);
                    else pass[0] = Convert.ChangeType(call.argument, type, CultureInfo.InvariantCulture);
                }
                try { m.Invoke(m.IsStatic ? null : call.target, pass); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            return Listeners.ToArray();
        }

        static MethodInfo Find(Type type, string name, int parameters)
        {
            for (; type != null; type = type.BaseType)
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameters) return m;
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Listeners.Add(call); }
        public void RemoveListener(UnityAction call) { Listeners.Remove(call); }
        public void Invoke() { foreach (Delegate d in RunPersistent()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Listeners.Remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in RunPersistent(arg0)) ((UnityAction<T0>)d)(arg0); }
    }
}
