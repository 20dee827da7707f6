// The start's part of the Unity editor for the developers' tools (the API testers, the self-tests, the editor utilities
// and the scene components' [ContextMenu] items), and no more: a console line adds a tool to the running scene, one sets
// its inspector fields, one runs one of its context menu items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace ProgramStart
{
    public static partial class GameStart
    {
        // The component each `add` line made, by its class: the one `set` and `menu` act on first.
        static readonly Dictionary<Type, Component> added = new Dictionary<Type, Component>();

        /// <summary>The developers' console lines, as the editor's Play Mode does them: "add &lt;Class&gt;" puts that component
        /// on a new root object of the running scene, wired as the start wires the scene's objects (its Awake, OnEnable and
        /// Start run); "set &lt;Class&gt; &lt;json&gt;" sets its inspector fields (JsonUtility.FromJsonOverwrite); "menu &lt;Class&gt;
        /// &lt;menu text&gt;" runs its [ContextMenu] item of that text, whose async or coroutine work runs on the frame loop. `set`
        /// and `menu` act on the component added, else on the scene's component of that class. False for another line.</summary>
        public static bool DevCommand(string verb, string line)
        {
            if (verb != "add" && verb != "set" && verb != "menu") return false;
            string[] part = line.Trim().Split(' ', 3);
            Type type = part.Length > 1 ? game.GetTypes().FirstOrDefault(t => (t.Name == part[1] || t.FullName == part[1]) && typeof(Component).IsAssignableFrom(t)) : null;
            if (type == null) { Debug.LogWarning("[Start] no component class " + (part.Length > 1 ? part[1] : "(give a class)")); return true; }
            if (verb == "add")
            {
                roots.RemoveAll(r => !r);
                GameObject go = Root(type.Name, type);
                WireAll(new Queue<Component>(go.GetComponentsInChildren<MonoBehaviour>(true)));
                go.SetActive(true);
                added[type] = go.GetComponent(type);
                Debug.Log("[Start] added " + type.Name + "; its items: " + string.Join(" | ", MenuItems(type).Select(m => m.menu)));
                return true;
            }
            Component target = Tool(type);
            if (!target) Debug.LogWarning("[Start] no " + type.Name + " in the scene (add it first)");
            else if (verb == "set")
            {
                try { JsonUtility.FromJsonOverwrite(part.Length > 2 ? part[2] : "", target); Debug.Log("[Start] set " + type.Name + ": " + JsonUtility.ToJson(target)); }
                catch (ArgumentException e) { Debug.LogWarning("[Start] set " + type.Name + ": " + e.Message); }
            }
            else if (MenuItems(type).FirstOrDefault(m => m.menu == (part.Length > 2 ? part[2] : "")).method is { } method)
                RunItem(target, method, part[2]);
            else Debug.LogWarning("[Start] " + type.Name + " has no item \"" + (part.Length > 2 ? part[2] : "") + "\"; its items: "
                + string.Join(" | ", MenuItems(type).Select(m => m.menu)));
            return true;
        }

        // The component the tool lines act on: the one added, else the scene's (an active one first), not a prefab's.
        static Component Tool(Type type)
        {
            if (added.TryGetValue(type, out Component made) && made) return made;
            return UObject.FindObjectsByType<Component>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(c => type.IsInstanceOfType(c) && !(prefabs && c.transform.root == prefabs.transform))
                .OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1).FirstOrDefault();
        }

        // A component class's context menu items, its base classes' too, with their methods.
        static IEnumerable<(string menu, MethodInfo method)> MenuItems(Type type)
        {
            for (Type t = type; t != null && t.Assembly == game; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    foreach (ContextMenu item in m.GetCustomAttributes<ContextMenu>())
                        yield return (item.menuItem, m);
        }

        // Runs an item (its optional parameters at their defaults): a coroutine runs on the component, a task is awaited on
        // the loop and its fault is logged, as the editor's console shows it.
        static async void RunItem(Component target, MethodInfo method, string menu)
        {
            Debug.Log("[Start] menu " + target.GetType().Name + " \"" + menu + "\"");
            try
            {
                object result = method.Invoke(target, method.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
                if (result is IEnumerator routine) ((MonoBehaviour)target).StartCoroutine(routine);
                else if (result is Task task) await task;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
