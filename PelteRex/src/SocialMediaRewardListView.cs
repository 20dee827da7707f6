/*
 * Builds the list of reward rows from a controller and relays each row's callbacks back to that
 * controller. On enable it subscribes to the controller's load, claim-success and error events,
 * and rebuilds at once if data has already loaded. On disable it stops tweens and unsubscribes.
 * Each rebuild destroys the old rows, then instantiates one view per non-null item with a matched
 * local icon and a scale-in tween staggered by index. A successful claim plays a coin animation
 * from the claimed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Selvoro.Model.SocialMediaReward;
using UnityEngine;

/// <summary>
/// Inspector entry that maps an item's icon key to a bundled sprite.
/// </summary>
[Serializable]
public class SocialMediaRewardLocalIcon
{
    public string key;
    public Sprite sprite;
}

public class SocialMediaRewardListView : MonoBehaviour
{
    [SerializeField] private SocialMediaRewardController controller;
    [SerializeField] private Transform content;
    [SerializeField] private SocialMediaRewardItemView itemPrefab;
    [SerializeField] private GameObject emptyStatePanel;
    [SerializeField] private List<SocialMediaRewardLocalIcon> localIcons = new List<SocialMediaRewardLocalIcon>();
    [SerializeField] private Sprite fallbackIcon;

    [Header("Animation Settings")]
    [SerializeField] private float animationDuration = 0.35f;
    [SerializeField] private float staggeredDelayStep = 0.06f;
    [SerializeField] private Ease animationEase = Ease.OutBack;

    /// <summary>
    /// Views created by the last Rebuild; entries can read as null once Unity destroys them, so
    /// every loop checks each one.
    /// </summary>
    private readonly List<SocialMediaRewardItemView> _spawned = new List<SocialMediaRewardItemView>();

    private void OnEnable()
    {
        if (controller == null)
        {
            return;
        }

        controller.OnStateLoaded += HandleStateLoaded;
        controller.OnClaimSucceeded += HandleClaimSucceeded;
        controller.OnError += HandleError;

        // Covers data that loaded while this view was disabled and not subscribed to events.
        if (controller.HasLoaded)
        {
            HandleStateLoaded(controller.Items);
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < _spawned.Count; i++)
        {
            if (_spawned[i] != null)
            {
                // Stops the scale tweens so they do not keep acting on rows after disable.
                _spawned[i].transform.DOKill();
            }
        }

        if (controller == null)
        {
            return;
        }

        controller.OnStateLoaded -= HandleStateLoaded;
        controller.OnClaimSucceeded -= HandleClaimSucceeded;
        controller.OnError -= HandleError;
    }

    private void HandleStateLoaded(IReadOnlyList<SocialMediaRewardItem> items)
    {
        Rebuild(items);
    }

    private void HandleClaimSucceeded(SocialMediaRewardItem claimed, IReadOnlyList<SocialMediaRewardItem> items)
    {
        PlayRewardFx(claimed);
    }

    private void HandleError(int code, string message)
    {
        // An error with no message, or with no popup manager present, produces no toast.
        if (PopupManager.Instance == null || string.IsNullOrEmpty(message))
        {
            return;
        }

        PopupManager.Instance.ShowToast(message, 2f);
    }

    private void Rebuild(IReadOnlyList<SocialMediaRewardItem> items)
    {
        for (int i = 0; i < _spawned.Count; i++)
        {
            if (_spawned[i] != null)
            {
                _spawned[i].transform.DOKill();
                Destroy(_spawned[i].gameObject);
            }
        }
        _spawned.Clear();

        // A null list counts as empty and shows the empty-state panel.
        bool empty = items == null || items.Count == 0;
        if (emptyStatePanel != null)
        {
            emptyStatePanel.SetActive(empty);
        }

        if (empty || itemPrefab == null || content == null)
        {
            return;
        }

        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item == null)
            {
                continue;
            }

            var view = Instantiate(itemPrefab, content);
            var icon = ResolveLocalIcon(item);
            // Each row's initial interactivity comes from the controller, looked up by its item
            // id.
            bool interactable = controller != null && controller.CanInteract(item.id);
            view.Bind(item, icon, fallbackIcon, OpenFollow, ClaimAsync, interactable);

            // Rows start at zero scale and grow to full size. With the defaults, index 3 starts
            // after 0.18 s and finishes at 0.53 s, and skipped null items still advance the index.
            // SetUpdate(true) runs the tween on unscaled time, so it plays even when
            // Time.timeScale is 0.
            view.transform.localScale = Vector3.zero;
            view.transform.DOScale(Vector3.one, animationDuration)
                .SetEase(animationEase)
                .SetDelay(i * staggeredDelayStep)
                .SetUpdate(true);

            _spawned.Add(view);
        }
    }

    private bool OpenFollow(int id)
    {
        return controller != null && controller.OpenFollowLink(id);
    }

    private async Task ClaimAsync(int id)
    {
        if (controller == null)
        {
            return;
        }

        // Every row is disabled during the claim and re-enabled afterwards according to controller
        // state. If controller.ClaimAsync throws, RefreshInteractable is skipped and the exception
        // reaches the row's TryAutoClaimAsync.
        SetAllInteractable(false);
        await controller.ClaimAsync(id);
        RefreshInteractable();
    }

    private void RefreshInteractable()
    {
        for (int i = 0; i < _spawned.Count; i++)
        {
            var view = _spawned[i];
            if (view == null)
            {
                continue;
            }

            bool interactable = controller != null && controller.CanInteract(view.ItemId);
            view.SetInteractable(interactable);
        }
    }

    private void SetAllInteractable(bool interactable)
    {
        for (int i = 0; i < _spawned.Count; i++)
        {
            if (_spawned[i] != null)
            {
                _spawned[i].SetInteractable(interactable);
            }
        }
    }

    private Sprite ResolveLocalIcon(SocialMediaRewardItem item)
    {
        // A null result sends the row to its cache or download path using item.icon.
        if (item == null || item.IsRemoteIcon || string.IsNullOrEmpty(item.icon))
        {
            return null;
        }

        if (localIcons == null)
        {
            return null;
        }

        for (int i = 0; i < localIcons.Count; i++)
        {
            var entry = localIcons[i];
            // The key match is case-insensitive, and the first matching entry wins.
            if (entry != null && !string.IsNullOrEmpty(entry.key) &&
                string.Equals(entry.key, item.icon, StringComparison.OrdinalIgnoreCase))
            {
                return entry.sprite;
            }
        }

        return null;
    }

    private void PlayRewardFx(SocialMediaRewardItem claimed)
    {
        if (claimed == null || CurrencyAnimationManager.Instance == null)
        {
            return;
        }

        SocialMediaRewardItemView source = null;
        for (int i = 0; i < _spawned.Count; i++)
        {
            if (_spawned[i] != null && _spawned[i].ItemId == claimed.id)
            {
                source = _spawned[i];
                break;
            }
        }

        // Falls back to the list's own position when no spawned row has the claimed id.
        Vector3 anchor = source != null ? source.FxWorldPosition : transform.position;
        // The coin count is the reward clamped to 1..10 (250 gives 10, 0 gives 1), while the full
        // amount is still passed as the value.
        int coinCount = Mathf.Clamp(claimed.rewardAmount, 1, 10);
        long currentValue = GetCurrentPlayerValue(claimed.mainUnitId);

        CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
            ToCurrencyType(claimed.mainUnitId),
            anchor,
            coinCount,
            claimed.rewardAmount,
            currentValue);
    }

    private static CurrencyType ToCurrencyType(byte mainUnitId)
    {
        // Unit ids are taken as 1-based: with three enum values, id 3 gives index 2, while id 4
        // (past the end) and id 0 both give index 0.
        int currencyIndex = mainUnitId - 1;
        if (currencyIndex < 0)
        {
            currencyIndex = 0;
        }

        int max = Enum.GetValues(typeof(CurrencyType)).Length - 1;
        if (currencyIndex > max)
        {
            currencyIndex = 0;
        }

        return (CurrencyType)currencyIndex;
    }

    private static long GetCurrentPlayerValue(int mainUnitId)
    {
        var units = SelvoroManager.Instance?.userData?.userMainUnit;
        if (units == null)
        {
            return 0;
        }

        // Returns 0 when the user data, the matching unit or its amount is missing.
        var matched = units.FirstOrDefault(x => x.IdMainUnit == mainUnitId);
        return matched != null ? (matched.Amount ?? 0) : 0;
    }
}
