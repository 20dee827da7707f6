/*
 * Decides whether the invite-code entry is offered to a user. It combines a per-session value set
 * from authentication with two per-user PlayerPrefs flags. A stored hide flag overrides both, and
 * HideCodeEntry sets it permanently.
 */
using UnityEngine;

public static class ReferralEligibility
{
    const string HideKeyPrefix = "selvoro.invite.hideEntry.";
    const string CanEnterKeyPrefix = "selvoro.invite.canEnter.";

    /// <summary>
    /// Once ApplyFromAuthenticate sets this, it stays true for the process, so ShouldShowCodeEntry
    /// stops reading the stored value.
    /// </summary>
    static bool hasSessionFlag;

    public static bool LastCanEnterReferralCode { get; private set; }

    public static void ApplyFromAuthenticate(int userId, bool canEnterReferralCode)
    {
        hasSessionFlag = true;
        LastCanEnterReferralCode = canEnterReferralCode;

        if (userId != 0 && canEnterReferralCode && IsCodeEntryHidden(userId))
            LastCanEnterReferralCode = false;

        // User id 0 has no per-user keys, so only the in-memory value changes and nothing is
        // saved.
        if (userId == 0)
            return;

        PlayerPrefs.SetInt(CanEnterKey(userId), LastCanEnterReferralCode ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool ShouldShowCodeEntry(int userId)
    {
        if (userId != 0 && IsCodeEntryHidden(userId))
            return false;

        if (hasSessionFlag)
            return LastCanEnterReferralCode;

        if (userId == 0)
            return false;

        return PlayerPrefs.GetInt(CanEnterKey(userId), 0) == 1;
    }

    public static bool IsCodeEntryHidden(int userId) =>
        userId != 0 && PlayerPrefs.GetInt(HideKey(userId), 0) == 1;

    public static void HideCodeEntry(int userId)
    {
        LastCanEnterReferralCode = false;
        if (userId == 0)
            return;

        PlayerPrefs.SetInt(HideKey(userId), 1);
        PlayerPrefs.SetInt(CanEnterKey(userId), 0);
        PlayerPrefs.Save();
    }

    static string HideKey(int userId) => HideKeyPrefix + userId;
    static string CanEnterKey(int userId) => CanEnterKeyPrefix + userId;
}
