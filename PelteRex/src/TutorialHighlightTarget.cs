/*
 * Registers this highlight target with TutorialTargetRegistry while enabled and unregisters it
 * when disabled.
 */
using UnityEngine;

public class TutorialHighlightTarget : MonoBehaviour
{
    public string targetID;

    private void OnEnable()
    {
        TutorialTargetRegistry.RegisterHighlightTarget(this);
    }

    private void OnDisable()
    {
        TutorialTargetRegistry.UnregisterHighlightTarget(this);
    }
}
