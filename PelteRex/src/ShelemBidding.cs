/*
 * Runs the bidding phase of a four-player Shelem round. StartBidding clears each player's bid and
 * picks the opening bidder. PlayerAct applies one pass or raise and then checks whether only one
 * bidder is left, and ChangeBidderTurn walks the seats, skipping those who passed. When bidding
 * ends, the winner is made king and the caller's state becomes RemoveExtraCards through the ref
 * parameter.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class ShelemBidding
{
    public bool CanBidding { get; private set; } = true;
    public byte bid { get; private set; } = 100;
    private Random random = new Random();
    public int ScoreValueToWin { get; private set; } = 1200;
    /// <summary>
    /// 255 marks that no first bidder has been chosen yet. Reset leaves this field alone, so later
    /// rounds rotate from the previous opener.
    /// </summary>
    public byte firstBidderTurn = 255;

    public void StartBidding(List<ShelemPlayer> players)
    {
        foreach (var p in players)
        {
            p.ResetBid();
        }

        SetFristBidder();
    }

    public byte SetFristBidder()
    {
        
        if(firstBidderTurn == 255)
        {
            // In the first round the opener is a random seat from 0 to 3; afterwards it moves one
            // seat on, wrapping from 3 to 0.
            firstBidderTurn = (byte)random.Next(0, 4);
        }
        else
        {
            firstBidderTurn++;
            if (firstBidderTurn >= 4)
            {
                firstBidderTurn = 0;
            }
        }            
        return firstBidderTurn;
    }
    public bool PlayerAct(List<ShelemPlayer> players, ref ShelemLogic.State state, ShelemPlayer actor, byte selectedBid)
    {
        bool isBidAccepted = false;
        // A bid of 0 means pass. A non-zero bid that is not above the current one is rejected and
        // leaves isBidAccepted false.
        if (selectedBid == 0)
        {
            isBidAccepted = actor.PassBidding();
        }
        if (selectedBid > bid)
        {
            isBidAccepted = actor.ApplyNewBid(selectedBid);
            if (isBidAccepted)
            {
                bid = selectedBid;
            }
        }
        // A bid of 200 makes every other player pass, which ends bidding in the check below.
        if(selectedBid == 200)
        {
            foreach (var player in players)
            {
                if (player.id != actor.id)
                {
                    player.PassBidding();
                }
            }
        }
        CheckFinishBidding(players, ref state);

        return isBidAccepted;
    }
    public byte ChangeBidderTurn(List<ShelemPlayer> players, byte currentBidderTurn)
    {
        // Moves to the next seat, wrapping to 0, and recurses past players who passed: from seat
        // 3, with seat 0 passed, the result is 1.
        currentBidderTurn++;
        if (currentBidderTurn >= players.Count)
        {
            currentBidderTurn = 0;
        }
        if (players[currentBidderTurn].IsPlayerPass)
        {
            return ChangeBidderTurn(players, currentBidderTurn);
        }
        return currentBidderTurn;
    }

    private void CheckFinishBidding(List<ShelemPlayer> players, ref ShelemLogic.State state)
    {
        // Bidding ends when all but one player have passed. If nobody ever raised and the bid is
        // still 100, the remaining player is held to 105.
        if (players.Where(p => p.IsPlayerPass).Count() == players.Count - 1)
        {
            ShelemPlayer bidWinnerPlayer = players.Where(p => !p.IsPlayerPass).First();
            if (bid == 100)
            {
                bid = 105;
            }
            bidWinnerPlayer.ApplyNewBid(bid);
            EndBidding(bidWinnerPlayer, out state);
        }
    }

    private void EndBidding(ShelemPlayer bidWinner, out ShelemLogic.State state)
    {
        CanBidding = false;
        bidWinner.SetKing();
        state = ShelemLogic.State.RemoveExtraCards;
    }

    public void Reset()
    {
        bid = 100;
        CanBidding = true;
    }
}
