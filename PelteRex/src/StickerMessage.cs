/*
 * Shows either a sticker or a shortened chat message over one seat, identified by MyPlayerIndex.
 * Each show call hides the other kind of content, activates the object, and restarts a coroutine.
 * The coroutine pops the bubble in with a tween, holds it for two seconds, then shrinks it back to
 * zero scale.
 */
using System.Collections;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class StickerMessage : MonoBehaviour
{
    public Image sticker;

    public Animator anim;

    public int MyPlayerIndex;
    public Ease Defult_Ease = Ease.OutElastic;

    [Header("Chat text")]
    [Tooltip("Optional RTL or TextMeshPro on this seat. Leave empty and chat text stays off the table.")]
    public RTLTextMeshPro messageText;

    [Tooltip("Characters shown on the seat. 0 shows the full message.")]
    public int textPreviewLength = 30;

    void Start()
    {
        gameObject.SetActive(false);
        if (anim != null) anim.speed = 0f;
    }

    public void StartShow(Sprite StickerIcon)
    {
        SetTextVisible(false);
        SetStickerVisible(true);
        gameObject.SetActive(true);
        RestartIntro();
        sticker.sprite = StickerIcon;
    }

    /// <summary>
    /// Returns without showing anything when no text component is set or when the trimmed message
    /// is empty.
    /// </summary>
    public void StartShowText(string body)
    {
        if (messageText == null)
        {
            return;
        }

        string preview = TrimPreview(body, textPreviewLength);
        if (string.IsNullOrEmpty(preview))
        {
            return;
        }

        SetStickerVisible(false);
        messageText.text = preview;
        SetTextVisible(true);
        gameObject.SetActive(true);
        RestartIntro();
    }

    private void RestartIntro()
    {
        // Stopping earlier coroutines first means a new message restarts the two-second hold
        // instead of being shrunk early by an older coroutine.
        StopAllCoroutines();
        StartCoroutine(Intro());
    }

    private void SetStickerVisible(bool visible)
    {
        // Skipped when the image sits on this root object, because deactivating it would hide the
        // whole bubble.
        if (sticker == null || sticker.gameObject == gameObject)
        {
            return;
        }

        sticker.gameObject.SetActive(visible);
    }

    private void SetTextVisible(bool visible)
    {
        if (messageText == null || messageText.gameObject == gameObject)
        {
            return;
        }

        messageText.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Example: the body "  hello world " with a limit of 5 gives "hello..."; a limit of 0 or less
    /// returns the whole trimmed text.
    /// </summary>
    private static string TrimPreview(string body, int limit)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return string.Empty;
        }

        string trimmed = body.Trim();
        if (limit <= 0 || trimmed.Length <= limit)
        {
            return trimmed;
        }

        return trimmed.Substring(0, limit) + "...";
    }

    public void StopShow()
    {
        gameObject.SetActive(false);
        anim.speed = 0f;
    }

    public IEnumerator Intro()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(1, 0.5f).SetEase(Defult_Ease);
        yield return new WaitForSeconds(2);
        transform.DOScale(0, 0.25f).SetEase(Ease.Flash);
    }
}
