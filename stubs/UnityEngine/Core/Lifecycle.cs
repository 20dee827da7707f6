// Part of the engine stand-in: calls the lifecycle messages (Awake, OnEnable, Start, OnDisable, OnDestroy, ...)
// that a MonoBehaviour declares, found by name as Unity does, and tears objects down on Destroy.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Looks up a MonoBehaviour's message by name and parameter count, walking base classes below
    /// MonoBehaviour and caching the result, and sends it through Call. The Awoken and Enabled sets
    /// let Activate send Awake only once and send OnEnable or OnDisable only when membership
    /// changes. Notify compares a Snapshot taken before an activity change with the hierarchy
    /// afterward. Destroying a GameObject destroys its children before its own components.
    /// </summary>
    internal static class Lifecycle
    {
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        internal static readonly HashSet<Component> Awoken = new HashSet<Component>();
        internal static readonly HashSet<Component> Enabled = new HashSet<Component>();
        internal static readonly HashSet<Component> Started = new HashSet<Component>();

        // The most-derived declaration of a message, public or not, with the given number of parameters.
        internal static MethodInfo Find(Type type, string name, int parameters)
        {
            return methods.GetOrAdd((type, name, parameters), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == key.Item2 && x.GetParameters().Length == key.Item3 && !x.IsGenericMethodDefinition);
                    if (m != null) return m;
                }
                return null;
            });
        }

        internal static bool Has(Component c, string name) => c is MonoBehaviour && Find(c.GetType(), name, 0) != null;

        internal static void Call(Component c, string name, object arg = null)
        {
            if (!(c is MonoBehaviour mb)) return;
            MethodInfo m = Find(c.GetType(), name, arg == null ? 0 : 1) ?? (arg != null ? null : Find(c.GetType(), name, 1));
            if (m == null) return;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
                object result = m.Invoke(c, args);
                if (result is IEnumerator routine && mb.go != null && mb.go.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // The component's GameObject has become active (or it was added to an active one, or enabled).
        internal static void Activate(Component c)
        {
            if (c.destroyed) return;
            if (Awoken.Add(c)) Call(c, "Awake");
            if (c.destroyed || !c.go.activeInHierarchy) return;
            if (c is Behaviour b && b.enabled && Enabled.Add(c)) Call(c, "OnEnable");
        }

        internal static void Deactivate(Component c)
        {
            if (Enabled.Remove(c)) Call(c, "OnDisable");
        }

        internal static List<(GameObject, bool)> Snapshot(GameObject root)
            => root.Descendants(true).Select(g => (g, g.activeInHierarchy)).ToList();

        internal static void Notify(List<(GameObject, bool)> before)
        {
            foreach ((GameObject go, bool was) in before)
            {
                bool now = go.activeInHierarchy;
                if (was == now) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (now) Activate(c);
                    else
                    {
                        Deactivate(c);
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Deactivate(c);
            if (Awoken.Remove(c)) Call(c, "OnDestroy");
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            Started.Remove(c);
            c.OnDestroyed();
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.transform.DetachFromParent();
            go.OnDestroyed();
        }
    }
}
