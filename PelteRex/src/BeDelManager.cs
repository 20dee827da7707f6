using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs one offline table of the game: the BedelLogic deals, passes and scores, and this mirrors
/// it into the cards and seats. The local player is list position 0; positions 1 to 3 are bots.
/// </summary>
public class BeDelManager : MonoBehaviour
{
    /// <summary>
    /// Same values as the room's GameMode field, as in the other games.
    /// </summary>
    public enum GameMode
    {
        Offline = 2,
        Online = 32
    }

    public static BeDelManager _head;
    public GameMode Game_Mode = GameMode.Offline;
    public int MaxScore = 100;
    public BedelLogic server;
    public PassoreCardFactor creator;
    public GameObject CardPrefab;
    public BedelTable table;
    public BedelRotationPlayersCard rotation;

    /// <summary>
    /// Seat order is the logic's player order.
    /// </summary>
    public List<BedelPlayer> PlayerList = new List<BedelPlayer>();

    /// <summary>
    /// All 52 cards by deck index.
    /// </summary>
    public List<BedelCard> Cards = new List<BedelCard>();

    public BedelPlayer StarterPlayer;

    /// <summary>
    /// Seats get their index here, before their Start builds the passing table from it.
    /// </summary>
    private void Awake()
    {
        _head = this;
        server = new BedelLogic(MaxScore);
        for (int i = 0; i < PlayerList.Count; i++)
        {
            PlayerList[i].index = i;
            PlayerList[i].AIController.player = PlayerList[i];
        }

        List<GameObject> list = new List<GameObject>();
        creator.CreateCards(list, CardPrefab);
        foreach (GameObject card in list)
        {
            BedelCard bedelCard = card.GetComponent<BedelCard>();
            bedelCard.listindex = Cards.Count;
            Cards.Add(bedelCard);
        }
    }

    /// <summary>
    /// The logic has dealt the first round in its constructor; the first round always passes.
    /// </summary>
    private void Start()
    {
        RestartCards();
        StartNewRound();
        SetPlayersCard();
    }

    public List<int> Getlistindex(List<BedelCard> list)
    {
        return list.Select(card => card.listindex).ToList();
    }

    public List<BedelCard> GetCards(List<int> list)
    {
        return list.Select(index => Cards[index]).ToList();
    }

    /// <summary>
    /// Puts each logic hand into its seat's hand points; only the local player's cards face up.
    /// </summary>
    public void SetPlayersCard()
    {
        for (int i = 0; i < PlayerList.Count; i++)
        {
            PlayerList[i].Cards = GetCards(server.Getlistindex(server.Players[i].Cards));
            foreach (BedelCard card in PlayerList[i].Cards)
            {
                card.Myplayer = PlayerList[i];
                card.FrontCard.enabled = i == 0;
            }

            PlayerList[i].UnBlocked();
            PlayerList[i].SortingCards();
        }
    }

    /// <summary>
    /// The holder of deck card 13, the first Ghishniz card, gets the crown and leads.
    /// </summary>
    public void StartwithGhishNiz()
    {
        Cards[13].Myplayer.Crown.enabled = true;
        SetTurnOnTable();
    }

    public void RestartKing()
    {
        foreach (BedelPlayer player in PlayerList)
        {
            player.Crown.enabled = false;
        }
    }

    /// <summary>
    /// Switches the bots on or off; switched on, each bot that still has to pass starts passing.
    /// </summary>
    public void ResetBots(bool activity)
    {
        for (int i = 1; i < PlayerList.Count; i++)
        {
            PlayerList[i].AIController.Power = activity;
            if (activity && !PlayerList[i].Isgived)
            {
                StartCoroutine(PlayerList[i].AIController.Playe());
            }
        }
    }

    /// <summary>
    /// Brings every card back under this object, face down and shown, and clears the table.
    /// </summary>
    public void RestartCards()
    {
        table.Cards.Clear();
        table.TableMode = BedelCard.CardMode.none;
        foreach (BedelCard card in Cards)
        {
            card.isactive = false;
            card.gameObject.SetActive(true);
            card.FrontCard.enabled = false;
            card.blockedcard.gameObject.SetActive(false);
            card.transform.SetParent(transform);
            card.trans.anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Clears the round's tricks; the total scores stay in the logic.
    /// </summary>
    public void RestartScores()
    {
        foreach (BedelPlayer player in PlayerList)
        {
            player.Isgetdel = false;
            player.Dastvalue = 0;
            player.cleardasts();
        }
    }

    /// <summary>
    /// The logic has already dealt the new round. Its passing flags stay set in a round without
    /// passing (GiveCardTurn 3).
    /// </summary>
    public void StartNewRound()
    {
        foreach (BedelPlayer player in PlayerList)
        {
            player.ResetCardsActivity();
            player.Cards.Clear();
            player.GiveCard.Clear();
            player.Isgived = server.Players[player.index].isgiveCard;
        }

        ResetBots(true);
    }

    /// <summary>
    /// Hides the cards of a finished trick under this object.
    /// </summary>
    public void removeuesedcards(List<BedelCard> list)
    {
        foreach (BedelCard card in list)
        {
            card.transform.SetParent(transform);
            card.trans.anchoredPosition = Vector2.zero;
            card.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The logic keeps the turn. Only that seat may play, and only cards that both follow suit and
    /// the logic allows, so the first lead of a round is deck card 13.
    /// </summary>
    public void SetTurnOnTable()
    {
        StarterPlayer = PlayerList[server.Turn];
        foreach (BedelPlayer player in PlayerList)
        {
            if (player != StarterPlayer)
            {
                player.ResetCardsActivity();
            }
        }

        StarterPlayer.move();
        if (StarterPlayer.Isgived)
        {
            foreach (BedelCard card in StarterPlayer.Cards)
            {
                card.isactive &= server.Cards[card.listindex].isActive;
            }

            StarterPlayer.blockUselesCards();
        }
    }
}
