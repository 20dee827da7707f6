// Stand-in for UnityEngine.JsonUtility: hands on to Newtonsoft.Json with Unity's rules: fields only (public or
// [SerializeField]), not static, readonly or [NonSerialized]; field types Unity can serialize (primitives, enums,
// strings, [Serializable] classes and structs other than the runtime's own such as DateTime, arrays and List<T>
// of those); Newtonsoft attributes are not honoured; a null string is written as "" and a null array or list as [].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 64,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// Any type is accepted here, including MonoBehaviour and ScriptableObject subclasses, for
        /// which Unity's FromJson throws an ArgumentException and FromJsonOverwrite must be used
        /// instead.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            try { return JsonConvert.DeserializeObject(json, type, Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            try { JsonConvert.PopulateObject(json, objectToOverwrite, Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract c = base.CreateContract(objectType);
                if (c is JsonObjectContract oc && !objectType.IsValueType && oc.DefaultCreator == null && !objectType.IsAbstract)
                    oc.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                if (!(c is JsonPrimitiveContract)) c.Converter = null;
                return c;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var seen = new HashSet<string>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !seen.Add(f.Name)) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!CanSerialize(f.FieldType)) continue;
                        members.Add(f);
                    }
                }
                return members;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var list = new List<JsonProperty>();
                foreach (MemberInfo m in GetSerializableMembers(type))
                {
                    var f = (FieldInfo)m;
                    JsonProperty p = CreateProperty(f, memberSerialization);
                    p.PropertyName = f.Name;
                    p.UnderlyingName = f.Name;
                    p.Ignored = false;
                    p.Readable = p.Writable = true;
                    p.Converter = null;
                    p.Required = Required.Default;
                    p.NullValueHandling = null;
                    p.DefaultValueHandling = null;
                    p.ValueProvider = new BlankForNull(p.ValueProvider, f.FieldType);
                    list.Add(p);
                }
                return list;
            }

            static bool CanSerialize(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                Type element = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
                    : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
                if (element != null) return !IsCollection(element) && CanSerialize(element);
                if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
                // Fields holding a UnityEngine.Object are left out entirely here, whereas Unity's
                // JsonUtility writes such a reference as an object carrying its instance ID.
                if (typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
                return t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                    && !typeof(IDictionary).IsAssignableFrom(t);
            }

            static bool IsCollection(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        sealed class BlankForNull : IValueProvider
        {
            readonly IValueProvider _inner;
            readonly Type _type;
            public BlankForNull(IValueProvider inner, Type type) { _inner = inner; _type = type; }
            public void SetValue(object target, object value) => _inner.SetValue(target, value);
            public object GetValue(object target)
            {
                object v = _inner.GetValue(target);
                if (v != null) return v;
                if (_type == typeof(string)) return "";
                if (_type.IsArray) return Array.CreateInstance(_type.GetElementType(), 0);
                if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(_type);
                return null;
            }
        }
    }
}
