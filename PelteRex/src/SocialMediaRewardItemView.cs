/*
 * Shows one social-media reward row and turns a followed link into an automatic claim when the app
 * comes back to the foreground. Bind stores the item and the parent's follow and claim callbacks,
 * then wires the buttons, fills the texts, sets the icon and applies button state. A follow click
 * on an unclaimed item records its id in a static set and arms the return flags. The next focus
 * gain or unpause runs TryAutoClaimAsync, which awaits the claim callback, marks the item claimed
 * and refreshes the row. Generation counters let late callbacks and icon downloads tell that the
 * view was rebound or destroyed, and a static sprite cache shares downloaded icons across rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvoro.Model.SocialMediaReward;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SocialMediaRewardItemView : MonoBehaviour
{
    [Header("UI Text References")]
    [SerializeField] private RTLTextMeshPro nameText;
    [SerializeField] private RTLTextMeshPro rewardText;
    [SerializeField] private RTLTextMeshPro claimedDateText;

    [Header("UI Element References")]
    [SerializeField] private Image iconImage;
    [SerializeField] private Button followButton;
    [SerializeField] private GameObject claimedBadge;
    [SerializeField] private GameObject unclaimedActions;
    [SerializeField] private Button claimedFollowButton;

    private SocialMediaRewardItem _item;
    private Func<int, bool> _onFollow;
    private Func<int, Task> _onClaim;
    private bool _isParentInteractable = true;
    /// <summary>
    /// Incremented on each Bind and in OnDestroy; LoadRemoteIconAsync compares its captured value
    /// so a download that finishes after a rebind does not overwrite the newer icon.
    /// </summary>
    private int _iconGeneration;
    /// <summary>
    /// Incremented on each Bind and in OnDestroy; the async paths capture it to tell whether this
    /// view still shows the same binding when they resume.
    /// </summary>
    private int _bindGeneration;
    /// <summary>
    /// These two flags are always set together in this class; TryAutoClaimAsync proceeds if either
    /// one is true.
    /// </summary>
    private bool _hasOpenedLink;
    private bool _waitingForReturn;

    /// <summary>
    /// Static, so it is shared by every row and survives list rebuilds; keys are the trimmed icon
    /// path with backslashes turned into forward slashes.
    /// </summary>
    private static readonly Dictionary<string, Sprite> RemoteIconCache = new Dictionary<string, Sprite>();

    // Safety guard against duplicate auto-claim requests when both
    // OnApplicationFocus and OnApplicationPause fire at once.
    // Keyed by item id so claims only block the item being processed.
    private static readonly HashSet<int> OpenedLinkItemIds = new HashSet<int>();
    /// <summary>
    /// Both sets are static, so a link opened from one view instance is still known after the list
    /// is rebuilt and a new view binds the same id.
    /// </summary>
    private static readonly HashSet<int> AutoClaimInProgress = new HashSet<int>();

    /// <summary>
    /// Returns 0 when unbound, and the list view matches rows to claimed items through this value.
    /// </summary>
    public int ItemId => _item != null ? _item.id : 0;

    public Vector3 FxWorldPosition
    {
        get
        {
            // Falls back to the row's own position when no icon image is assigned.
            return iconImage != null ? iconImage.transform.position : transform.position;
        }
    }

    public void Bind(
        SocialMediaRewardItem item,
        Sprite resolvedIcon,
        Sprite fallbackIcon,
        Func<int, bool> onFollow,
        Func<int, Task> onClaim,
        bool interactable)
    {
        // Bumping both generations first makes any auto-claim or icon download still running from
        // an earlier binding see a mismatch when it resumes.
        _bindGeneration++;
        _iconGeneration++;
        _item = item;
        _onFollow = onFollow;
        _onClaim = onClaim;
        _isParentInteractable = interactable;
        // Restores the pending-return state for an unclaimed item whose link was opened before
        // this view was bound, for example after a Rebuild destroyed the previous row. A claimed
        // item instead has its id dropped from the set.
        _hasOpenedLink = item != null && !item.claimed && OpenedLinkItemIds.Contains(item.id);
        _waitingForReturn = _hasOpenedLink;
        if (item != null && item.claimed)
        {
            OpenedLinkItemIds.Remove(item.id);
        }

        // ApplyButtonsState runs last so it sees the new item, callbacks and flags.
        WireButtons();
        RefreshTexts();

        if (item != null)
        {
            ApplyIcon(item, resolvedIcon);
        }
        else
        {
            SetIcon(fallbackIcon);
        }

        ApplyButtonsState();
    }

    public void SetInteractable(bool interactable)
    {
        _isParentInteractable = interactable;
        ApplyButtonsState();
    }

    private void WireButtons()
    {
        if (followButton != null)
        {
            // Removing before adding keeps exactly one listener per button when the same view is
            // bound more than once.
            followButton.onClick.RemoveListener(OnFollowClicked);
            followButton.onClick.AddListener(OnFollowClicked);
        }

        // Skipped when both fields point to the same button, which the block above has already
        // wired.
        if (claimedFollowButton != null && claimedFollowButton != followButton)
        {
            claimedFollowButton.onClick.RemoveListener(OnFollowClicked);
            claimedFollowButton.onClick.AddListener(OnFollowClicked);
        }
    }

    private void OnFollowClicked()
    {
        if (_item == null || _onFollow == null)
        {
            return;
        }

        // The item and generation are captured so the code below can tell whether Bind ran again
        // during the callback.
        SocialMediaRewardItem bindingItem = _item;
        int generation = _bindGeneration;

        // A claimed item can always reopen its link. An unclaimed one is blocked while the parent
        // disables interaction or while an auto-claim for this id is running.
        if (!bindingItem.claimed && (!_isParentInteractable || AutoClaimInProgress.Contains(bindingItem.id)))
        {
            return;
        }

        try
        {
            bool opened = _onFollow(bindingItem.id);
            // For a claimed item the click only opens the link: no claim is armed, and any stale
            // opened-link entry is dropped.
            if (bindingItem.claimed)
            {
                OpenedLinkItemIds.Remove(bindingItem.id);
                // this != null uses Unity's destroyed-object check, so fields are not written on a
                // destroyed view.
                if (this != null && generation == _bindGeneration)
                {
                    _hasOpenedLink = false;
                    _waitingForReturn = false;
                }

                if (!opened)
                {
                    SelvoroLog.Warning(
                        $"[SocialMediaReward] onFollow returned false " +
                        $"for claimed item id={bindingItem.id}. " +
                        "The parent link-opening callback must allow claimed items.");
                }

                return;
            }

            if (!opened)
            {
                return;
            }

            // The id is recorded before the generation check, so a rebound or recreated view for
            // the same id can still pick up the pending claim in Bind.
            OpenedLinkItemIds.Add(bindingItem.id);
            if (this == null || generation != _bindGeneration)
            {
                return;
            }

            _hasOpenedLink = true;
            _waitingForReturn = true;
            ApplyButtonsState();
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"[SocialMediaReward] Opening link id={bindingItem.id} failed: {ex}");
        }
    }

    /// <summary>
    /// Either callback starts a claim attempt; the returned task is discarded, so errors are
    /// handled inside TryAutoClaimAsync.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            _ = TryAutoClaimAsync();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            _ = TryAutoClaimAsync();
        }
    }

    private async Task TryAutoClaimAsync()
    {
        if (_item == null || _onClaim == null)
        {
            return;
        }

        if (_item.claimed)
        {
            return;
        }

        // Only a row whose link was opened, in this binding or restored by Bind, can auto-claim.
        if (!_waitingForReturn && !_hasOpenedLink)
        {
            return;
        }

        // The item, id, generation and callback are captured before awaiting, because Bind may
        // replace the fields in the meantime.
        SocialMediaRewardItem claimingItem = _item;
        int itemId = claimingItem.id;
        int generation = _bindGeneration;
        Func<int, Task> claimCallback = _onClaim;

        // HashSet.Add returns false when the id is already present, so a second concurrent attempt
        // for the same item exits here.
        if (!AutoClaimInProgress.Add(itemId))
        {
            return;
        }

        bool loadingShown = false;

        try
        {
            // Runs after the id has joined AutoClaimInProgress, so this row's unclaimed follow
            // button turns non-interactable for the duration of the claim.
            ApplyButtonsState();

            if (PopupManager.Instance != null)
            {
                PopupManager.Instance.ShowLoading("Loading...");
                loadingShown = true;
            }

            // If the callback throws, the item stays unclaimed and its opened-link entry remains,
            // so a later return to the app can retry.
            await claimCallback(itemId);

            claimingItem.claimed = true;
            // Keeps any date the callback already set; otherwise stores the current UTC time in
            // round-trip "O" format, which FormatDate can parse.
            if (string.IsNullOrEmpty(claimingItem.claimedDate))
            {
                claimingItem.claimedDate = DateTime.UtcNow.ToString("O");
            }

            OpenedLinkItemIds.Remove(itemId);

            if (this == null)
            {
                return;
            }

            // The captured item is updated either way. The current binding is updated only while
            // it still shows the same id, and after a rebind it may be a different object.
            if (_item != null && _item.id == itemId)
            {
                _item.claimed = true;
                if (string.IsNullOrEmpty(_item.claimedDate))
                {
                    _item.claimedDate = claimingItem.claimedDate;
                }

                _hasOpenedLink = false;
                _waitingForReturn = false;
                RefreshTexts();
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"[SocialMediaReward] Auto claim id={itemId} failed: {ex}");
        }
        finally
        {
            // Runs on both success and failure, releasing the id so that later attempts can
            // proceed.
            AutoClaimInProgress.Remove(itemId);

            // Buttons are refreshed only if the view still exists and either keeps the same
            // binding or now shows the same id.
            if (this != null && (generation == _bindGeneration || (_item != null && _item.id == itemId)))
            {
                ApplyButtonsState();
            }

            // Hides the loading popup only if this attempt showed it.
            if (loadingShown && PopupManager.Instance != null)
            {
                PopupManager.Instance.HideLoading();
            }
        }
    }

    private void RefreshTexts()
    {
        if (nameText != null)
        {
            nameText.text = _item?.name ?? string.Empty;
        }

        if (rewardText != null)
        {
            // Claimed items show a fixed label. Unclaimed items show the amount with N0 in the
            // current culture (for example +1,500 where the group separator is a comma), or
            // nothing when the amount is zero or less.
            rewardText.text = _item == null
                ? string.Empty
                : _item.claimed
                    ? "دریافت شد"
                    : _item.rewardAmount > 0
                        ? $"+{_item.rewardAmount:N0}"
                        : string.Empty;
        }

        if (claimedDateText != null)
        {
            claimedDateText.text = _item != null && _item.claimed
                ? FormatDate(_item.claimedDate)
                : string.Empty;
        }
    }

    private void ApplyButtonsState()
    {
        bool hasItem = _item != null;
        bool isClaimed = hasItem && _item.claimed;

        // The claimed state prefers claimedFollowButton and the unclaimed state prefers
        // followButton, and each falls back to the other when unassigned.
        Button preferredButton = isClaimed
            ? (claimedFollowButton != null ? claimedFollowButton : followButton)
            : (followButton != null ? followButton : claimedFollowButton);
        // If the chosen button sits inside the other state's container, that container is kept
        // active so the button can show, for example a claimed item whose only button lives under
        // unclaimedActions.
        bool unclaimedVisible = hasItem && IsInside(preferredButton, unclaimedActions);
        bool claimedVisible = hasItem && IsInside(preferredButton, claimedBadge);

        // A container field that points to this GameObject is never toggled, so the row itself is
        // not hidden.
        if (unclaimedActions != null && unclaimedActions != gameObject)
        {
            unclaimedActions.SetActive(hasItem && (!isClaimed || unclaimedVisible));
        }

        if (claimedBadge != null && claimedBadge != gameObject)
        {
            claimedBadge.SetActive(hasItem && (isClaimed || claimedVisible));
        }

        bool hasHandler = hasItem && _onFollow != null;
        // Claimed rows stay clickable whatever the parent state. Unclaimed rows also need parent
        // interactivity and no running auto-claim for their id.
        bool interactable = hasHandler &&
            (isClaimed || (_isParentInteractable && !AutoClaimInProgress.Contains(_item.id)));

        // Only the preferred button is shown; the other is hidden and made non-interactable.
        SetButtonState(followButton, hasItem && followButton == preferredButton, interactable);

        if (claimedFollowButton != followButton)
        {
            SetButtonState(claimedFollowButton, hasItem && claimedFollowButton == preferredButton, interactable);
        }

        if (hasItem && preferredButton != null)
        {
            // Reactivates inactive ancestors between the button and this row so the shown button
            // is actually visible.
            ActivateButtonParents(preferredButton);
        }
    }

    private static bool IsInside(Button button, GameObject container)
    {
        if (button == null || container == null)
        {
            return false;
        }

        return button.gameObject == container || button.transform.IsChildOf(container.transform);
    }

    private static void SetButtonState(Button button, bool visible, bool interactable)
    {
        if (button == null)
        {
            return;
        }

        button.gameObject.SetActive(visible);
        // A hidden button is always non-interactable.
        button.interactable = visible && interactable;
    }

    private void ActivateButtonParents(Button button)
    {
        // Buttons outside this row's hierarchy are left alone, so objects elsewhere in the scene
        // are never activated.
        if (!button.transform.IsChildOf(transform))
        {
            return;
        }

        Transform current = button.transform.parent;
        while (current != null && current != transform)
        {
            if (!current.gameObject.activeSelf)
            {
                current.gameObject.SetActive(true);
            }

            current = current.parent;
        }
    }

    private void ApplyIcon(SocialMediaRewardItem item, Sprite resolvedIcon)
    {
        if (iconImage == null)
        {
            return;
        }

        if (resolvedIcon != null)
        {
            SetIcon(resolvedIcon);
            return;
        }

        // Clears the previous sprite first so a reused view shows no stale icon while the download
        // runs.
        SetIcon(null);

        if (string.IsNullOrWhiteSpace(item?.icon))
        {
            return;
        }

        // The normalized path serves as both the cache key and the download path.
        string iconPath = item.icon.Trim().Replace('\\', '/');
        if (RemoteIconCache.TryGetValue(iconPath, out Sprite cachedSprite) && cachedSprite != null)
        {
            SetIcon(cachedSprite);
            return;
        }

        // Passes the current generation, so any later Bind invalidates this download.
        _ = LoadRemoteIconAsync(iconPath, _iconGeneration);
    }

    private async Task LoadRemoteIconAsync(string iconPath, int generation)
    {
        if (string.IsNullOrEmpty(iconPath))
        {
            return;
        }

        try
        {
            // Uses appApi when present, otherwise userApi.
            WebApiBase api = (WebApiBase)SelvoroManager.Instance?.appApi ?? SelvoroManager.Instance?.userApi;
            if (api == null)
            {
                SelvoroLog.Warning("[SocialReward-Icon] WebApi instance not found on SelvoroManager.");
                return;
            }

            var imageBytes = await api.DownloadImageAsync(iconPath);

            // Drops the result if the view was destroyed, was rebound, or lost its image during
            // the download.
            if (this == null || generation != _iconGeneration || iconImage == null)
            {
                return;
            }

            if (imageBytes == null || imageBytes.Length == 0)
            {
                return;
            }

            // Another row may have cached the same path while this download was pending; reusing
            // its sprite keeps one sprite per path in the cache.
            if (RemoteIconCache.TryGetValue(iconPath, out Sprite cached) && cached != null)
            {
                SetIcon(cached);
                return;
            }

            Sprite iconSprite = Utility.ByteToSprite(imageBytes);
            if (iconSprite != null)
            {
                RemoteIconCache[iconPath] = iconSprite;
                SetIcon(iconSprite);
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"[SocialReward-Icon] Exception downloading icon [{iconPath}]: {ex}");
        }
    }

    private void SetIcon(Sprite sprite)
    {
        if (iconImage == null)
        {
            return;
        }

        iconImage.sprite = sprite;
        iconImage.enabled = sprite != null;
    }

    private static string FormatDate(string isoUtc)
    {
        if (string.IsNullOrEmpty(isoUtc))
        {
            return string.Empty;
        }

        // RoundtripKind keeps the UTC kind of an "O" string so that ToLocalTime converts it, for
        // example 08:30 UTC shows as 12:00 on a device at UTC+3:30. Unparsable input yields an
        // empty string.
        if (!DateTime.TryParse(isoUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime parsed))
        {
            return string.Empty;
        }
        return parsed.ToLocalTime().ToString("yyyy/MM/dd HH:mm");
    }

    private void OnDestroy()
    {
        // Bumping the generations makes pending claim and icon tasks skip their view updates after
        // destruction.
        _bindGeneration++;
        _iconGeneration++;

        if (followButton != null)
        {
            followButton.onClick.RemoveListener(OnFollowClicked);
        }

        if (claimedFollowButton != null && claimedFollowButton != followButton)
        {
            claimedFollowButton.onClick.RemoveListener(OnFollowClicked);
        }
    }
}
