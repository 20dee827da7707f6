using System;
using UnityEngine;

/// <summary>
/// What the popup sub-managers share: prefabs, containers and pool sizes set in the Inspector, and
/// at run time the coroutine runner and the slot that dialogs and banners take in turn.
/// </summary>
[Serializable]
public class PopupContext
{
    public bool AllowMultipleDialogs;
    [NonSerialized] public PopupExclusionGroup ExclusiveGroup = new PopupExclusionGroup();
    [NonSerialized] public MonoBehaviour CoroutineRunner;

    [Header("Prefabs")]
    public DialogPopup DialogPrefab;
    public LoadingPopup LoadingPrefab;
    public NotificationPopup NotificationPrefab;
    public ToastPopup ToastPrefab;
    public BannerPopup BannerPrefab;

    [Header("Containers")]
    public Transform DialogContainer;
    public Transform LoadingContainer;
    public Transform NotificationContainer;
    public Transform ToastContainer;
    public Transform BannerContainer;

    [Header("Pools")]
    public int DialogPoolInitialSize = 1;
    public int DialogPoolMaxSize = 5;
    public int LoadingPoolInitialSize = 1;
    public int LoadingPoolMaxSize = 2;
    public int NotificationPoolInitialSize = 1;
    public int NotificationPoolMaxSize = 3;
    public int ToastPoolInitialSize = 3;
    public int ToastPoolMaxSize = 6;
    public int BannerPoolInitialSize = 1;
    public int BannerPoolMaxSize = 2;

    [Header("Toasts")]
    public int MaxActiveToasts = 3;
    public float ToastSpawnDelay = 0.15f;
    public float ToastSlotHeight = 120f;
    public float ToastSpacing = 10f;
}
