/*
 * Recycles a bounded set of hidden, non-spatial AudioSource objects parented under one transform.
 * Idle sources wait in a queue, and handed-out ones are tracked in a list in the order they were
 * handed out. Each Get first reclaims sources that have stopped playing. It then reuses an idle
 * source, creates a new one while under the cap, or as a last resort takes over the oldest
 * handed-out source. StopAll moves every handed-out source back to idle at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSourcePool
{
    private readonly Queue<AudioSource> available = new();
    private readonly List<AudioSource> active = new();
    private readonly Transform parent;
    private readonly int maxSize;
    /// <summary>
    /// Counts every source ever made, including the initial ones, and is compared against maxSize;
    /// it also numbers the GameObject names.
    /// </summary>
    private int createdCount = 0;

    public AudioSourcePool(Transform parent, int initialSize, int maxSize)
    {
        this.parent = parent;
        this.maxSize = maxSize;

        for (int i = 0; i < initialSize; i++)
            Create();
    }

    private AudioSource Create()
    {
        GameObject go = new GameObject($"PooledAudio_{createdCount++}");
        go.transform.SetParent(parent);

        AudioSource src = go.AddComponent<AudioSource>();
        src.playOnAwake = false;
        src.spatialBlend = 0f; 

        go.SetActive(false);
        available.Enqueue(src);
        return src;
    }

    public AudioSource Get()
    {
        // Reclaiming first means a source that was handed out but is not yet playing gets taken
        // back here, so callers must start playback before the next Get.
        CleanupFinished();

        AudioSource src;

        if (available.Count > 0)
        {
            src = available.Dequeue();
        }
        else if (createdCount < maxSize)
        {
            Create();
            src = available.Dequeue();
        }
        else
        {
            // The oldest handed-out source is reused as is, without Stop or clearing its clip;
            // e.g. with maxSize 2 and two sounds still playing, a third Get takes the first one.
            src = active[0];
            active.RemoveAt(0);
        }

        src.gameObject.SetActive(true);
        active.Add(src);
        return src;
    }

    private void CleanupFinished()
    {
        // Walks backwards because Return removes entries from the list being iterated.
        for (int i = active.Count - 1; i >= 0; i--)
        {
            if (!active[i].isPlaying)
                Return(active[i]);
        }
    }

    private void Return(AudioSource src)
    {
        active.Remove(src);
        src.Stop();
        src.clip = null;
        src.gameObject.SetActive(false);
        available.Enqueue(src);
    }
    
    public void StopAll()
    {
        foreach (var src in active)
        {
            src.Stop();
            src.clip = null;
            src.gameObject.SetActive(false);
            available.Enqueue(src);
        }
        active.Clear();
    }
    
    public int ActiveCount => active.Count;
}
