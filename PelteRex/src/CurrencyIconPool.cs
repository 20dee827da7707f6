using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pooling system for currency icon RectTransforms.
/// Maintains separate pools for different icon prefabs to avoid expensive Instantiate/Destroy calls.
/// </summary>
public class CurrencyIconPool : MonoBehaviour
{
    [SerializeField] private int initialPoolSizePerPrefab = 10;

    /// <summary>
    /// Pools are keyed by the prefab asset, so callers must pass the same prefab reference to Get
    /// and Return.
    /// </summary>
    private Dictionary<GameObject, Queue<RectTransform>> _pools = new Dictionary<GameObject, Queue<RectTransform>>();

    private Dictionary<GameObject, Transform> _poolParents = new Dictionary<GameObject, Transform>();

    private void Awake()
    {
    }

    /// <summary>
    /// Prewarms a prefab pool to avoid first-spawn instantiation spikes.
    /// </summary>
    public void PrewarmPool(GameObject prefab)
    {
        if (prefab == null)
        {
            return;
        }

        // Calling this again on an existing pool still adds another initialPoolSizePerPrefab
        // icons.
        if (!_pools.ContainsKey(prefab))
        {
            _pools[prefab] = new Queue<RectTransform>();

            // Create parent for this pool type
            GameObject poolParent = new GameObject($"Pool_{prefab.name}");
            poolParent.transform.SetParent(transform);
            _poolParents[prefab] = poolParent.transform;
        }

        for (int i = 0; i < initialPoolSizePerPrefab; i++)
        {
            CreateIcon(prefab);
        }
    }

    /// <summary>
    /// Creates a new icon from prefab and adds to the pool.
    /// </summary>
    private RectTransform CreateIcon(GameObject prefab)
    {
        if (!_pools.ContainsKey(prefab))
        {
            _pools[prefab] = new Queue<RectTransform>();

            // Create parent for this pool type
            GameObject poolParent = new GameObject($"Pool_{prefab.name}");
            poolParent.transform.SetParent(transform);
            _poolParents[prefab] = poolParent.transform;
        }

        // Icons start inactive under the per-prefab parent until Get moves them.
        GameObject iconObj = Instantiate(prefab, _poolParents[prefab]);
        iconObj.SetActive(false);

        RectTransform iconRT = iconObj.GetComponent<RectTransform>();
        // A prefab without RectTransform leaves an orphan inactive instance that is never
        // enqueued.
        if (iconRT == null)
        {
            SelvoroLog.Error($"Prefab {prefab.name} must have RectTransform component!");
            return null;
        }

        _pools[prefab].Enqueue(iconRT);
        return iconRT;
    }

    /// <summary>
    /// Retrieves an icon from the pool or creates a new one if pool is empty.
    /// </summary>
    public RectTransform Get(GameObject prefab, RectTransform parent)
    {
        if (prefab == null)
        {
            SelvoroLog.Error("Cannot get icon from pool: prefab is null!");
            return null;
        }

        // Creates at most one icon on demand, then dequeues it straight away.
        if (!_pools.ContainsKey(prefab) || _pools[prefab].Count == 0)
        {
            CreateIcon(prefab);
        }

        RectTransform icon = _pools[prefab].Dequeue();
        icon.SetParent(parent);
        icon.gameObject.SetActive(true);
        return icon;
    }

    /// <summary>
    /// Returns an icon to the pool for reuse.
    /// </summary>
    public void Return(GameObject prefab, RectTransform icon)
    {
        if (icon == null || prefab == null)
        {
            return;
        }

        icon.gameObject.SetActive(false);

        // Return to the appropriate pool parent
        if (_poolParents.ContainsKey(prefab))
        {
            icon.SetParent(_poolParents[prefab]);
        }
        else
        {
            icon.SetParent(transform);
        }

        if (!_pools.ContainsKey(prefab))
        {
            _pools[prefab] = new Queue<RectTransform>();
        }

        _pools[prefab].Enqueue(icon);
    }
}
