/*
 * Runs a shot animation through Animator speed alone: Start and Stop freeze it at zero, Play runs
 * it at one; Stop also resets each listed RectTransform to unit scale and reactivates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MafiaUIKillByShotEffect : MonoBehaviour
{
    [SerializeField]
    private Animator _anim;
    
    [SerializeField]
    private List<RectTransform> rectTransforms = new List<RectTransform>();

    void Start()
    {
        _anim.speed = 0;
    }
    
    public void Play()
    {
        _anim.speed = 1;
    }

    public void Stop()
    {
        _anim.speed = 0;

        foreach (var item in rectTransforms)
        {
            item.localScale = Vector3.one;
            item.gameObject.SetActive(true);
        }
    }
}
