using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Five-second "ready to talk" prompt. Accepting, rejecting or running out of time all end in
/// StopPanel.
/// </summary>
public class MafiaUIReadyToTalkPanel : MonoBehaviour
{
    public RTLTMPro.RTLTextMeshPro timerText;
    public GameObject Panel;

    public Action closePanel;

    public RectTransform rectTransform;

    public void StartPanel(Action ClosePanel)
    {
        // The callback is stored so StopPanel can run it exactly once, whichever way the panel
        // closes.
        closePanel = ClosePanel;
        Panel.SetActive(true);
        StartCoroutine(StartTimer(5));
    }


    public void ClickAccept()
    {
        MafiaUIGameManager.head.network.PostToServer_MicrophoneActivity(MafiaUIGameManager.head.ownerPlayer.index, true);
        StopPanel();
    }

    public void ClickReject()
    {
        MafiaUIGameManager.head.network.PostToServer_MicrophoneActivity(MafiaUIGameManager.head.ownerPlayer.index, false);
        StopPanel();
    }
    public void HideBoard()
    {
        if (Panel != null)
            Panel.SetActive(false);
    }
    public void StopPanel()
    {
        SelvoroLog.Log("__Close Ready Panel");
        HideBoard();
        // The callback is cleared before it is invoked, so if it calls StopPanel again, it does
        // not run twice.
        Action callback = closePanel;
        closePanel = null;
        callback?.Invoke();
    }

    // Coroutine for timer
    private IEnumerator StartTimer(float duration )
    {
        // Run the coroutine while the duration is greater than 0
        while (duration > 0)
        {
            // Calculate seconds remaining
            int seconds = Mathf.CeilToInt(duration);

            // Update the timer display with "00:SS" format
            timerText.text = string.Format("00:{0:00}", seconds);

            // Wait for 1 second using WaitForSeconds
            yield return new WaitForSeconds(1f);  // This allows real-time second decrement

            // Decrease the duration by 1 second after the yield
            duration--;
        }

        // When the timer ends, set the display to "00:00"
        timerText.text = "00:00";
        // A timeout closes the panel without sending any microphone choice to the server.
        StopPanel();
    }

}
