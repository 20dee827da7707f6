using System;
using System.Collections.Generic;

/// <summary>
/// One slot shared by popup kinds that must not show together (dialogs and banners). Its owner may
/// take it again; when released it is offered to the registered pumps until one takes it.
/// </summary>
public class PopupExclusionGroup
{
    private readonly List<Func<bool>> pumps = new List<Func<bool>>();
    private object owner;

    public void Register(Func<bool> pump)
    {
        if (!pumps.Contains(pump))
            pumps.Add(pump);
    }

    public void Unregister(Func<bool> pump)
    {
        pumps.Remove(pump);
    }

    public bool TryAcquire(object requester)
    {
        if (owner != null && owner != requester)
            return false;
        owner = requester;
        return true;
    }

    public void Release(object releaser)
    {
        if (owner != releaser)
            return;
        owner = null;
        foreach (Func<bool> pump in pumps.ToArray())
        {
            if (pump())
                return;
        }
    }
}
