// Stand-in for UnityEngine.Resources: reads from a Resources folder where one ships (the host sets Root),
// else null. A ScriptableObject asset ships as plain JSON (<path>.json), read with JsonUtility; no art ships.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>The host's part: the folder that holds the shipped Resources.</summary>
        public static string Root { get; set; }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (Root == null || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file)) return null;
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }
}
