/*
 * Registers this click target with TutorialTargetRegistry while enabled and unregisters it when
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialClickTarget : MonoBehaviour
{
    public string targetID;

    private void OnEnable()
    {
        TutorialTargetRegistry.RegisterClickTarget(this);
    }

    private void OnDisable()
    {
        TutorialTargetRegistry.UnregisterClickTarget(this);
    }
}
