/*
 * Switches between an online and an offline icon to follow NetworkConnectionCheck events. Going
 * online plays a scale punch, and going offline plays a sideways shake.
 */
using UnityEngine;
using DG.Tweening;

public class UIOnlineIndicator : MonoBehaviour
{
    public RectTransform iconOnline;
    public RectTransform iconOffline;

    void OnEnable()
    {
        // Subscribes only if the singleton already exists at enable time; otherwise the icons stay
        // unchanged until the next enable. The current state is applied at once, because the
        // events fire only on a change.
        if (NetworkConnectionCheck.Instance != null)
        {
            NetworkConnectionCheck.Instance.OnOnline += HandleOnline;
            NetworkConnectionCheck.Instance.OnOffline += HandleOffline;

            if (NetworkConnectionCheck.Instance.IsOnline)
                HandleOnline();
            else
                HandleOffline();
        }
    }
    void OnDisable()
    {
        if (NetworkConnectionCheck.Instance == null) return;
        NetworkConnectionCheck.Instance.OnOnline -= HandleOnline;
        NetworkConnectionCheck.Instance.OnOffline -= HandleOffline;
    }

    void HandleOnline()
    {
        iconOffline.gameObject.SetActive(false);
        iconOnline.gameObject.SetActive(true);

        // DOKill ends a running punch first, so quick flips do not stack scale offsets.
        iconOnline.DOKill();
        iconOnline.DOPunchScale(Vector3.one * 0.1f, 0.3f, 8, 1)
                  .SetEase(Ease.OutQuad);

        if (iconOnline.GetComponent<CanvasGroup>() is CanvasGroup cg)
            cg.DOFade(1, 0.2f);
    }

    void HandleOffline()
    {
        iconOnline.gameObject.SetActive(false);
        iconOffline.gameObject.SetActive(true);

        iconOffline.DOKill();
        // Shakes the anchored position up to 15 units sideways and not at all vertically, for 0.45
        // s.
        iconOffline.DOShakeAnchorPos(0.45f, new Vector2(15, 0), 18, 90, false)
                   .SetEase(Ease.OutQuad);

        if (iconOffline.GetComponent<CanvasGroup>() is CanvasGroup cg)
            cg.DOFade(1, 0.2f);
    }
}
