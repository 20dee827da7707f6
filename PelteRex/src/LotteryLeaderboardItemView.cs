using RTLTMPro;
using TMPro;
using UnityEngine;

/// <summary>
/// Renders a single row of the lottery ticket leaderboard: rank, ticket amount,
/// avatar, and identity. The same component drives both the Top list rows and
/// the "Me" banner row - the banner just hides the rank text and reveals the
/// unranked badge when <see cref="LotteryLeaderboardMe.Rank"/> is null.
/// </summary>
public class LotteryLeaderboardItemView : MonoBehaviour
{
    [Header("Texts")]
    [SerializeField] private RTLTextMeshPro rankText;
    [SerializeField] private RTLTextMeshPro ticketAmountText;
    [SerializeField] private RTLTextMeshPro nameText;
    [SerializeField] private RTLTextMeshPro usernameText;

    [Header("Avatar")]
    [SerializeField] private ProfileImage profileImage;

    [Header("States")]
    [SerializeField] private GameObject rankedGroup;
    [SerializeField] private GameObject unrankedGroup;
    [SerializeField] private GameObject selfHighlight;

    /// <summary>
    /// Bind a Top row whose avatar payload only carries id/name/username/avatar URL.
    /// </summary>
    public void BindEntry(LotteryLeaderboardEntry entry, bool isSelf)
    {
        if (entry == null)
        {
            Clear();
            return;
        }

        LotteryLeaderboardUser user = entry.User;
        ApplyRank(entry.Rank);
        ApplyTicketAmount(entry.TicketAmount);
        // Missing user data leaves both identity texts empty rather than throwing.
        ApplyIdentity(user != null ? user.Name : null, user != null ? user.Username : null);
        ApplyAvatar(user);

        // Entries bound with isSelf false actively turn the highlight off, which matters when row
        // views are recycled.
        if (selfHighlight != null) selfHighlight.SetActive(isSelf);
    }

    /// <summary>
    /// Bind the caller's row at the bottom of the screen. The numeric rank is
    /// null while the user has zero tickets, in which case the rank text is
    /// blanked and the unranked badge is shown instead. Identity comes from the
    /// already-loaded local <see cref="User"/> rather than the response payload.
    /// </summary>
    public void BindMe(LotteryLeaderboardMe me, User selfUser)
    {
        if (me == null)
        {
            Clear();
            return;
        }

        // A null rank means zero tickets; only then is the unranked badge shown, and the ticket
        // text still gets the amount, typically 0.
        if (me.Rank.HasValue)
            ApplyRank(me.Rank.Value);
        else
            ApplyUnranked();

        ApplyTicketAmount(me.TicketAmount);
        ApplyIdentity(selfUser != null ? selfUser.Name : null, selfUser != null ? selfUser.Username : null);
        ApplyAvatar(selfUser);

        // The banner always belongs to the caller, so the highlight is forced on regardless of the
        // payload.
        if (selfHighlight != null) selfHighlight.SetActive(true);
    }

    /// <summary>
    /// Resets every text, hides both rank states and the highlight, and resets the avatar, so a
    /// reused row shows nothing from its previous binding.
    /// </summary>
    public void Clear()
    {
        if (rankText != null) rankText.text = string.Empty;
        if (ticketAmountText != null) ticketAmountText.text = string.Empty;
        if (nameText != null) nameText.text = string.Empty;
        if (usernameText != null) usernameText.text = string.Empty;
        if (rankedGroup != null) rankedGroup.SetActive(false);
        if (unrankedGroup != null) unrankedGroup.SetActive(false);
        if (selfHighlight != null) selfHighlight.SetActive(false);
        if (profileImage != null) profileImage.SetImageByUser(null);
    }

    private void ApplyRank(int rank)
    {
        // The rank is shown as sent, with no sign or range check.
        if (rankText != null) rankText.text = rank.ToString();
        if (rankedGroup != null) rankedGroup.SetActive(true);
        if (unrankedGroup != null) unrankedGroup.SetActive(false);
    }

    private void ApplyUnranked()
    {
        if (rankText != null) rankText.text = string.Empty;
        if (rankedGroup != null) rankedGroup.SetActive(false);
        if (unrankedGroup != null) unrankedGroup.SetActive(true);
    }

    private void ApplyTicketAmount(long ticketAmount)
    {
        if (ticketAmountText != null) ticketAmountText.text = ticketAmount.ToString();
    }

    private void ApplyIdentity(string name, string username)
    {
        // Prefer the resolved display name; fall back to the username when the
        // name is empty.
        if (nameText != null) nameText.text = string.IsNullOrEmpty(name) ? (username ?? string.Empty) : name;
        // The username line is never replaced by the name, so a row with only a username shows it
        // twice.
        if (usernameText != null) usernameText.text = username ?? string.Empty;
    }

    /// <summary>
    /// Apply the avatar from a minimal user payload (Top row).
    /// </summary>
    private void ApplyAvatar(LotteryLeaderboardUser user)
    {
        // No inspector reference means no avatar work at all; this early return keeps the
        // null-user reset below from running either.
        if (profileImage == null) return;

        // An id of 0 is also what an absent "id" field deserializes to, so such a user is treated
        // like a missing one and the avatar is reset.
        if (user == null || user.Id == 0)
        {
            profileImage.SetImageByUser(null);
            return;
        }

        // ProfileImage takes a full User, so the four fields the Top payload carries are copied
        // into a fresh one; any other User fields keep their defaults.
        var synthetic = new User
        {
            Id = user.Id,
            Name = user.Name,
            Username = user.Username,
            Avatar = user.Avatar,
        };
        profileImage.SetImageByUser(synthetic);
    }

    /// <summary>
    /// Apply the avatar from a richer local User (banner row).
    /// </summary>
    private void ApplyAvatar(User selfUser)
    {
        if (profileImage == null) return;
        profileImage.SetImageByUser(selfUser);
    }
}
