using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// مدیریت اجرای بازگشت به بازی در نیم دست وسط بازی
/// </summary>
public class HokmeReconnectManager : MonoBehaviour
{
    /// <summary>
    /// Starts true so that code checking this flag before any reconnect does not wait.
    /// </summary>
    public bool FinishReconnect {get;private set;} = true;

    /// <summary>
    /// آنالیز و به روز رسانی وضعیت کارت‌ها و دست‌ها بر اساس دیتای دریافتی از سرور
    /// </summary>
    /// <param name="PlayersCardIndex">لیست کارت‌های بازیکنان</param>
    /// <param name="TableCards">لیست کارت‌های روی میز</param>
    public void CheckAndReconnect(System.Collections.Generic.List<System.Collections.Generic.List<int>> PlayersCardIndex , System.Collections.Generic.List<int> TableCards)
    {
        // Stays false while the three update steps run, so other code can tell that a restore is
        // still in progress.
        FinishReconnect = false;
        
        // Hands must be rebuilt first. The score update and the table card placement both read
        // card ownership and state that this step sets.
        _UpdatePlayersCards(PlayersCardIndex , TableCards);
        _UpdateRoundAndDastsCount();
        _UpdateTableCards( TableCards);
        
        FinishReconnect = true;
    }

    /// <summary>
    /// به روزرسانی کارت‌های دست همه بازیکنان بر اساس دیتای سرور
    /// حذف کارت‌های غیرمجاز و تنظیم حالت و مالکیت هر کارت
    /// </summary>
    private void _UpdatePlayersCards(System.Collections.Generic.List<System.Collections.Generic.List<int>> PlayersCardIndex , System.Collections.Generic.List<int> TableCards)
{
    // Logs counts only. The null-conditional operators let it run even when the network or player
    // list is missing.
    SelvoroLog.LogColor(
        $"[HokmReconnect] players={HokmeManager._head?.network?.Players?.Count}, " +
        $"idxLists={PlayersCardIndex?.Count}, table={TableCards?.Count.ToString() ?? "null"}, " +
        $"nullHands={HokmeManager._head?.network?.Players?.Count(p => p == null || p.Cards == null)}",
        Color.cyan);
    // Without the manager or its network there is nothing to restore, so the method returns before
    // touching any card.
    if (HokmeManager._head == null || HokmeManager._head.network == null)
        return;

    // A null table list is treated as empty, so only the player's own indexes and the current
    // table card keep a card in hand.
    TableCards = TableCards ?? new List<int>();

    // This card keeps its place even when neither list contains it, so it is never stripped from a
    // hand here.
    int cardOnTableIndex = HokmeManager._head.network.Cardindex;

    for (int i = 0; i < HokmeManager._head.network.Players.Count; i++)
    {
        HokmePlayer player = HokmeManager._head.network.Players[i];
        if (player == null || player.Cards == null)
            continue;

        // A player with no entry in the server lists gets an empty list. Every card they hold then
        // counts as useless unless it is on the table.
        List<int> CardIndexes = (PlayersCardIndex != null && i < PlayersCardIndex.Count) ? PlayersCardIndex[i] : null;
        CardIndexes = CardIndexes ?? new List<int>();

        // Materialised with ToList before any removal, so player.Cards is not changed while the
        // query enumerates it.
        List<PassoreCard> uselessCards = player.Cards.Where(card =>
            card != null &&
            !CardIndexes.Contains(card.listindex) &&
            !TableCards.Contains(card.listindex) &&
            card.listindex != cardOnTableIndex
        ).ToList();

        foreach (var uselessCard in uselessCards)
        {
            player.Cards.Remove(uselessCard);
        }

        if (uselessCards.Count > 0)
        {
            // Only called when something was actually removed, so an empty list is never passed
            // on.
            HokmeManager._head.removeuesedcards(uselessCards);
        }

        // Null slots are dropped here because the second pass and the sorting system index
        // straight into player.Cards.
        player.Cards.RemoveAll(c => c == null);

        if (player.sortingcardssystem != null)
        {
            // Adds only the pooled cards the server lists for this player that the hand does not
            // already hold, so repeating a reconnect adds no duplicates.
            player.sortingcardssystem.AddCards(
                HokmeManager._head.PassoreCards.Where(card =>
                    card != null &&
                    CardIndexes.Contains(card.listindex) &&
                    !player.Cards.Contains(card)
                ).ToList()
            );
        }
    }

    // This second pass runs after every hand is rebuilt. It skips null players and null Cards
    // the same way the first pass does.
    for (int i = 0; i < HokmeManager._head.network.Players.Count; i++)
    {
        HokmePlayer player = HokmeManager._head.network.Players[i];
        if (player == null || player.Cards == null)
            continue;
        for (int j = 0; j < player.Cards.Count; j++)
        {
            if (player.Cards[j] == null)
                continue;

            // The card currently on the table is left exactly where it is. Every other card gets
            // its transform, state, owner and visibility reset.
            if (player.Cards[j].listindex != HokmeManager._head.network.Cardindex)
            {
                HokmeManager._head.UselessCard.Remove(player.Cards[j]);
                player.Cards[j].trans.anchoredPosition = Vector3.zero;
                player.Cards[j].trans.eulerAngles = Vector3.zero;
                player.Cards[j].trans.localScale = Vector3.one;
                player.Cards[j].trans.localRotation = Quaternion.identity;
                player.Cards[j].cardState = PassoreCard.CardState.InPlayerHand;
                player.Cards[j].gameObject.SetActive(true);
                player.Cards[j].Myplayer = player;

                // Checked first so that repeated reconnects never list the same card twice.
                if (!HokmeManager._head.PlayersCard.Contains(player.Cards[j]))
                {
                    HokmeManager._head.PlayersCard.Add(player.Cards[j]);
                }

                // Only the owning player sees card faces. Other seats show the back.
                if (player.IsOwner)
                {
                    player.Cards[j].FrontCard.enabled = true;
                }
                else
                {
                    player.Cards[j].FrontCard.enabled = false;
                }
            }
        }

        RemoveUselessCards(
            player.Cards.Where(c => HokmeManager._head.network.uselesscards.Contains(c.listindex)).ToList(),
            HokmeManager._head.network.tableCards
        );

        // Called after ownership and transforms are reset, so hand positions are computed from the
        // cleaned list.
        player.SortingCardOnHandsPoints(false);
    }
}

    /// <summary>
    /// به‌روزرسانی امتیاز و دست تیم‌ها - بر اساس داده‌های سرور
    /// </summary>
    private void _UpdateRoundAndDastsCount()
    {
        // تنظیم امتیاز تیم 1
        HokmeManager._head.table.team_1[0].Setdast(HokmeManager._head.network.team_1_dast);
        // Both teammates show the same count, so each team's pair is updated from one server
        // value.
        HokmeManager._head.table.team_1[1].Setdast(HokmeManager._head.network.team_1_dast);
        
        // تنظیم امتیاز تیم 2
        HokmeManager._head.table.team_2[0].Setdast(HokmeManager._head.network.team_2_dast);
        // Each team list is indexed at 0 and 1, so it must hold two players.
        HokmeManager._head.table.team_2[1].Setdast(HokmeManager._head.network.team_2_dast);
        
        // به‌روزرسانی نمایش امتیازها
        HokmeManager._head.table.addScoretxt(HokmeManager._head.network.team_1_round,HokmeManager._head.network.team_2_round);
    }

    /// <summary>
    /// به روزرسانی وضعیت کارت‌های روی میز
    /// </summary>
    private void _UpdateTableCards(List<int> tableCardsIndex)
    {
        // A null list means there are no table cards to restore. This differs from the hand pass,
        // which turns null into an empty list.
        if (tableCardsIndex == null)
            return;

        // The loop covers every entry of the list, including the final one.
        for (int i = 0; i < tableCardsIndex.Count; i++)
            {
                if (tableCardsIndex[i] != HokmeManager._head.network.Cardindex)
                {
                    // The server index is used directly as a position in PassoreCards, so it must
                    // be within that list's range.
                    PassoreCard card = HokmeManager._head.PassoreCards[tableCardsIndex[i]];
                    card.gameObject.SetActive(true);
                    HokmeManager._head.UselessCard.Remove(card);
                    card.FrontCard.enabled = true;
                    if (card.Myplayer != null)
                    {
                        // Cards with no owner keep their current parent and only run Move.
                        card.trans.SetParent(card.Myplayer.TablePlace);
                    }
                    card.Move(true);

                }
            }
    }

    private void RemoveUselessCards(System.Collections.Generic.List<PassoreCard> UselessCards , List<int> TableCards)
    {
    }
}
