// Stand-in for UnityEngine.ScriptableObject: an asset object; CreateInstance runs Awake and OnEnable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// CreateInstance adds each instance to All and sends Awake then OnEnable; Teardown sends
    /// OnDisable then OnDestroy and removes it from All.
    /// </summary>
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> All = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            All.Add(so);
            Invoke(so, "Awake");
            Invoke(so, "OnEnable");
            return so;
        }

        internal void Teardown()
        {
            Invoke(this, "OnDisable");
            Invoke(this, "OnDestroy");
            All.Remove(this);
        }

        static void Invoke(ScriptableObject so, string message)
        {
            for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(so, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
    }
}
