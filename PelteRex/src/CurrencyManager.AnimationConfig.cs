/*
 * Holds the tunable values that CurrencyAnimationManager reads for each icon's scatter, pause and
 * move phases. When no asset is assigned, the manager uses literal fallbacks equal to these
 * initial values.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// ScriptableObject configuration for currency animation settings.
/// Allows designers to tweak animation values without code changes.
/// </summary>
[CreateAssetMenu(fileName = "CurrencyAnimationConfig", menuName = "Currency/Animation Config")]
public class CurrencyAnimationConfig : ScriptableObject
{
    /// <summary>
    /// Each icon's start delay is this value times the icon's index, so with 0.05 the tenth icon
    /// (index 9) starts 0.45 seconds after the first.
    /// </summary>
    [Header("Spawn Settings")]
    [Range(0f, 0.2f)]
    public float DelayBetweenIcons = 0.05f;
    
    [Range(0f, 500f)]
    public float SpreadRadius = 150f;
    
    [Header("Scale Settings")]
    [Range(0.1f, 2f)]
    public float StartScale = 0.5f;
    
    [Range(0.5f, 3f)]
    public float MaxScale = 1.2f;
    
    [Range(0.1f, 2f)]
    public float EndScale = 0.8f;
    
    [Header("Animation Timings")]
    [Range(0.1f, 1f)]
    public float ScatterDuration = 0.3f;
    
    [Range(0f, 0.5f)]
    public float PauseDuration = 0.1f;
    
    [Range(0.3f, 2f)]
    public float MoveDuration = 0.6f;
    
    [Header("Animation Curves")]
    public Ease ScatterEase = Ease.OutQuad;
    
    public Ease MoveEase = Ease.InQuad;
    
    [Header("Bezier Path")]
    [Range(0f, 500f)]
    public float BezierCurveStrength = 200f;
}
