using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses popup instances made from one prefab under one container, at most maxSize of them; Get
/// returns null when all are in use or the prefab or container is missing.
/// </summary>
public class PopupPool<T> where T : PopupBase
{
    private readonly T prefab;
    private readonly Transform container;
    private readonly int maxSize;
    private readonly List<T> created = new List<T>();
    private readonly Stack<T> free = new Stack<T>();

    public PopupPool(T prefab, Transform container, int initialSize, int maxSize)
    {
        this.prefab = prefab;
        this.container = container;
        this.maxSize = maxSize;
        for (int i = 0; i < initialSize && Create() is T popup; i++)
            Return(popup);
    }

    private T Create()
    {
        if (prefab == null || container == null || created.Count >= maxSize)
            return null;
        T popup = UnityEngine.Object.Instantiate(prefab, container);
        created.Add(popup);
        return popup;
    }

    public T Get()
    {
        while (free.Count > 0)
        {
            T popup = free.Pop();
            if (popup != null)
                return popup;
        }
        return Create();
    }

    /// <summary>
    /// Resets the popup, which also drops its event subscribers, and hides it until the next Get.
    /// </summary>
    public void Return(T popup)
    {
        if (popup == null || free.Contains(popup))
            return;
        popup.ResetState();
        popup.gameObject.SetActive(false);
        free.Push(popup);
    }

    public void Clear()
    {
        foreach (T popup in created)
        {
            if (popup != null)
                UnityEngine.Object.Destroy(popup.gameObject);
        }
        created.Clear();
        free.Clear();
    }
}
