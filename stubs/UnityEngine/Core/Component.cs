// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: a component lives on a GameObject;
// a MonoBehaviour gets its Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy called by the
// frame loop, and runs coroutines and Invoke timers. A MonoBehaviour made with `new` is a plain object
// whose methods and fields work, and which equals null (`==`, `bool`), as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go?.tag; set { if (go != null) go.tag = value; } }

        public T GetComponent<T>() => go != null ? go.GetComponent<T>() : default;
        public Component GetComponent(Type type) => go?.GetComponent(type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => go.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => go.GetComponentsInParent<T>(includeInactive);
        public bool CompareTag(string tag) => go != null && go.CompareTag(tag);

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            go?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (go == null || destroyed || !go.activeInHierarchy) return;
                if (value) Lifecycle.Activate(this);
                else Lifecycle.Deactivate(this);
            }
        }
        public bool isActiveAndEnabled => isEnabled && go != null && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<EngineHost.Timer> invokes = new List<EngineHost.Timer>();
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            // If Lifecycle.Find gives null, the Invoke below throws a NullReferenceException,
            // unlike Unity, which logs that the coroutine couldn't be started.
            var m = Lifecycle.Find(GetType(), methodName, value == null ? 0 : 1);
            return StartCoroutine((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.Where(c => c.Root == routine).ToArray()) c.Stop(); }
        /// <summary>
        /// This stops every coroutine whose MethodName matches, including ones started from an
        /// IEnumerator, unlike Unity, where stopping by name reaches only coroutines that were
        /// started by name.
        /// </summary>
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.Where(c => c.MethodName == methodName).ToArray()) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var m = Lifecycle.Find(GetType(), methodName, 0);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
            invokes.Add(EngineHost.Every(this, methodName, time, repeatRate, () => m.Invoke(this, null)));
        }
        public void CancelInvoke() { foreach (var t in invokes.ToArray()) t.Cancel(); invokes.Clear(); }
        public void CancelInvoke(string methodName) { foreach (var t in invokes.Where(t => t.Name == methodName).ToArray()) { t.Cancel(); invokes.Remove(t); } }
        public bool IsInvoking() => invokes.Any(t => !t.Cancelled);
        public bool IsInvoking(string methodName) => invokes.Any(t => !t.Cancelled && t.Name == methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
