/*
 * Base for animated popups: Show and Hide set the visible, animating and input-blocking state,
 * then hand the motion to the subclass's PlayShowAnimation or PlayHideAnimation. Those must end by
 * calling InvokeOnShowCompleted or InvokeOnHideCompleted; until one runs, IsAnimating stays true
 * and further Show or Hide calls are ignored. A Hide that arrives during the show animation is
 * remembered and run as soon as the show completes. HideImmediate and ResetState skip animation by
 * killing tweens on the rect and canvas group.
 */
using System;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public abstract class PopupBase : MonoBehaviour
{
    [SerializeField] protected RectTransform popupRect;
    [SerializeField] protected CanvasGroup canvasGroup;
    [SerializeField] protected UnityEngine.UI.Button backgroundButton;
    
    [SerializeField] protected float animationDuration = 0.3f;
    [SerializeField] protected Ease showEase = Ease.OutBack;
    [SerializeField] protected Ease hideEase = Ease.InBack;
    
    [SerializeField] protected bool closeOnBackgroundClick = true;
    
    public bool IsVisible { get; protected set; }
    public bool IsAnimating { get; protected set; }
    
    protected bool isShowAnimationRunning;
    protected bool pendingHideRequested;
    
    /// <summary>
    /// Falls back to components on this object, adding a CanvasGroup if none exists, before
    /// ResetVisualState uses both.
    /// </summary>
    protected virtual void Awake()
    {
        if (popupRect == null)
            popupRect = GetComponent<RectTransform>();
        
        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();
            
        if (canvasGroup == null)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        
        // The listener is added only if closeOnBackgroundClick is set at Awake; turning it on
        // later does not add it.
        if (backgroundButton != null && closeOnBackgroundClick)
            backgroundButton.onClick.AddListener(OnBackgroundClicked);
        
        ResetVisualState();
    }
    
    protected virtual void OnDestroy()
    {
        DOTween.Kill(popupRect);
        DOTween.Kill(canvasGroup);
    }
    
    public virtual void Show()
    {
        // Show is ignored while any animation runs, including a hide, so it never interrupts one.
        if (IsAnimating) return;
        
        pendingHideRequested = false;
        gameObject.SetActive(true);
        IsAnimating = true;
        isShowAnimationRunning = true;
        IsVisible = true;
        
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        
        PlayShowAnimation();
    }
    
    public virtual void Hide()
    {
        // A Hide during the show animation is deferred; InvokeOnShowCompleted calls Hide again
        // once the show ends.
        if (isShowAnimationRunning)
        {
            pendingHideRequested = true;
            return;
        }
        
        if (IsAnimating || !IsVisible) return;
        
        IsAnimating = true;
        
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        
        PlayHideAnimation();
    }
    
    /// <summary>
    /// Unlike ResetState, this raises OnHideCompleted and keeps the subscribers; ResetState fires
    /// nothing and clears both events, so handlers must be re-added before the next Show.
    /// </summary>
    public virtual void HideImmediate()
    {
        DOTween.Kill(popupRect);
        DOTween.Kill(canvasGroup);
        
        ResetVisualState();
        IsVisible = false;
        IsAnimating = false;
        isShowAnimationRunning = false;
        pendingHideRequested = false;
        OnHideCompleted?.Invoke();
    }
    
    public event Action OnShowCompleted;
    public event Action OnHideCompleted;
    
    protected void InvokeOnShowCompleted()
    {
        IsAnimating = false;
        isShowAnimationRunning = false;
        OnShowCompleted?.Invoke();
        
        if (pendingHideRequested)
        {
            pendingHideRequested = false;
            Hide();
        }
    }
    
    protected void InvokeOnHideCompleted()
    {
        IsAnimating = false;
        IsVisible = false;
        OnHideCompleted?.Invoke();
    }
    
    protected virtual void OnBackgroundClicked()
    {
        // Play background click sound
        PopupSoundManager.Instance?.PlayBackgroundClick();
        
        if (closeOnBackgroundClick)
            Hide();
    }
    
    protected abstract void PlayShowAnimation();
    protected abstract void PlayHideAnimation();
    
    public virtual void ResetState()
    {
        DOTween.Kill(popupRect);
        DOTween.Kill(canvasGroup);
        
        ResetVisualState();
        IsVisible = false;
        IsAnimating = false;
        isShowAnimationRunning = false;
        pendingHideRequested = false;
        
        OnShowCompleted = null;
        OnHideCompleted = null;
    }
    
    /// <summary>
    /// Leaves the popup transparent, not blocking input and at full scale; subclasses may extend
    /// it.
    /// </summary>
    protected virtual void ResetVisualState()
    {
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        popupRect.localScale = Vector3.one;
    }
}
