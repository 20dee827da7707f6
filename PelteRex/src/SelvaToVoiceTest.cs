using UnityEngine;

/// <summary>
/// Test component for SelvaTo voice, built on <see cref="MediaStreamController"/>.
/// </summary>
/// <remarks>
/// Usage: Add to a GameObject in Unity Editor for testing.
/// </remarks>
[AddComponentMenu("Selvoro/Voice/SelvaTo Voice Test")]
public class SelvaToVoiceTest : MediaStreamController
{
    /// <summary>
    /// Singleton instance accessor.
    /// </summary>
    public static new SelvaToVoiceTest Instance => MediaStreamController.Instance as SelvaToVoiceTest;
}
