/*
 * Shows a reconnect panel while the network check reports offline, for games whose
 * ActiveGame.GameMode is 32. Start waits for the NetworkConnectionCheck singleton, hides the panel
 * and its children at zero alpha, then subscribes. ShowReconnect fades the panel in and starts
 * looping fades on each child. HideReconnect fades the panel out and resets the children. Both
 * share isAnimating, which drops a second show request while one is still running.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;

public class OnlineModeGame : MonoBehaviour
{
    public GameObject reconnectPanel;

    private CanvasGroup cg;

    private bool isAnimating = false;

    IEnumerator Start()
    {
        // Waiting on the singleton lets this component start even if NetworkConnectionCheck has
        // not yet run Awake.
        yield return new WaitUntil(() => NetworkConnectionCheck.Instance != null);

        cg = reconnectPanel.GetComponent<CanvasGroup>();
        reconnectPanel.SetActive(false);
        cg.alpha = 0f;

        foreach (Transform child in reconnectPanel.transform)
        {
            CanvasGroup c = child.GetComponent<CanvasGroup>();
            if (c != null) c.alpha = 0f;
        }

        if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode == 32)
        {
            NetworkConnectionCheck.Instance.OnOffline += ShowReconnect;
            NetworkConnectionCheck.Instance.OnOnline += HideReconnect;

            // The check raises events only on a change, so without this call a game that opens
            // while already offline would never show the panel.
            if (!NetworkConnectionCheck.Instance.IsOnline)
                ShowReconnect();
        }
    }
    void OnDisable()
    {
        // If the singleton is gone there is nothing to unsubscribe from.
        if (NetworkConnectionCheck.Instance == null) return;
        NetworkConnectionCheck.Instance.OnOffline -= ShowReconnect;
        NetworkConnectionCheck.Instance.OnOnline -= HideReconnect;
    }

    void ShowReconnect()
    {
        if (isAnimating) return;
        isAnimating = true;

        SelvoroLog.Log("ShowPanel");
        reconnectPanel.SetActive(true);
        cg.DOKill();
        cg.alpha = 0f;

        cg.DOFade(1f, 0.35f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            AnimateChildren();
            isAnimating = false;
        });
    }

    void HideReconnect()
    {
        if (!reconnectPanel.activeSelf) return;
        // DOKill stops a running show fade without calling its OnComplete, so isAnimating stays
        // true until this fade's OnComplete clears it.
        isAnimating = true;

        SelvoroLog.Log("HidePanel");
        cg.DOKill();

        cg.DOFade(0f, 0.25f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            reconnectPanel.SetActive(false);
            // Children return to alpha 0 so the next show starts with them invisible.
            foreach (Transform child in reconnectPanel.transform)
            {
                CanvasGroup c = child.GetComponent<CanvasGroup>();
                if (c != null) c.alpha = 0f;
            }

            isAnimating = false;
        });
    }

    void AnimateChildren()
    {
        SelvoroLog.Log($"AnimateChildren called. Panel alpha: {cg.alpha}");

        foreach (Transform child in reconnectPanel.transform)
        {
            CanvasGroup c = child.GetComponent<CanvasGroup>();
            if (c == null)
            {
                SelvoroLog.Log($"Child {child.name} has NO CanvasGroup!");
                continue;
            }
            SelvoroLog.Log($"Animating child: {child.name}, initial alpha: {c.alpha}");

            // Killing earlier tweens first keeps repeated shows from stacking extra infinite loops
            // or punch offsets on a child.
            child.DOKill();
            c.DOKill();

            child.localScale = Vector3.one;
            c.alpha = 0f;

            // SetLoops(-1) with Yoyo makes the child pulse between 0 and 1 alpha, one second each
            // way, until its tweens are killed.
            c.DOFade(1f, 1f)
             .SetEase(Ease.OutQuad).SetLoops(-1, LoopType.Yoyo);
            
            child.DOPunchScale(Vector3.one * 0.07f, 0.35f, 10, 1f)
                 .SetEase(Ease.OutQuad);
        }
    }
}
