// Part of the engine stand-in: what Unity's serializer gives the serialized fields of a component that a
// scene holds. No scene exists, so a null string becomes "", a null list or array empty, a null
// [Serializable] class a new instance, a null field of an engine type a blank placeholder (a child
// GameObject named after the field, holding that component) and an asset field a blank asset.
// Fields of the project's own component and asset types are left for the start to wire.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static void Fill(Component c)
        {
            if (c.GetType().Assembly == engine) return;
            Fill(c, c, 0, false);
        }

        /// <summary>The start's, after it has given a scene component its inspector values: the entries of its lists too (a null
        /// entry of an engine type gets its placeholder).</summary>
        internal static void FillGiven(Component c) => Fill(c, c, 0, true);

        static void Fill(object target, Component owner, int depth, bool entries)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                if (value == null) f.SetValue(target, value = Make(f.FieldType, f.Name, owner, depth));
                else if (value is Object o && !o) f.SetValue(target, Make(f.FieldType, f.Name, owner, depth));
                else if (entries && value is IList list)
                {
                    Type entry = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments().FirstOrDefault();
                    for (int i = 0; i < list.Count; i++)
                        if (list[i] == null && entry != null && typeof(Object).IsAssignableFrom(entry)) list[i] = Make(entry, f.Name, owner, depth);
                        else if (list[i] != null && IsPlainSerializable(list[i].GetType())) Fill(list[i], owner, depth + 1, true);
                }
                else if (IsPlainSerializable(f.FieldType)) Fill(value, owner, depth + 1, entries);
            }
        }

        static object Make(Type type, string fieldName, Component owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type.Assembly != engine || type.IsAbstract) return null;
                if (type == typeof(GameObject)) return Child(owner, fieldName, null);
                if (typeof(Component).IsAssignableFrom(type))
                {
                    GameObject child = Child(owner, fieldName, type);
                    return typeof(Transform).IsAssignableFrom(type) ? child.transform : child.GetComponent(type) ?? child.AddComponent(type);
                }
                if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); so.name = fieldName; return so; }
                Object asset = (Object)Activator.CreateInstance(type, true);
                asset.name = fieldName;
                return asset;
            }
            if (IsPlainSerializable(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object value = Activator.CreateInstance(type, true);
                Fill(value, owner, depth + 1, false);
                return value;
            }
            return null;
        }

        internal static bool IsPlainSerializable(Type type)
            => type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Object).IsAssignableFrom(type)
               && !typeof(Delegate).IsAssignableFrom(type) && type != typeof(string) && !type.IsArray && !typeof(IDictionary).IsAssignableFrom(type);

        static GameObject Child(Component owner, string name, Type component)
        {
            bool rect = owner.transform is RectTransform || component == typeof(RectTransform)
                        || (component != null && typeof(EventSystems.UIBehaviour).IsAssignableFrom(component));
            GameObject child = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            return child;
        }
    }
}
