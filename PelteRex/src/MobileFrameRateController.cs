/*
 * Survives scene loads and, at startup and whenever the app regains focus or resumes, turns off
 * vsync so targetFrameRate takes effect, applies that rate and keeps the screen from sleeping.
 */
using UnityEngine;

public class MobileFrameRateController : MonoBehaviour
{
    [SerializeField]
    private int targetFrameRate = 60;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        ApplyFrameRate();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            ApplyFrameRate();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            ApplyFrameRate();
        }
    }

    private void ApplyFrameRate()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = targetFrameRate;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
}
