/*
 * Fills one row of the invite payout list: name and @username, avatar, a date, the reward, a level
 * title and one of two badges. Bind uses isClaimable to pick both the date and the badge, then
 * hands each part to its own binder. Every binder skips a text field left unassigned in the
 * inspector, so a prefab may leave any of them out.
 */
using System;
using System.Globalization;
using Selvoro.Model.Referral;
using RTLTMPro;
using TMPro;
using UnityEngine;

public class ReferralHistoryItemView : MonoBehaviour
{
    [Header("Text")]
    [SerializeField] RTLTextMeshPro nameText;
    [SerializeField] RTLTextMeshPro usernameText;
    [SerializeField] RTLTextMeshPro dateText;
    [SerializeField] RTLTextMeshPro rewardText;
    [SerializeField] RTLTextMeshPro levelText;

    [Header("Avatar")]
    [SerializeField] ProfileImage avatarImage;

    [Header("State")]
    [SerializeField] GameObject claimableBadge;
    [SerializeField] GameObject claimedBadge;

    public void Bind(InvitePayoutItemDto item, bool isClaimable)
    {
        // A null item blanks every field and hides both badges, so no values from an earlier
        // binding remain.
        if (item == null)
        {
            Clear();
            return;
        }

        BindUser(item.user);
        BindDate(item, isClaimable);
        BindReward(item.amount);
        BindLevel(item.level);
        BindState(isClaimable);
    }

    void BindUser(InviteUserDto user)
    {
        if (nameText != null)
            nameText.text = user?.name ?? string.Empty;

        if (usernameText != null)
        {
            var username = user?.username;
            usernameText.text = string.IsNullOrWhiteSpace(username)
                ? string.Empty
                : "@" + username;
        }

        if (avatarImage != null && user != null)
        {
            // ProfileImage gets a minimal User holding only the avatar and id. With a null user,
            // the avatar keeps whatever it showed before.
            var avatarUser = new User
            {
                Avatar = user.avatar,
                Id = user.userId
            };
            avatarImage.SetImageByUser(avatarUser);
        }
    }

    void BindDate(InvitePayoutItemDto item, bool isClaimable)
    {
        if (dateText == null)
            return;

        // Claimable rows show when the payout becomes claimable; claimed rows show when it was
        // claimed.
        var raw = isClaimable ? item.claimableAt : item.claimedAt;
        dateText.text = FormatDate(raw);
    }

    void BindReward(long amount)
    {
        if (rewardText == null)
            return;

        // Zero or negative amounts show nothing. An amount of 1500 becomes +1,500, using the
        // current culture's group separator.
        rewardText.text = amount > 0
            ? $"+{amount:N0}"
            : string.Empty;
    }

    void BindLevel(int level)
    {
        if (levelText == null)
            return;

        levelText.text = GetLevelTitle(level);
    }

    string GetLevelTitle(int level)
    {
        switch (level)
        {
            case 1:
                return "دعوت مستقیم";
            case 2:
                return "زیرمجموعه دوست";
            case 3:
                return "شبکه گسترده";
            default:
                // Levels above 3 get a generic numbered title, and 0 or below show nothing.
                return level > 0 ? $"سطح {level}" : string.Empty;
        }
    }

    void BindState(bool isClaimable)
    {
        if (claimableBadge != null) claimableBadge.SetActive(isClaimable);
        if (claimedBadge != null) claimedBadge.SetActive(!isClaimable);
    }

    void Clear()
    {
        if (nameText != null) nameText.text = string.Empty;
        if (usernameText != null) usernameText.text = string.Empty;
        if (dateText != null) dateText.text = string.Empty;
        if (rewardText != null) rewardText.text = string.Empty;
        if (levelText != null) levelText.text = string.Empty;
        if (claimableBadge != null) claimableBadge.SetActive(false);
        if (claimedBadge != null) claimedBadge.SetActive(false);
    }

    static string FormatDate(string isoUtc)
    {
        if (string.IsNullOrWhiteSpace(isoUtc))
            return string.Empty;

        // A timestamp with no offset is read as UTC. Anything unparseable shows as blank instead
        // of throwing.
        if (!DateTimeOffset.TryParse(
                isoUtc,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out var parsed))
            return string.Empty;

        // The time is shown in the device's local time zone, using a fixed invariant pattern.
        return parsed.ToLocalTime().ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
    }
}
