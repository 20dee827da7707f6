/*
 * Rebuilds the invite history list whenever the referral controller reports loaded history.
 * Claimable payouts are spawned first, then past ones, each from one row prefab under content.
 * Spawned rows are tracked so the next load destroys them before adding new ones. An empty panel
 * shows when the data is null or both lists are empty, and a footnote follows claimableHasMore.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Selvoro.Model.Referral;
using UnityEngine;

public class ReferralHistoryListView : MonoBehaviour
{
    [Header("References")]
    [SerializeField] ReferralController referralController;
    [SerializeField] Transform content;
    [SerializeField] ReferralHistoryItemView itemPrefab;

    [Header("States")]
    [SerializeField] GameObject emptyStatePanel;
    [SerializeField] GameObject claimableHasMoreFootnote;

    readonly List<ReferralHistoryItemView> _spawned = new List<ReferralHistoryItemView>();

    void Awake()
    {
        // Falls back to a scene search when no controller is assigned in the inspector.
        if (referralController == null)
            referralController = FindFirstObjectByType<ReferralController>();
    }

    void OnEnable()
    {
        if (referralController == null)
            return;

        // Subscribing here and unsubscribing in OnDisable keeps a disabled list from rebuilding.
        // History that is already loaded is replayed at once, so a list opened after loading is
        // still filled.
        referralController.OnHistoryLoaded += HandleHistoryLoaded;

        if (referralController.History != null)
            HandleHistoryLoaded(referralController.History);
    }

    void OnDisable()
    {
        if (referralController != null)
            referralController.OnHistoryLoaded -= HandleHistoryLoaded;
    }

    void HandleHistoryLoaded(InviteHistoryDto dto)
    {
        ClearRows();

        if (dto == null)
        {
            SetEmptyState(true);
            SetHasMore(false);
            return;
        }

        // Null lists count as empty, so the empty state and row spawning agree.
        var claimables = dto.claimables ?? new List<InvitePayoutItemDto>();
        var history = dto.history ?? new List<InvitePayoutItemDto>();
        bool hasRows = claimables.Count > 0 || history.Count > 0;

        SetEmptyState(!hasRows);
        SetHasMore(dto.claimableHasMore);

        // The state panels are set before this check, so they stay correct even when the prefab or
        // container is missing.
        if (!hasRows || content == null || itemPrefab == null)
            return;

        SpawnRows(claimables, isClaimable: true);
        SpawnRows(history, isClaimable: false);
    }

    void SpawnRows(List<InvitePayoutItemDto> rows, bool isClaimable)
    {
        if (rows == null || rows.Count == 0)
            return;

        for (int i = 0; i < rows.Count; i++)
        {
            var item = rows[i];
            if (item == null)
                continue;

            var row = Instantiate(itemPrefab, content);
            if (row == null)
                continue;

            row.Bind(item, isClaimable);
            _spawned.Add(row);
        }
    }

    void ClearRows()
    {
        for (int i = 0; i < _spawned.Count; i++)
        {
            var row = _spawned[i];
            // A row destroyed elsewhere compares equal to null in Unity and is skipped.
            if (row != null)
                Destroy(row.gameObject);
        }

        _spawned.Clear();
    }

    void SetEmptyState(bool visible)
    {
        if (emptyStatePanel != null)
            emptyStatePanel.SetActive(visible);
    }

    void SetHasMore(bool visible)
    {
        if (claimableHasMoreFootnote != null)
            claimableHasMoreFootnote.SetActive(visible);
    }
}
