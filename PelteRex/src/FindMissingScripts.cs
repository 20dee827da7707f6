/*
 * Scans active GameObjects for component slots that return null, which is how Unity exposes a
 * script whose class can't be loaded. Each hit is logged as an error with its hierarchy path,
 * followed by a summary warning, or a success line when the count is zero. The ContextMenu entry
 * lets the scan run from the component's inspector menu.
 */
using UnityEngine;

/// <summary>
/// Attach this script to any GameObject in the scene to find missing scripts.
/// </summary>
public class FindMissingScripts : MonoBehaviour
{
    [ContextMenu("Find Missing Scripts In Scene")]
    public void FindMissing()
    {
        FindMissingInCurrentScene();
    }

    public void FindMissingInCurrentScene()
    {
        int missingCount = 0;

        // Find all active GameObjects in the scene
        GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        SelvoroLog.Log($"═══════════════════════════════════════════════════════");
        SelvoroLog.Log($"🔍 <color=cyan>Starting Missing Scripts scan...</color>");
        SelvoroLog.Log($"═══════════════════════════════════════════════════════");

        // Inactive objects were excluded from the search, so missing scripts on them are not
        // reported.
        foreach (GameObject obj in allObjects)
        {
            // Check all components attached to this GameObject
            Component[] components = obj.GetComponents<Component>();

            foreach (Component component in components)
            {
                // If component is null, it means there's a missing script
                if (component == null)
                {
                    // The counter numbers each log entry and supplies the summary total; an object
                    // with two missing scripts is logged twice.
                    missingCount++;

                    string path = GetFullPath(obj);

                    SelvoroLog.Error($"❌ <color=red>Missing Script #{missingCount}</color>\n" +
                                  $"   📁 Path: <color=yellow>{path}</color>\n" +
                                  $"   🎯 GameObject: {obj.name}", obj);
                }
            }
        }

        SelvoroLog.Log($"═══════════════════════════════════════════════════════");
        if (missingCount == 0)
        {
            SelvoroLog.Log($"✅ <color=green>No Missing Scripts found!</color>");
        }
        else
        {
            SelvoroLog.Warning($"⚠️ <color=orange>{missingCount} Missing Scripts found!</color>");
        }

        SelvoroLog.Log($"═══════════════════════════════════════════════════════");
    }

    /// <summary>
    /// Walks up the parents to the root, prepending each name; a Button under Panel under Canvas
    /// yields Canvas/Panel/Button.
    /// </summary>
    private string GetFullPath(GameObject obj)
    {
        string path = obj.name;
        Transform parent = obj.transform.parent;

        while (parent != null)
        {
            path = parent.name + "/" + path;
            parent = parent.parent;
        }

        return path;
    }
}
