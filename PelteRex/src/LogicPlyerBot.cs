/*
 * Decides an automatic move for one Uno player. MoveByState recomputes which hand cards are
 * playable when it is this player's turn. It then either asks to draw, or fills CardIndex through
 * SetMoveValues, adding a Color from BotPickColor for wild cards.
 */
using System.Linq;
using System;
using static LogicUnoModes;

public class LogicPlyerBot
{
    LogicUnoPlayer myplayer;
    Random rnd = new Random();
    /// <summary>
    /// Filled only for wild cards; MoveByState clears it together with CardIndex when the player
    /// must draw.
    /// </summary>
    public int? Color;
    public int? CardIndex;
    public LogicPlyerBot(LogicUnoPlayer player)
    {
        myplayer = player;
    }

    public int MoveByState()
    {
        if (myplayer.head.turn == myplayer.index)
        {
            myplayer.SetCardsActivities();
            if (myplayer.cardAccessCount == 0)
            {
                Color = null;
                CardIndex = null;
                return (int)EnumStatusRequest.TakeCardRequest;
            }
            if (myplayer.cardAccessCount > 0)
            {
                SetMoveValues();
                return (int)EnumStatusRequest.ActionRequest;
            }
        }
        return (int)EnumStatusRequest.WaitForMove;
    }
    public void SetMoveValues()
    {
        // Takes the first playable card in hand order, with no ranking among playable cards.
        LogicUnoCard card = myplayer.cards.Where(x => x.active == true).FirstOrDefault();
        if (card is null)
        {
            return;
        }
        CardIndex = card.index;
        if (card.ability == CardAbility.ChangeColor || card.ability == CardAbility.Take4CardAndChangeColor)
        {
            Color = (int)BotPickColor();
        }
    }


    CardColor BotPickColor()
    {
        // Uses the colour of the first non-wild card in hand. With only wilds left, Next(0, 4)
        // yields 0-3 (Yellow to Green), so All is never chosen.
        LogicUnoCard ChangeCard = myplayer.cards.Find(x => x.color != CardColor.All);
        if (ChangeCard != null)
        {
            return ChangeCard.color;
        }
        return (CardColor)rnd.Next(0, 4);
    }
}
