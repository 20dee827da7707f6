using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;

/// <summary>
/// Data class for currency animation configuration.
/// </summary>
[System.Serializable]
public class CurrencyAnimationItem
{
    public CurrencyType currencyType;
    public GameObject iconPrefab;
    public RectTransform targetUI;
    public CurrencyTargetUI targetUIController;
    public AudioClip collectSound;
    
    [Tooltip("Default spawn position in canvas space if not specified")]
    public Vector2 defaultSpawnPosition = Vector2.zero;
}

/// <summary>
/// Main manager for currency animation system.
/// Handles spawning and animating currency icons with scatter and move-to-target movement.
/// Singleton pattern for global access.
/// </summary>
public class CurrencyAnimationManager : MonoBehaviour
{
    public static CurrencyAnimationManager Instance { get; private set; }
    
    [SerializeField] private CurrencyAnimationConfig config;
    
    [SerializeField] private Canvas mainCanvas;
    [SerializeField] private List<CurrencyAnimationItem> currencyItems;
    
    [Header("Default Fallbacks")]
    [SerializeField] private Vector2 defaultSpawnPosition = Vector2.zero;
    [SerializeField] private Vector2 defaultTargetPosition = new Vector2(0, 500);
    
    [Header("Icon Count")]
    [SerializeField] private int defaultIconCount = 5;
    [SerializeField] private int minIconCount = 5;
    [SerializeField] private int maxIconCount = 20;
    
    private CurrencyIconPool _iconPool;
    private Camera _mainCamera;
    private RectTransform _canvasRect;
    private Dictionary<CurrencyType, CurrencyAnimationItem> _currencyMap;
    
    private void Awake()
    {
        // Singleton setup
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        
        // Try to find canvas if not assigned
        if (mainCanvas == null)
        {
            mainCanvas = FindFirstObjectByType<Canvas>();
            if (mainCanvas == null)
            {
                SelvoroLog.Error("CurrencyAnimationManager: No Canvas found!");
                // An early return here leaves _canvasRect, _iconPool and _currencyMap unset, so
                // every later Play call will fail.
                return;
            }
        }
        
        _canvasRect = mainCanvas.transform as RectTransform;
        // Screen Space Overlay canvases have no worldCamera, so Camera.main is used for
        // world-to-screen conversion.
        _mainCamera = mainCanvas.worldCamera != null ? mainCanvas.worldCamera : Camera.main;
        _iconPool = GetComponent<CurrencyIconPool>();
        
        if (_iconPool == null)
        {
            SelvoroLog.Error("CurrencyAnimationManager: CurrencyIconPool component not found!");
            return;
        }
        
        // Warn if config is missing
        if (config == null)
        {
            SelvoroLog.Warning("CurrencyAnimationManager: No config assigned, animations may not work properly!");
        }
        
        // Build currency lookup dictionary and prewarm pool
        _currencyMap = new Dictionary<CurrencyType, CurrencyAnimationItem>();
        foreach (var item in currencyItems)
        {
            if (item != null)
            {
                // If the list has duplicate currency types, the later entry replaces the earlier
                // one in the lookup.
                _currencyMap[item.currencyType] = item;
                
                // Prewarm icon prefab if assigned
                if (item.iconPrefab != null)
                {
                    _iconPool.PrewarmPool(item.iconPrefab);
                }
                else
                {
                    SelvoroLog.Warning($"Currency {item.currencyType} has no icon prefab assigned!");
                }
            }
        }
    }
    
    #region Public API
    
    /// <summary>
    /// Plays currency animation from world position to default currency UI.
    /// </summary>
    /// <param name="type">Currency type</param>
    /// <param name="worldPos">World position to spawn from</param>
    /// <param name="iconCount">Number of icons to spawn (clamped to the maximum; negative spawns none)</param>
    /// <param name="totalAmount">Total currency amount to distribute across all icons</param>
    public void PlayFromTransformToDefaultCurrencyPos(CurrencyType type, Vector3 worldPos, int iconCount, long totalAmount, long currentPlayerValue = 0, System.Action onComplete = null)
    {
        // Conversion here uses _mainCamera, which needs a camera to be available. A missing camera
        // makes this throw.
        Vector2 startPos = WorldToCanvasPos(worldPos);
        PlayInternal(type, startPos, iconCount, totalAmount, currentPlayerValue, null, null, onComplete);
    }
    
    /// <summary>
    /// Plays currency animation from source transform to specified target UI.
    /// </summary>
    /// <param name="type">Currency type</param>
    /// <param name="source">Source transform to spawn from</param>
    /// <param name="target">Target UI transform</param>
    /// <param name="iconCount">Number of icons to spawn (clamped to the maximum; negative spawns none)</param>
    /// <param name="totalAmount">Total currency amount to distribute across all icons</param>
    public void PlayFromTransformToTargetTransform(CurrencyType type, Transform source, Transform target, int iconCount, long totalAmount, long currentPlayerValue = 0, System.Action onComplete = null)
    {
        if (source == null)
        {
            SelvoroLog.Error("PlayFromTransformToTargetTransform: source is null!");
            return;
        }
        if (target == null)
        {
            SelvoroLog.Error("PlayFromTransformToTargetTransform: target is null!");
            return;
        }

        // The controller may sit on the target itself or on one of its parents. If neither has
        // one, this stays null and the target only gets a punch.
        var targetController = target.GetComponent<CurrencyTargetUI>() ?? target.GetComponentInParent<CurrencyTargetUI>();
        Vector2 startPos = WorldToCanvasPos(source.position);
        PlayInternal(type, startPos, iconCount, totalAmount, currentPlayerValue, target, targetController, onComplete);
    }
    
    /// <summary>
    /// Plays currency animation from world position to custom UI target.
    /// </summary>
    /// <param name="type">Currency type</param>
    /// <param name="worldPos">World position to spawn from</param>
    /// <param name="target">Target UI RectTransform</param>
    /// <param name="iconCount">Number of icons to spawn (clamped to the maximum; negative spawns none)</param>
    /// <param name="totalAmount">Total currency amount to distribute across all icons</param>
    public void PlayFromTransformToTargetRect(CurrencyType type, Vector3 worldPos, RectTransform target, int iconCount, long totalAmount, long currentPlayerValue = 0, System.Action onComplete = null)
    {
        if (target == null)
        {
            SelvoroLog.Error("PlayFromTransformToTargetRect: target is null!");
            return;
        }

        var targetController = target.GetComponent<CurrencyTargetUI>() ?? target.GetComponentInParent<CurrencyTargetUI>();
        Vector2 startPos = WorldToCanvasPos(worldPos);
        PlayInternal(type, startPos, iconCount, totalAmount, currentPlayerValue, target, targetController, onComplete);
    }
    
    /// <summary>
    /// Plays currency animation from UI source to default currency position.
    /// </summary>
    /// <param name="type">Currency type</param>
    /// <param name="sourceUI">Source UI RectTransform</param>
    /// <param name="iconCount">Number of icons to spawn (clamped to the maximum; negative spawns none)</param>
    /// <param name="totalAmount">Total currency amount to distribute across all icons</param>
    public void PlayFromUiRectToDefaultCurrencyPos(CurrencyType type, RectTransform sourceUI, int iconCount, int totalAmount, int currentPlayerValue = 0, System.Action onComplete = null)
    {
        if (sourceUI == null)
        {
            SelvoroLog.Error("PlayFromUiRectToDefaultCurrencyPos: sourceUI is null!");
            return;
        }
        Vector2 startPos = UIToCanvasPos(sourceUI);
        PlayInternal(type, startPos, iconCount, totalAmount, currentPlayerValue, null, null, onComplete);
    }
    
    /// <summary>
    /// Plays currency animation from UI source to specified target UI.
    /// </summary>
    /// <param name="type">Currency type</param>
    /// <param name="sourceUI">Source UI RectTransform</param>
    /// <param name="target">Target UI transform</param>
    /// <param name="iconCount">Number of icons to spawn (clamped to the maximum; negative spawns none)</param>
    /// <param name="totalAmount">Total currency amount to distribute across all icons</param>
    public void PlayFromUiRectToTargetTransform(CurrencyType type, RectTransform sourceUI, Transform target, int iconCount, long totalAmount, long currentPlayerValue = 0, System.Action onComplete = null)
    {
        if (sourceUI == null)
        {
            SelvoroLog.Error("PlayFromUiRectToTargetTransform: sourceUI is null!");
            return;
        }
        if (target == null)
        {
            SelvoroLog.Error("PlayFromUiRectToTargetTransform: target is null!");
            return;
        }
        
        var targetController = target.GetComponent<CurrencyTargetUI>() ?? target.GetComponentInParent<CurrencyTargetUI>();
        Vector2 startPos = UIToCanvasPos(sourceUI);
        PlayInternal(type, startPos, iconCount, totalAmount, currentPlayerValue, target, targetController, onComplete);
    }
    
    /// <summary>
    /// Plays currency animation from UI source to custom UI target.
    /// </summary>
    /// <param name="type">Currency type</param>
    /// <param name="sourceUI">Source UI RectTransform</param>
    /// <param name="target">Target UI RectTransform</param>
    /// <param name="iconCount">Number of icons to spawn (clamped to the maximum; negative spawns none)</param>
    /// <param name="totalAmount">Total currency amount to distribute across all icons</param>
    public void PlayFromUiRectToTargetRect(CurrencyType type, RectTransform sourceUI, RectTransform target, int iconCount, long totalAmount, long currentPlayerValue = 0, System.Action onComplete = null)
    {
        if (sourceUI == null)
        {
            SelvoroLog.Error("PlayFromUiRectToTargetRect: sourceUI is null!");
            return;
        }
        if (target == null)
        {
            SelvoroLog.Error("PlayFromUiRectToTargetRect: target is null!");
            return;
        }
        
        var targetController = target.GetComponent<CurrencyTargetUI>() ?? target.GetComponentInParent<CurrencyTargetUI>();
        Vector2 startPos = UIToCanvasPos(sourceUI);
        PlayInternal(type, startPos, iconCount, totalAmount, currentPlayerValue, target, targetController, onComplete);
    }
    
    #endregion
    
    #region Helper Methods
    
    private Vector2 WorldToCanvasPos(Vector3 worldPos)
    {
        Vector2 screenPoint = _mainCamera.WorldToScreenPoint(worldPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _canvasRect, 
            screenPoint, 
            mainCanvas.worldCamera, 
            out Vector2 localPoint
        );
        return localPoint;
    }
    
    private Vector2 UIToCanvasPos(RectTransform sourceUI)
    {
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(
            mainCanvas.worldCamera, 
            sourceUI.position
        );
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _canvasRect,
            screenPos,
            mainCanvas.worldCamera,
            out Vector2 localPoint
        );
        return localPoint;
    }
    
    private void PlayInternal(
        CurrencyType type, 
        Vector2 startPos, 
        int iconCount, 
        long totalAmount,
        long currentPlayerValue,
        Transform customTarget, 
        CurrencyTargetUI customController,
        System.Action onComplete)
    {
        // Validate inputs
        if (!ValidateAndGetItem(type, out var item)) return;
        
        // Validate and clamp icon count
        if (iconCount < 0)
        {
            iconCount = 0;
        }
        else if (iconCount > maxIconCount)
        {
            iconCount = maxIconCount;
        }
        
        SpawnAndAnimate(startPos, item, iconCount, totalAmount, currentPlayerValue, customTarget, customController, onComplete);
    }
    
    private bool ValidateAndGetItem(CurrencyType type, out CurrencyAnimationItem item)
    {
        if (!_currencyMap.TryGetValue(type, out item))
        {
            SelvoroLog.Error($"Currency type {type} not configured in manager!");
            return false;
        }
        
        if (item.iconPrefab == null)
        {
            SelvoroLog.Error($"Currency {type} has no icon prefab assigned!");
            return false;
        }
        
        return true;
    }
    
    private void SpawnAndAnimate(
        Vector2 startPos,
        CurrencyAnimationItem item,
        long iconCount,
        long totalAmount,
        long currentPlayerValue,
        Transform customTarget,
        CurrencyTargetUI customController,
        System.Action onComplete)
    {
        // With zero icons there is nothing to animate. The caller still gets onComplete and the
        // menu balance is refreshed, so the reward flow never stalls.
        if (iconCount <= 0)
        {
            onComplete?.Invoke();
            RefreshUserMainUnitAfterAnimation();
            return;
        }

        var resolvedTarget = customTarget != null ? customTarget : item.targetUI;
        // An explicit target with no controller of its own must not fall back to the item's
        // controller. Otherwise the amount would be credited to a counter the icons don't fly to.
        var resolvedController = customController != null
            ? customController
            : (customTarget == null ? item.targetUIController : null);
        // When a target has no controller it only gets the punch effect on arrival, with no amount
        // update.
        var punchRawTarget = resolvedController == null && resolvedTarget != null;

        // This runs before any icon arrives, so the counter starts from currentPlayerValue and
        // each arrival adds its share on top.
        if (resolvedController != null)
            resolvedController.PrepareForAnimation(currentPlayerValue);

        int completedCount = 0;
        // The total is split into equal shares, and the last icon also takes the remainder. For
        // example, 103 over 5 icons gives 20, 20, 20, 20, 23, so the sum always equals
        // totalAmount.
        long baseAmountPerIcon = totalAmount / iconCount;
        long remainder = totalAmount % iconCount;

        for (int i = 0; i < iconCount; i++)
        {
            int index = i;
            long thisIconAmount = baseAmountPerIcon + (index == iconCount - 1 ? remainder : 0);
            // Spawns are staggered by DelayBetweenIcons. With the 0.05 s fallback, icon 4 starts
            // 0.2 s after icon 0. The last argument makes the delay ignore Time.timeScale, so it
            // still runs while the game is paused.
            DOVirtual.DelayedCall(config != null ? i * config.DelayBetweenIcons : i * 0.05f, () =>
            {
                AnimateSingleIcon(startPos, item, thisIconAmount, resolvedTarget, resolvedController, punchRawTarget, () =>
                {
                    // Icons finish in any order, so the callbacks are counted. onComplete and the
                    // refresh fire once, after the last icon is done.
                    completedCount++;
                    if (completedCount >= iconCount)
                    {
                        onComplete?.Invoke();
                        RefreshUserMainUnitAfterAnimation();
                    }
                });
            }, true);
        }
    }

    private void RefreshUserMainUnitAfterAnimation()
    {
        // This assumes SelvoroManager, the main menu panel and its MainMenuPanel component all exist.
        // If any is missing, this line throws at the end of every animation.
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelMainMenu20].gameObject.GetComponent<MainMenuPanel>().GetUserMainUnit().Forget();
    }
    
    /// <summary>
    /// Animates a single currency icon through the full sequence: scatter → pause → move to target.
    /// </summary>
    private void AnimateSingleIcon(Vector2 startPos, CurrencyAnimationItem item, long thisIconAmount, Transform target, CurrencyTargetUI targetController, bool punchRawTarget, System.Action onComplete)
    {
        if (_iconPool == null || item.iconPrefab == null)
        {
            SelvoroLog.Error("AnimateSingleIcon: Pool or prefab is null!");
            onComplete?.Invoke();
            return;
        }
        
        RectTransform icon = _iconPool.Get(item.iconPrefab, _canvasRect);
        if (icon == null)
        {
            SelvoroLog.Error("Failed to get icon from pool!");
            onComplete?.Invoke();
            return;
        }
        
        // Setup starting position
        icon.anchoredPosition = startPos;
        // Every pooled icon is reset to its start position and scale, because it may come back
        // from the pool with its state from the last run.
        icon.localScale = Vector3.one * (config != null ? config.StartScale : 0.5f);
        
        // Calculate scatter position within radius
        float radius = config != null ? config.SpreadRadius : 150f;
        Vector2 scatterOffset = UnityEngine.Random.insideUnitCircle * radius;
        Vector2 scatterPos = startPos + scatterOffset;
        
        // Calculate target position in canvas space
        Vector3 targetPos = target != null 
            ? target.position 
            : (Vector3)defaultTargetPosition;
        
        Vector2 targetPosCanvas;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _canvasRect,
            RectTransformUtility.WorldToScreenPoint(mainCanvas.worldCamera, targetPos),
            mainCanvas.worldCamera,
            out targetPosCanvas
        );
        
        // Bezier curve control point (for potential path animation)
        float curveStrength = config != null ? config.BezierCurveStrength : 200f;
        // controlPoint is computed but not used. The move phase is a straight DOAnchorPos tween.
        Vector2 midPoint = (scatterPos + targetPosCanvas) / 2;
        Vector2 controlPoint = midPoint + new Vector2(
            UnityEngine.Random.Range(-curveStrength, curveStrength), 
            UnityEngine.Random.Range(curveStrength * 0.5f, curveStrength)
        );
        
        // Create animation sequence: scatter → pause → move to target
        Sequence seq = DOTween.Sequence();
        
        // Phase 1: Scatter outward with scale bounce
        float scatterDuration = config != null ? config.ScatterDuration : 0.3f;
        float maxScale = config != null ? config.MaxScale : 1.2f;
        Ease scatterEase = config != null ? config.ScatterEase : Ease.OutQuad;
        
        seq.Append(icon.DOAnchorPos(scatterPos, scatterDuration).SetEase(scatterEase));
        // Joined tweens run alongside the preceding Append, so the move and the scale grow share
        // scatterDuration.
        seq.Join(icon.DOScale(maxScale, scatterDuration).SetEase(Ease.OutBack));
        
        // Phase 2: Brief pause (visual anchor)
        float pauseDuration = config != null ? config.PauseDuration : 0.1f;
        seq.AppendInterval(pauseDuration);
        
        // Phase 3: Move to target with scale shrink
        float moveDuration = config != null ? config.MoveDuration : 0.6f;
        float endScale = config != null ? config.EndScale : 0.8f;
        Ease moveEase = config != null ? config.MoveEase : Ease.InQuad;
        
        seq.Append(icon.DOAnchorPos(targetPosCanvas, moveDuration).SetEase(moveEase));
        seq.Join(icon.DOScale(endScale, moveDuration));
        
        // Phase 4: Cleanup and callback
        seq.OnComplete(() =>
        {
            // Play collect sound if assigned
            if (item.collectSound != null && _mainCamera != null)
            {
                // The sound plays once for each icon, so ten icons play it ten times.
                PlaySound(item.collectSound, _mainCamera.transform.position);
            }
            
            if (targetController != null)
            {
                targetController.OnCurrencyArrived(thisIconAmount);
            }
            else if (punchRawTarget && target != null)
            {
                CurrencyTargetUI.PlayPunchOn(target);
            }
            
            // Return icon to pool
            _iconPool.Return(item.iconPrefab, icon);
            
            // Notify completion
            onComplete?.Invoke();
        });
        
        seq.Play();
    }
    
    /// <summary>
    /// Plays audio clip at specified world position.
    /// Uses SoundManager if available, falls back to AudioSource.PlayClipAtPoint.
    /// </summary>
    private void PlaySound(AudioClip audioClip, Vector3 position)
    {
        // Try to use SoundManager first (preferred method)
        if (SoundManager.Instance != null)
        {
            // SoundManager plays the clip without a position, so only the fallback uses the camera
            // position.
            SoundManager.Instance.Play(audioClip, 1.0f, 0.0f);
        }
        else
        {
            // Fallback to Unity's built-in method
            AudioSource.PlayClipAtPoint(audioClip, position);
        }
    }
    
    #endregion
}
