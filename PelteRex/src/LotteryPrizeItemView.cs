/*
 * Displays one lottery prize row: Bind sets its size, lock and highlight look from the unlock
 * state, fills the name and starts loading images. A main prize is always shown unlocked at the
 * taller size and loads a background, a banner and a floating animation image in sequence; other
 * prizes load only the background. Each image comes from a disk cache under the persistent data
 * folder or is downloaded through SelvoroManager and then saved there. A version counter lets a
 * newer Bind discard the results of an older load that is still running.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class LotteryPrizeItemView : MonoBehaviour
{
    // ============================================================
    // Texts
    // ============================================================
    [Header("Texts")]
    [SerializeField] private RTLTextMeshPro prizeNameText;

    // ============================================================
    // Images
    // ============================================================
    [FormerlySerializedAs("prizeIconImage")]
    [Header("Images")]
    [SerializeField] private Image bannerIconImage;
    [SerializeField] private Image prizeIconImage;
    [SerializeField] private Image prizeAnimationImage;

    [SerializeField] private GameObject particesObject;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private GameObject blueHighlight;

    // ============================================================
    // Visual
    // ============================================================
    [Header("Visual")]
    [SerializeField] private CanvasGroup canvasGroup;
    /// <summary>
    /// All sizing and scaling is skipped when this is unassigned.
    /// </summary>
    [SerializeField] private RectTransform root;

    // ============================================================
    // Animation
    // ============================================================
    [Header("Animation")]
    [SerializeField] private float floatDistance = 12f;
    /// <summary>
    /// With 12 and 2.5 the animation image rises 12 anchored units over 2.5 s and comes back, a 5 s
    /// cycle.
    /// </summary>
    [SerializeField] private float floatDuration = 2.5f;

    [SerializeField] private float scalePunch = 0.03f;

    [SerializeField] private float shakeDuration = 0.15f;
    [SerializeField] private float shakeStrength = 3f;
    [SerializeField] private int shakeVibrato = 8;

    [SerializeField] private Vector3 activeScale = new Vector3(0.95f, 0.95f, 1f);
    /// <summary>
    /// Applied to unlocked normal prizes other than the last unlocked one.
    /// </summary>
    [SerializeField] private Vector3 lastUnlockedScale = Vector3.one;
    [SerializeField] private Vector3 lockedScale = new Vector3(0.9f, 0.9f, 1f);

    [SerializeField] private float lockedAlpha = 0.3f;
    [SerializeField] private float normalAlpha = 1f;

    // ============================================================
    // Debug
    // ============================================================
    [Header("Debug")]
    [SerializeField] private bool enableLogs = true;

    // ============================================================
    // Size
    // ============================================================
    private readonly Vector2 mainPrizeSize = new Vector2(768f, 232f);
    private readonly Vector2 normalPrizeSize = new Vector2(768f, 156f);

    private Tween floatingTween;
    /// <summary>
    /// Incremented by each LoadPrizeIcon call; an async step applies its result only while its
    /// captured copy still equals this value.
    /// </summary>
    private int imageVersion;

    // ============================================================
    // PUBLIC API
    // ============================================================
    public void Bind(LotteryPrizeItemModel prizeItem,
                     LotteryPrizeUnlockState unlockState,
                     bool isMainPrize,
                     bool isLastUnlocked,
                     int currentTotalTickets,
                     int unlockThreshold)
    {
        Log($"Bind -> prizeName={prizeItem?.prize?.name}, " +
            $"unlockState={unlockState}, " +
            $"isMainPrize={isMainPrize}, " +
            $"isLastUnlocked={isLastUnlocked}, " +
            $"serverIsUnlock={prizeItem?.isUnlock}");

        // Applied synchronously before any image loads, so size and lock look are right while the
        // images are still missing.
        ApplyState(unlockState, isMainPrize, isLastUnlocked);
        LoadPrizeIcon(
            prizeItem?.prize?.assetBackground,
            prizeItem?.prize?.assetBannerMain,
            isMainPrize,
            prizeItem?.prize?.assetBannerAnimation);

        prizeNameText.text = prizeItem?.prize?.name ?? string.Empty;
    }

    // ============================================================
    // STATE LOGIC
    // ============================================================
    private void ApplyState(LotteryPrizeUnlockState state,
                            bool isMainPrize,
                            bool isLastUnlocked)
    {
        Log($"ApplyState -> state={state}, isMainPrize={isMainPrize}, isLastUnlocked={isLastUnlocked}");

        // ------------------------------------------------------------
        // Size
        // ------------------------------------------------------------
        if (root != null)
        {
            root.sizeDelta = isMainPrize ? mainPrizeSize : normalPrizeSize;
            Log($"Size set to: {root.sizeDelta}");
        }

        // ------------------------------------------------------------
        // HARD RULE → MAIN PRIZE
        // ------------------------------------------------------------
        if (isMainPrize)
        {
            // The main prize ignores the unlock state: never locked or highlighted, always full
            // alpha and activeScale.
            if (lockIcon != null) lockIcon.SetActive(false);
            if (blueHighlight != null) blueHighlight.SetActive(false);
            if (canvasGroup != null) canvasGroup.alpha = normalAlpha;
            if (root != null) root.localScale = activeScale;
            return;
        }

        // ------------------------------------------------------------
        // Normal Prizes
        // ------------------------------------------------------------
        switch (state)
        {
            case LotteryPrizeUnlockState.Locked:
                Log("Setting Locked state");
                if (lockIcon != null) lockIcon.SetActive(true);
                if (blueHighlight != null) blueHighlight.SetActive(false);
                if (canvasGroup != null) canvasGroup.alpha = lockedAlpha;
                if (root != null) root.localScale = lockedScale;
                break;

            // Any state other than Locked and Unlocked matches no case and keeps the previous lock
            // icon, alpha and scale.
            case LotteryPrizeUnlockState.Unlocked:
                Log("Setting Unlocked state");
                if (lockIcon != null) lockIcon.SetActive(false);
                if (canvasGroup != null) canvasGroup.alpha = normalAlpha;
                
                // Only the last unlocked prize gets the blue highlight and activeScale.
                if (isLastUnlocked)
                {
                    if (blueHighlight != null) blueHighlight.SetActive(true);
                    if (root != null) root.localScale = activeScale;
                }
                else
                {
                    if (blueHighlight != null) blueHighlight.SetActive(false);
                    if (root != null) root.localScale = lastUnlockedScale;
                }
                break;
        }
    }

    // ============================================================
    // IMAGE LOADER
    // ============================================================
    private async void LoadPrizeIcon(string iconUrl,string bannerUrl,
    bool isMainPrize, string animationBanner)
    {
        Log($"LoadPrizeIcon -> iconUrl={iconUrl}, bannerUrl={bannerUrl}");

        // Example: Bind for prize A takes version 1, a rebind for B takes version 2 before A's
        // download ends; A's load then finds imageVersion 2 and sets nothing.
        var version = ++imageVersion;

        // Images stay disabled until a sprite is actually set, so a sprite from the previous
        // binding never shows meanwhile.
        if (bannerIconImage != null) bannerIconImage.enabled = false;
        
        
        if (prizeIconImage != null)
        {
            prizeIconImage.enabled = false;
            prizeIconImage.gameObject.SetActive(isMainPrize);
        }

        if (prizeAnimationImage != null)
        {
            prizeAnimationImage.enabled = false;
            prizeAnimationImage.gameObject.SetActive(isMainPrize);
        }
        if (particesObject != null) particesObject.SetActive(isMainPrize);

        StopFloatingAnimation();

        await LoadAndSetImage(bannerIconImage, iconUrl, version);

        // this == null is Unity's destroyed-object check, so destruction during a download also
        // ends the sequence; non-main prizes stop after the first image.
        if (this == null || version != imageVersion || !isMainPrize)
            return;

        await LoadAndSetImage(prizeIconImage, bannerUrl, version);

        if (this == null || version != imageVersion)
            return;

        await LoadAndSetImage(prizeAnimationImage, animationBanner, version);

        // enabled becomes true only when LoadAndSetImage set a sprite, so a missing or failed
        // animation image never starts the float.
        if (this != null && version == imageVersion &&
            prizeAnimationImage != null && prizeAnimationImage.enabled)
        {
            PlayFloatingAnimation();
        }
    }

    /// <summary>
    /// Uses the cached file when it exists, otherwise downloads, shows and caches the bytes; a null
    /// image, blank URL or missing manager chain leaves the image disabled.
    /// </summary>
    private async Task LoadAndSetImage(Image targetImage, string imageUrl, int version)
    {
        if (targetImage == null || string.IsNullOrWhiteSpace(imageUrl))
        {
            return;
        }

        // Null when the URL does not resolve inside the persistent data folder; caching is then
        // skipped and the image is downloaded every time.
        var fullPath = GetCachePath(imageUrl);

        if (SelvoroManager.instance != null &&
            SelvoroManager.instance.fileManagerController != null &&
            SelvoroManager.instance.fileManagerController.fileManager != null)
        {
            if (fullPath != null &&
                SelvoroManager.instance.fileManagerController.fileManager.CheckForExistFile(fullPath))
            {
                var cachedSprite = SelvoroManager.instance.fileManagerController.fileManager
                    .GetSpriteFromFile(fullPath, 250, 250);
                    
                if (cachedSprite != null && this != null && version == imageVersion && targetImage != null)
                {
                    targetImage.sprite = cachedSprite;
                    targetImage.enabled = true;
                }
            }
            else if (SelvoroManager.instance.appApi != null)
            {
                var imageData = await SelvoroManager.instance.appApi.DownloadImageAsync(imageUrl);

                if (imageData != null && imageData.Length > 0)
                {
                    var sprite = Utility.ByteToSprite(imageData);
                        
                    // Re-checked after the await because the view may have been destroyed or
                    // rebound while the download ran.
                    if (sprite != null && this != null && version == imageVersion && targetImage != null)
                    {
                        targetImage.sprite = sprite;
                        targetImage.enabled = true;
                    }

                    // Bytes are cached even when the result was discarded as stale, so a later
                    // binding of the same URL finds the file.
                    if (fullPath != null)
                    {
                        SelvoroManager.instance.fileManagerController.fileManager.SaveByte(fullPath, imageData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves the URL as a relative path under Application.persistentDataPath, returning null
    /// when it lands outside that folder or is not a valid path.
    /// </summary>
    private static string GetCachePath(string imageUrl)
    {
        try
        {
            var basePath = Path.GetFullPath(Application.persistentDataPath);
            // Example with base /data: "img/a.png" gives /data/img/a.png and is returned;
            // "../x.png" normalises to /x.png and yields null.
            var fullPath = Path.GetFullPath(Path.Combine(basePath, imageUrl));
            // The trailing separator stops a sibling folder such as /data2 from passing the prefix
            // test for /data.
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.Ordinal) ? fullPath : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    // ============================================================
    // ANIMATION
    // ============================================================
    private void PlayFloatingAnimation()
    {
        if (prizeAnimationImage == null)
        {
            return;
        }

        var rect = prizeAnimationImage.rectTransform;

        // Kills the stored loop and any other tween on the rect, including the scale tween from
        // StopFloatingAnimation, so no two tweens drive it.
        floatingTween?.Kill();
        rect.DOKill();

        var startY = rect.anchoredPosition.y;
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, startY);

        // Loops of -1 repeat forever, Yoyo reverses each cycle, and SetUpdate(true) uses unscaled
        // time, so the float continues while Time.timeScale is 0.
        floatingTween = rect
            .DOAnchorPosY(startY + floatDistance, floatDuration)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetUpdate(true);
    }

    /// <summary>
    /// Killing leaves the image at its current Y rather than snapping back; only its scale eases to
    /// 1 over 0.15 s.
    /// </summary>
    private void StopFloatingAnimation()
    {
        floatingTween?.Kill();
        floatingTween = null;

        if (prizeAnimationImage != null)
        {
            prizeAnimationImage.rectTransform.DOScale(1f, 0.15f);
        }
    }

    private void Log(string message)
    {
        if (!enableLogs)
        {
            return;
        }

        SelvoroLog.Log($"[LotteryPrizeItemView] {message}");
    }
}
