/*
 * Exposes Unity's game time and frame delta as instance properties.
 */
using UnityEngine;

public class UnityTime
{
    public float Time => UnityEngine.Time.time;
    public float DeltaTime => UnityEngine.Time.deltaTime;
}
