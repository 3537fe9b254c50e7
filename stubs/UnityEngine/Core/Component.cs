// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: lookups, enabling, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string t) { return gameObject.CompareTag(t); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, started;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (!gameObject.isPrefab && awoken && gameObject.activeInHierarchy) { Engine.Call(this, value ? "OnEnable" : "OnDisable", null); if (value) Engine.QueueStart(this); }
            }
        }
        public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();
        internal List<Engine.Invocation> invocations = new List<Engine.Invocation>();

        /// <summary>
        /// The routine starts here whatever the object's state, while Unity refuses to start a
        /// coroutine on an inactive GameObject and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine) { coroutines.RemoveAll(c => { bool m = c.root == routine; if (m) c.done = true; return m; }); }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; coroutines.Clear(); }

        /// <summary>
        /// A method name that matches nothing is skipped silently when due, since Engine.Call
        /// returns null, while Unity logs an error that the method couldn't be called.
        /// </summary>
        public void Invoke(string method, float time) { invocations.Add(new Engine.Invocation { method = method, at = Time.time + time, repeat = -1 }); }
        public void InvokeRepeating(string method, float time, float repeatRate) { invocations.Add(new Engine.Invocation { method = method, at = Time.time + time, repeat = repeatRate }); }
        public void CancelInvoke() { invocations.Clear(); }
        public void CancelInvoke(string method) { invocations.RemoveAll(i => i.method == method); }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt = float.MinValue;
        int steppedFrame = -1;
        Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            if (routine != null) stack.Push(routine);
            else done = true;
        }

        // Runs the routine until its next yield; a nested IEnumerator runs inside it.
        internal void Step()
        {
            if (done || steppedFrame == Time.frameCount) return;
            if (Time.time < resumeAt) return;
            steppedFrame = Time.frameCount;
            if (waitingFor != null && !waitingFor.done) return;
            waitingFor = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                // An exception ends the coroutine (logged), not its caller.
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; owner.coroutines.Remove(this); return; }
                if (!more) { stack.Pop(); if (done) return; continue; }
                if (done) return;
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                else if (y is Coroutine c) waitingFor = c;
                else resumeAt = float.MinValue;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}
