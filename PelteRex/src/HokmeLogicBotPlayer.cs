/*
 * Picks a card for a computer seat from the active cards in its hand, returning the card's
 * listindex. BotMove branches on how many cards are already on the table and tries a chain of
 * helpers in order, taking the first one that returns a card. Each helper judges cards only by
 * Score: above 99 means trump, 13 is the top plain rank, and 11 to 13 are high plain cards. Each
 * helper writes its name to the shared log field, so the logged reason reflects the last helper
 * called. If no helper yields a card, a random active card is played and the move is recorded as a
 * random pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public class HokmeLogicBotPlayer
{
    public List<string> BotMovelist = new List<string>();
    public List<HokmeLogicCard> AllCards = new List<HokmeLogicCard>();
    internal string log = "";
    public List<string> Logs = new List<string>();
    /// <summary>
    /// Keeps the same references in the same order, so AllCards[listindex] resolves back to the
    /// card.
    /// </summary>
    public HokmeLogicBotPlayer(List<HokmeLogicCard> PassoreCards)
    {
        AllCards.AddRange(PassoreCards);
    }
    /// <summary>
    /// Returns the listindex of a random card with IsActive set; it throws if none is active,
    /// because Next(0, 0) returns 0.
    /// </summary>
    public int PickRandom(List<HokmeLogicCard> Cards)
    {
        List<HokmeLogicCard> ActiceCards = new List<HokmeLogicCard>();
        int result = 0;
        foreach (HokmeLogicCard card in Cards)
        {
            if (card.IsActive)
                ActiceCards.Add(card);
        }
        System.Random random = new System.Random();
        result = random.Next(0, ActiceCards.Count);
        return ActiceCards[result].listindex;
    }
    public HokmeLogic.CardMode PickHokme()
    {
        System.Random random = new System.Random();
        // Yields a suit code from 0 to 3, never none.
        return (HokmeLogic.CardMode)random.Next(0, 4);
    }
    /// <summary>
    /// Turnindex is the trick position: 0 leads, 1 plays second, 2 plays after its teammate's lead,
    /// and 3 plays last after the teammate at position 1. Only active cards are considered, so
    /// BotMove expects at least one; several helpers call First or Last, which throw on an empty
    /// list.
    /// </summary>
    public int BotMove(int Turnindex,List<HokmeLogicCard> Cards,List<HokmeLogicCard> TeammateCards,List<HokmeLogicCard> tablecards)
    {
        log = "";
        string msg = "AI_Pick";
        HokmeLogicCard pickCard = null;
        Cards = Cards.Where(x => x.IsActive).ToList();
        switch (Turnindex)
        {
            case 0:
                // On the lead, plays a Score-13 card if held, then a low card in a suit the
                // teammate lacks, then the lowest card of the shortest plain suit.
                pickCard = StartWith_As_King_BeBe(Cards);

                if (pickCard == null)
                {
                    PlayHokmeWhenHaveNothing(Cards);
                }

                if (pickCard == null)
                {
                     pickCard = Teammate_Request(Cards, TeammateCards);
                }

                if (pickCard == null)
                {
                    // This returns a card whenever Cards is non-empty, so the fallbacks after it
                    // do not get a card to choose.
                    pickCard = PickLessvalueModeCard(Cards);
                    
                }
                if (pickCard == null)
                {
                    pickCard = MinOrMax(Cards, true, true);
                   
                }
                if (pickCard == null)
                {
                    pickCard = MinOrMax(Cards, false, false);
                }
                

                break;
            case 1:

                // A Score-13 card is kept only if it follows the led suit; otherwise the bot plays
                // its lowest trump, or failing that its lowest card.
                pickCard = StartWith_As_King_BeBe(Cards);
                if (pickCard != null)
                {
                    if (pickCard.mode != tablecards[0].mode)
                    {
                        pickCard = null;
                    }
                }
                if (pickCard == null)
                {
                    pickCard = MinOrMax(Cards, true, false);
                }
                if (pickCard == null || pickCard.Score < tablecards.Last().Score)
                {
                    PlayHokmeWhenHaveNothing(Cards);
                }
                if (pickCard == null)
                {
                    pickCard = MinOrMax(Cards, false, false);
                    
                }
                if (pickCard != null)
                {
                    // If the chosen card does not beat the last card on the table, it is swapped
                    // for the lowest card rather than wasted.
                    if (pickCard.Score < tablecards.Last().Score)
                    {
                        pickCard = MinOrMax(Cards, false, false);
                    }
                }
                break;
            case 2:
                // Branch taken when the teammate led weakly: a plain card below 11, or a trump of
                // rank 1 to 9 (Score 100–900). Example: a lead of 5 sends the bot to its lowest
                // trump first.
                if (tablecards[0].Score < 11 || (tablecards[0].Score < 1000 && tablecards[0].Score >= 100))
                {
                    if (pickCard == null)
                    {
                        pickCard = MinOrMax(Cards, true, false);
                    }
                    if (pickCard == null)
                    {
                        pickCard = MinOrMax(Cards, false, true);
                    }
                    if (pickCard != null)
                    {
                        if (pickCard.Score < tablecards[1].Score || pickCard.Score < tablecards[0].Score) 
                        {
                            // Cards is in hand order, not sorted, so this checks only the final
                            // active card and returns it only if it is a trump.
                            pickCard = MinOrMax(Cards, true, true);
                        }
                    }
                    if (pickCard == null || pickCard.Score < tablecards[1].Score || pickCard.Score < tablecards[0].Score) 
                    {
                        pickCard = MinOrMax(Cards, false, false);
                    }
                } 
                else 
                {
                    // The teammate led strong: dump the lowest card if the teammate is still
                    // winning, or try to beat the second card if it is higher. On equal Scores no
                    // card is picked, so the random fallback plays.
                    if (tablecards[0].Score > tablecards[1].Score)
                    {
                        pickCard = MinOrMax(Cards, false, false);
                    }else  if (tablecards[0].Score < tablecards[1].Score)
                    {
                       HokmeLogicCard pickFor2 = TargetBigger(Cards, tablecards[1]);
                        if (pickFor2 != null)
                        {
                            pickCard = pickFor2;
                        }
                    }
                }
                break;
            case 3:
               
                // Positions 0 and 2 are opponents. The bot tries to beat whichever of them is
                // strictly highest; if the teammate at position 1 leads or the Scores tie, it
                // plays its lowest card.
                if (tablecards[0].Score > tablecards[2].Score  &&  tablecards[0].Score > tablecards[1].Score )
                {
                    pickCard = TargetBigger(Cards, tablecards[0]);
                }
                else if (tablecards[2].Score > tablecards[0].Score  &&  tablecards[2].Score > tablecards[1].Score )
                {
                    pickCard = TargetBigger(Cards, tablecards[2]);
                }

                if (pickCard == null)
                {
                    pickCard = MinOrMax(Cards, false, false);
                }
                break;

        }
        // Random fallback; it looks the card up through AllCards by the listindex PickRandom
        // returns.
        if (pickCard == null)
        {
            BotLogger(Turnindex);
            pickCard = AllCards[PickRandom(Cards)];

            msg = "Random_Pick";
        }
        else
        {
            string BotCards = "";
            for (int i = 0; i < Cards.Count; i++)
            {
                BotCards += "{ " + Cards[i].mode.ToString() + " " + Cards[i].BasicScore.ToString() + " } ";
            }
            Logs.Add("Bot Cards : " + BotCards);
            Logs.Add(log + " Card: " + pickCard.mode.ToString() + " " + pickCard.BasicScore.ToString());

        }
        BotMovelist.Add(msg);
        return pickCard.listindex;
    }
    public void BotLogger(int  Turnindex)
    {
        Logs.Add(" (" + Logs.Count.ToString() + ") PlayerTurn is " + Turnindex.ToString() + " And Result is Null Bot Pick Random !   ( " + log.ToString() + " )   ");
    }


    /// <summary>
    /// Returns the first card with Score exactly 13. Trump cards are excluded because their Scores
    /// are multiplied, and under Naras this is the card with BasicScore 1.
    /// </summary>
    public HokmeLogicCard StartWith_As_King_BeBe(List<HokmeLogicCard> Cards)
    {
        log = "StartWith_As_King_BeBe";
        List<HokmeLogicCard> PickedCards = new List<HokmeLogicCard>();
        foreach (HokmeLogicCard card in Cards)
        {
            if (card.Score == 13)
            {
                PickedCards.Add(card);
            }
        }
        if (PickedCards.Count > 0)
        {
            return PickedCards.First();
        }
        return null;

    }
    public HokmeLogicCard PickLessvalueModeCard(List<HokmeLogicCard> Cards)
    {
        log = "PickLessvalueModeCard";
        
        List<HokmeLogicCard> Pik = new List<HokmeLogicCard>();
        List<HokmeLogicCard> Del = new List<HokmeLogicCard>();
        List<HokmeLogicCard> Ghish = new List<HokmeLogicCard>();
        List<HokmeLogicCard> Khesht = new List<HokmeLogicCard>();
        foreach (HokmeLogicCard card in Cards)
        {
            if (card.IsActive)
            {
                if (card.mode == HokmeLogic.CardMode.Del)
                {
                    Del.Add(card);
                }
                else if (card.mode == HokmeLogic.CardMode.Ghishniz)
                {
                    Ghish.Add(card);
                }
                else if (card.mode == HokmeLogic.CardMode.Khesht)
                {
                    Khesht.Add(card);
                }
                else if (card.mode == HokmeLogic.CardMode.Pik)
                {
                    Pik.Add(card);
                }
            }
        }
        List<List<HokmeLogicCard>> CardsList = new List<List<HokmeLogicCard>>() { Pik, Del, Ghish , Khesht };
        List<HokmeLogicCard> BigCardsBad = Cards;
       

        foreach (List<HokmeLogicCard> list in CardsList){ // ==> choose smaller array from cards
            // Keeps the shortest non-empty plain suit, checked in the order Pik, Del, Ghish,
            // Khesht, and a tie keeps the earlier suit. Example: Pik 3 cards, Del 1 and trump
            // Khesht 2 gives Del. If every card is trump, the whole hand stays selected.
            if (list.Count < BigCardsBad.Count && list.Count != 0 && list[0].Score < 99)
            {
                BigCardsBad = list;
            }
        }
        BigCardsBad = BigCardsBad.OrderBy(x => x.Score).ToList();

       
        return BigCardsBad.First();

    }
    /// <summary>
    /// Checks which suits the teammate holds no card of, checking Del, Pik, Khesht and Ghishniz in
    /// that order. It counts the teammate's trumps scoring above 100 and, with three or more, leads
    /// the bot's first card below 11 in one of those missing suits.
    /// </summary>
    public HokmeLogicCard Teammate_Request(List<HokmeLogicCard> Cards, List<HokmeLogicCard> TeammateCards)
    {
        log = "Teammate_Request";
        
        int hokme_biger = 0;
        HokmeLogic.CardMode Player_1_hokme = HokmeLogic.CardMode.Del;
        HokmeLogic.CardMode Player_2_hokme = HokmeLogic.CardMode.Pik;
        HokmeLogic.CardMode Player_3_hokme = HokmeLogic.CardMode.Khesht;
        HokmeLogic.CardMode Player_4_hokme = HokmeLogic.CardMode.Ghishniz;
        foreach (HokmeLogicCard card in TeammateCards)
        {
            if (card.mode == HokmeLogic.CardMode.Del)
            {
                Player_1_hokme = HokmeLogic.CardMode.none;
            }

            if (card.mode == HokmeLogic.CardMode.Pik)
            {
                Player_2_hokme = HokmeLogic.CardMode.none;
            }

            if (card.mode == HokmeLogic.CardMode.Khesht)
            {
                Player_3_hokme = HokmeLogic.CardMode.none;
            }

            if (card.mode == HokmeLogic.CardMode.Ghishniz)
            {
                Player_4_hokme = HokmeLogic.CardMode.none;
            }

            // Strictly above 100, so a trump with BasicScore 1 (Score 100) is not counted.
            if (card.Score > 100)
            {
                hokme_biger += 1;
            }
        }

        List<HokmeLogic.CardMode> available = new List<HokmeLogic.CardMode> {Player_1_hokme,Player_2_hokme,Player_3_hokme,Player_4_hokme};
        foreach(HokmeLogic.CardMode hokme in available)
        {
            if (hokme !=HokmeLogic.CardMode.none && hokme_biger > 2)
            {
                
                foreach (HokmeLogicCard card in Cards)
                {
                    if(card.mode == hokme)
                    {
                        if (card.Score < 11)
                        {
                            return card;
                            
                        }
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Hokme selects trumps (Score above 99) or plain cards, and Big selects the high or low end.
    /// It returns null when the requested kind is missing, except for the plain-low case, which
    /// falls back to the lowest card of any kind.
    /// </summary>
    public HokmeLogicCard MinOrMax(List<HokmeLogicCard> Cards, bool Hokme, bool Big)
    {
        log = "MinOrMax=> Hokme: " + Hokme.ToString() + " , Big: " + Big.ToString();
        if (Hokme && Big)
        {
            HokmeLogicCard pickCard = Cards.Last();
            if (pickCard.Score > 99)
            {
                return pickCard;
            }
        }
        else if (Hokme && !Big)
        {
            List<HokmeLogicCard> pickCard = Cards.Where(card => card.Score > 99).ToList();
            pickCard = pickCard.OrderBy(x => x.Score).ToList();
            if (pickCard.Count > 0)
            {
                return pickCard.First();
            }
        }
        else if (!Hokme && Big)
        {
            // The minimum is taken over the whole hand, so the single lowest card is excluded.
            // Example: Scores {2, 7, 12, 300} give 12, while {2, 300} gives null.
            List<HokmeLogicCard> pickCard = Cards.Where(card => card.Score > Cards.Min(c => c.Score) && card.Score < 99).ToList();
            pickCard = pickCard.OrderBy(x => x.Score).ToList();
            if (pickCard.Count > 0)
            {
                return pickCard.Last();
            }

        }
        else if (!Hokme && !Big)
        {
            Cards = Cards.OrderBy(x => x.Score).ToList();
            return Cards.First();
        }
        return null;
    }
    public HokmeLogicCard TargetBigger(List<HokmeLogicCard> Cards, HokmeLogicCard Bigger)
    {
        log = "TargetBigger";
        // Cheapest card that beats the target and either follows its suit or is a trump; if no
        // card qualifies, the lowest card is played instead.
        List<HokmeLogicCard> BiggerFrom = Cards.Where(x => x.Score > Bigger.Score && (x.mode == Bigger.mode || x.Score > 99)).ToList();
        BiggerFrom = BiggerFrom.OrderBy(x => x.Score).ToList();
        if (BiggerFrom.Count > 0)
        {
            return BiggerFrom.First();
        }
        return MinOrMax(Cards, false, false);
    }
    public HokmeLogicCard PlayHokmeWhenHaveNothing(List<HokmeLogicCard> Cards)
    {
        // Highest plain card with Score 11 to 13, or else the highest card overall. It does not
        // update log.
        List<HokmeLogicCard> pickedCards = Cards.Where(x => x.Score > 10 && x.Score < 99).ToList();
        pickedCards = pickedCards.OrderBy(x => x.Score).ToList();
        if(pickedCards.Count > 0)
        {
            return pickedCards.Last();
        }
        else
        {
            Cards = Cards.OrderBy(x => x.Score).ToList();
            return Cards.Last();
        }
        
    }
}
