/*
 * Shares one AudioSource through the static instance and plays clips on it with PlayOneShot. The
 * list overload is async void, so it returns to the caller at once. It then starts each clip after
 * waiting out the previous one's length, and waits out the last clip only when a callback is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

public class MafiaUISoundManager : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    public static MafiaUISoundManager instance;
    void Start()
    {
        if (instance != null && instance != this)
        {
            // Destroy on a component removes only that older component, not its GameObject.
            Destroy(instance);
        }
        instance = this;
    }
    

    public async void PlaySound(List<AudioClip> clips, [CanBeNull] Action callback)
    {
        foreach (var clip in clips)
        {
            audioSource.PlayOneShot(clip);
            if (clip!=clips.Last())
            {
                await Task.Delay(TimeSpan.FromSeconds(clip.length));
            }
        }
        
        if (callback!=null)
        {
            await Task.Delay(TimeSpan.FromSeconds(clips.Last().length));
            callback?.Invoke();
        }
    }
    public void PlaySound(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }
    
    
}
