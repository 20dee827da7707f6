// Part of the engine stand-in: Instantiate's copy of a GameObject with its children and components.
// Serialized fields are copied deeply (references to objects inside the copied hierarchy point at the
// copies), as Unity's serializer does; the engine's own components keep all of their state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class GameObjectCloner
    {
        internal static Dictionary<Object, Object> LastMap { get; private set; }
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static GameObject Clone(GameObject source, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CreateTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            LastMap = map;
            // A new root: inactive while it is placed, so that Awake/OnEnable run once, under its parent.
            clone.name = source.name + "(Clone)";
            bool wasActive = clone.activeSelf;
            clone.SetActiveSilently(false);
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (wasActive) clone.SetActive(true);
            return clone;
        }

        static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            Transform t = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            map[source.transform] = t;
            var go = new GameObject(source.name, t) { tag = source.tag };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                GameObject childCopy = CreateTree(child.gameObject, map);
                childCopy.transform.SetParentSilently(t);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == engine;
            if (from is Behaviour b) ((Behaviour)to).isEnabled = b.isEnabled;
            for (Type type = from.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (type == typeof(Transform) && !f.Name.StartsWith("local"))) continue;
                    if (!engineType && !Placeholders.SerializedFields(type).Contains(f)) continue;
                    f.SetValue(to, Copy(f.GetValue(from), map, 0));
                }
            }
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field stays null in the copy, unlike Unity's serializer, which gives
                // serialized arrays, lists and plain serializable classes a fresh empty instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                // Listeners added at run time are not part of the copy (Unity copies only persistent calls).
                case UnityEngine.Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
            }
            Type type = value.GetType();
            if (type.IsValueType || depth > 7 || value is Delegate) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(Copy(item, map, depth + 1));
                return copy;
            }
            if (Placeholders.IsPlainSerializable(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(type, true);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly) f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }
}
