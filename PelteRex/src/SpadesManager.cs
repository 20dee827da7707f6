/*
 * Holds the central game state, reached through the static _head. PassoreCards holds every card,
 * PlayersCard the undealt pool and UselessCard the played cards. The class deals hands, applies
 * the trump, passes turns around the seats and resets everything between rounds. Turns are indexes
 * into PlayerList that wrap from 3 back to 0, so PlayerList is expected to hold four players in
 * seat order.
 */
using System.Collections.Generic;
using UnityEngine;
public class SpadesManager : MonoBehaviour
{
    public static SpadesManager _head;
    public List<SpadesPlayers> PlayerList = new List<SpadesPlayers>();
    public List<SpadesCard> PassoreCards = new List<SpadesCard>();
    public List<SpadesCard> UselessCard = new List<SpadesCard>();
    public List<SpadesCard> PlayersCard = new List<SpadesCard>();
    public SpadesCommitment commitment;
    public SpadesStarterPlayer turn_panel;
    public SpadesPlayers StarterPlayer;
    public SpadesPlayers KingPlayer;
    public SpadesCard.CardMode gamehokme = SpadesCard.CardMode.none;
    public int PriceSelected = 100;
    public GameObject ShartPanel;
    public SpadesTable table;
    public enum king { none = 0, team1 = 1, team2 = 2 }
    public king HokmeKing;
    private int _turn_index;
    public int PlayerTurnIndex;
    public bool BreakePik;
    void Start()
    {
        // The first instance to run Start becomes _head; a later instance destroys the component
        // already held in _head and does not take its place.
        if (_head == null)
        {
            _head = this;
        }
        else
        {
            Destroy(_head);
        }
    }
    public void SetTurnOnTable()
    {
        // Every seat except the starter loses its glow and its playable cards before the starter
        // is given the move.
        for (int i = PlayerList.Count - 1; i >= 0; i--)
        {
            if (PlayerList[i] != StarterPlayer)
            {
                PlayerList[i].ResetCardsActivity();
            }
        }
        PlayerTurnIndex = StarterPlayer.index;
        StarterPlayer.move();
    }
    public void MovePlayerNext()
    {
        PlayerTurnIndex++;
        if (PlayerTurnIndex > 3)
        {
            PlayerTurnIndex = 0;
        }
        PlayerList[PlayerTurnIndex].move();
    }
    public void SetPlayersCard(int FirstPlayer, int value, int round)
    {
        PlayerTurnIndex = FirstPlayer;
        // Deals round passes of value cards to each seat, starting at FirstPlayer and wrapping;
        // NextMatchKing calls it with 13 and 1, which hands out all 52 cards, 13 per seat.
        for (int j = 1; j <= round; j++)
        {
            for (int i = 0; i < PlayerList.Count; i++)
            {
                GiveCard(PlayerList[PlayerTurnIndex], value);
                PlayerTurnIndex++;
                if (PlayerTurnIndex > 3)
                {
                    PlayerTurnIndex = 0;
                }
            }
        }
        PlayerList[0].SortingCards();
        PlayerList[1].SortingCards();
        PlayerList[2].SortingCards();
        PlayerList[3].SortingCards();
    }
    public void GiveCard(SpadesPlayers Hand, int value)
    {
        // Needs at least value empty hand slots and value cards left in PlayersCard, otherwise
        // indexing EmptyPos or PlayersCard throws.
        List<RectTransform> EmptyPos = new List<RectTransform>();
        foreach (RectTransform rect in Hand.HandPoints)
        {
            if (rect.transform.childCount == 0)
            {
                EmptyPos.Add(rect);
            }
        }
        for (int i = 0; i < value; i++)
        {
            var ranNum = Random.Range(0, PlayersCard.Count);
            PlayersCard[ranNum].gameObject.transform.SetParent(EmptyPos[i].transform);
            PlayersCard[ranNum].trans.anchoredPosition = Vector2.zero;
            PlayersCard[ranNum].Myplayer = Hand;
            PlayersCard[ranNum].FrontCard.enabled = true;
            Hand.Cards.Add(PlayersCard[ranNum]);
            // Removing each picked card from the pool keeps Random.Range within the shrinking list
            // and stops a card from being dealt twice.
            PlayersCard.Remove(PlayersCard[ranNum]);
        }
    }
    /// <summary>
    /// Sets the trump suit to mode (0 to 3).
    /// </summary>
    public void NormalHokm(int mode)
    {
        gamehokme = (SpadesCard.CardMode)mode;
        for (int i = 0; i < PassoreCards.Count; i++)
        {
            // Trump-suit cards and jokers get Cardvalue × 100, so the lowest trump (100) outranks
            // the highest plain card (13); jokers are also moved into the trump suit.
            if ((int)PassoreCards[i].mode == mode || PassoreCards[i].mode == SpadesCard.CardMode.joker)
            {
                PassoreCards[i].Score = PassoreCards[i].Cardvalue * 100;
                PassoreCards[i].ishokme = true;
                PassoreCards[i].mode = gamehokme;
            }
            else
            {
                PassoreCards[i].Score = PassoreCards[i].Cardvalue;
                PassoreCards[i].ishokme = false;
            }
        }
    }
    public void removeuesedcards(List<SpadesCard> list)
    {
        foreach (var card in list)
        {
            card.ishokme = false;
            PlayersCard.Remove(card);
            UselessCard.Add(card);
            // Played cards are parked under the manager, hidden and flagged as non-trump;
            // RestartCards re-enables them later.
            card.transform.SetParent(transform);
            card.trans.anchoredPosition = Vector2.zero;
            card.gameObject.SetActive(false);
        }
    }
    public void Botsactivity(bool activity)
    {
    }
    public void RestartKing(king winteam)
    {
        // The winteam argument is not read; NextMatchKing(true) moves the dealing seat on by one
        // before redealing.
        turn_panel.NextMatchKing(true);
    }
    public void RestartCards()
    {
        PlayerList[0].Cards.Clear();
        PlayerList[1].Cards.Clear();
        PlayerList[2].Cards.Clear();
        PlayerList[3].Cards.Clear();
        foreach (var card in PassoreCards)
        {
            card.Myplayer = null;
            card.gameObject.SetActive(true);
            card.FrontCard.enabled = false;
            card.transform.SetParent(transform);
            card.trans.anchoredPosition = Vector2.zero;
            table.Cards.Clear();
        }
        foreach (var player in PlayerList)
        {
            player.clearHandeCard();
        }
        // Refills the deal pool from the full deck once every card is back under the manager and
        // face down.
        PlayersCard.AddRange(PassoreCards);
    }
    public void RestartScores()
    {
        foreach (SpadesPlayers player in PlayerList)
        {
        }
        commitment.restartcommitment();
    }
    public void StartNewRound()
    {
        foreach (SpadesPlayers player in PlayerList)
        {
            // CheckToWinRound calls this after RestartScores, so restartcommitment runs twice
            // there; RestartKing then sets Commitment.PlayerNumber directly through NextMatchKing.
            gamehokme = SpadesCard.CardMode.none;
            player.SetHokmeIcon(0, false);
            player.ResetCardsActivity();
            player.Crown.enabled = false;
            player.Cards.Clear();
            player.cleardasts();
        }
        commitment.restartcommitment();
    }
}
