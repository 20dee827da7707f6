/*
 * Keeps the client's view of the discard pile and the draw pile and applies the effects of playing
 * and drawing cards. Offline, each play, draw and color choice is first checked by
 * uno_manager.head.server.table, and visuals change only if it accepts; online, plays are applied
 * directly with values read from uno_manager.head.network, while draws and color choices are sent
 * as requests. After a card lands, UseCardAbility plays sounds, flips the direction markers, shows
 * ban effects or the color panel and advances the turn through SetTurn. BorZadan recycles the
 * discard pile into the draw pile when the latter runs low.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class uno_table : MonoBehaviour
{
    public uno_victory victory;

    /// <summary>
    /// Discard pile in play order; the last entry is the top card and is the one BorZadan always
    /// keeps.
    /// </summary>
    public List<uno_card> tableCards = new List<uno_card>();    //RealCards
    /// <summary>
    /// Draw pile; drawn cards are removed from it and recycled table cards are appended to it.
    /// </summary>
    public List<uno_card> tableStorageCards = new List<uno_card>();//StorageCards

    public Uno_Modes.CardColor tableColor;//The Last card color
    public int tableValue;

    /// <summary>
    /// Offset from the current turn to the banned player, used only online; offline reads the
    /// server's own value instead.
    /// </summary>
    public int TurnZarib = 1;
    /// <summary>
    /// Number of cards the next draw moves to a hand; copied from the server or network after each
    /// play, overwritten with the real draw count, and reset to zero when a draw finishes.
    /// </summary>
    public int tableTakeCardValue; //this value mulpti with player time card
    public RectTransform topGameWay;
    public RectTransform downGameWay;

    public RectTransform CancelDragPlace;
    public RectTransform CardPlace;
    public RectTransform ChangeColorPanel;
    public RectTransform ChangeColorBoard;

    public Animator TakeCardAnimator;
    public bool ChangeColorPanelActivity = true;

    public void Start()
    {
        TakeCardAmimationActivity(false);
    }

    /// <summary>
    /// Send card on Table in offline mode
    /// </summary>
    /// <param name="card"></param>
    public bool SendCardOnTable(uno_card card, bool IsPlayerMove = false)
    {
        bool response = true;

        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            // If the server rejects the card nothing is moved, but the draw pile check at the end
            // of the method still runs.
            response = uno_manager.head.server.table.SendCardOnTable(card.index, IsPlayerMove);

            if (response)//اگر کارت شما قابل عبور باشد و روی میز قرار بگیرد اینجا فعال خواهدشد
            {
                if (tableCards.Count > 0)
                {
                    tableCards.Last().ShowColorIcon("C");
                }
                tableCards.Add(card);

                //Move the card to the last place on the table
                card.rectTransform.SetParent(CardPlace.transform);
                card.rectTransform.localPosition = Vector3.zero;

                tableValue = tableCards.Last().value;
                tableColor = tableCards.Last().color;

                //Remove Cards From OwnerPlayer
                if (card.myPlayer != null)
                {
                    card.myPlayer.RemoveCard(card);

                    // Checked right after the card leaves the hand, so playing a final card shows
                    // the victory panel before the turn logic below runs.
                    if (uno_manager.head.server.FinishGame != -1)
                    {
                        victory.ShowVictoryPanel();
                    }

                    card.myPlayer = null;
                }
                //Set Table Take Card Value
                tableTakeCardValue = uno_manager.head.server.table.tableTakeCardValue;

                // A plain card played by a player advances one turn here; a non-player placement
                // without an ability reaches UseCardAbility's None case, which does nothing, so
                // the turn is not advanced.
                if (IsPlayerMove && card.ability == Uno_Modes.CardAbility.None)
                {
                    uno_manager.head.SetTurn(-1, 1);
                }
                else
                {
                    UseCardAbility(card.ability);
                }

                card.active = false;
            }
            else//else is selected card is not usable on the table
            {
                response = false;
                SelvoroLog.Log("Card was not Active in Server");
            }
        }
        else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)
        {
            if (tableCards.Count > 0)
            {
                tableCards.Last().ShowColorIcon("C");
            }
            tableCards.Add(card);

            //Move the card to the last place on the table
            card.rectTransform.SetParent(CardPlace.transform);
            card.rectTransform.localPosition = Vector3.zero;

            tableValue = tableCards.Last().value;
            tableTakeCardValue = uno_manager.head.network.TableTakeCardValue;


            //Remove Cards From OwnerPlayer
            if (card.myPlayer != null)
            {
                card.myPlayer.RemoveCard(card);

                if (uno_manager.head.network.FinishGame != -1)
                {
                    uno_manager.head.victory.ShowVictoryPanel();
                }

                card.myPlayer = null;
            }
            //Set Table Take Card Value
            tableTakeCardValue = uno_manager.head.network.TableTakeCardValue;

            //Set last card color on the table color
            tableColor = tableCards.Last().color;

            // Unlike offline, a non-player card without an ability skips both calls; online
            // UseCardAbility always advances the turn itself.
            if (IsPlayerMove && card.ability == Uno_Modes.CardAbility.None)
            {
                uno_manager.head.SetTurn(-1, 1);
            }
            else if (card.ability != Uno_Modes.CardAbility.None)
            {
                UseCardAbility(card.ability);
            }

            card.Block.SetActive(false);
            card.active = false;
        }

        //BorZadan the Table If storage count Were less than 1 card
        if (tableStorageCards.Count <= 1)
        {
            BorZadan();
        }

        return response;
    }
    /// <summary>
    /// Return cards on the table to the card Storage 
    /// </summary>
    public void BorZadan()
    {
        //Add cards from table to tableStorage
        //The last card on the table is not added
        tableStorageCards.AddRange(tableCards);
        // The top card was copied with the rest and is taken back out, then RemoveRange keeps only
        // the last table card: table [a, b, c] with storage [x] becomes table [c] with storage [x,
        // a, b]. Last() throws on an empty table, so at least one card must be on it.
        tableStorageCards.Remove(tableCards.Last());
        tableCards.RemoveRange(0, tableCards.Count - 1);

        //Move cards to the card factory
        foreach (var item in tableStorageCards)
        {
            // Every storage card is reset, including ones already there, so each ends under the
            // factory parent at the origin with BackGround enabled and no owner.
            item.rectTransform.SetParent(uno_manager.head.factory.ParentCards);
            item.rectTransform.localPosition = Vector3.zero;
            item.BackGround.enabled = true;

            item.myPlayer = null;
        }
    }

    public void PlayerTakeCard(int index)
    {
        // Offline only the player whose turn it is may draw, and only while the server's
        // IsPlayerTakeCard flag for them is not set.
        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline && index == uno_manager.head.turn && !uno_manager.head.server.players[index].IsPlayerTakeCard)
        {
            TakeCardAmimationActivity(false);

            var takecardsindexes = uno_manager.head.server.table.PlayerTakeCard(index);//Cheack if player can take card

            //Check if storage cards is 0
            if (tableStorageCards.Count == 0)
            {
                BorZadan();
            }

            //send cards from storage to player
            tableTakeCardValue = takecardsindexes.Count;//Move Take card animation
            StartCoroutine(SenCard_FromStorageToPlayer(takecardsindexes));
        }
        else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)
        {
            uno_manager.head.network.TakeCordOnTheTableRequest();
        }
    }
    public IEnumerator SenCard_FromStorageToPlayer(List<int> cardsindexes)
    {
        // The drawing player is found by the current turn, not by the index passed to
        // PlayerTakeCard.
        uno_player player = uno_manager.head.players.Find((x) => x.index == uno_manager.head.turn);

        yield return new WaitForSeconds(0.1f);

        if (uno_manager.head.turn == uno_manager.head.OwnerPlayer.index)
        {
            List<uno_card> NewCards = new List<uno_card>();
            // Cards are looked up by their indexes into uno_manager.head.cards and taken out of
            // storage before any animation starts.
            for (int i = 0; i < tableTakeCardValue; i++)
            {
                var card = uno_manager.head.cards[cardsindexes[i]];
                NewCards.Add(card);
                tableStorageCards.Remove(card);
            }
            uno_manager.head.OwnerPlayer.cards.AddRange(NewCards);
            uno_manager.head.OwnerPlayer.sortingcardssystem.AddCards(NewCards);

            for (int i = 0; i < NewCards.Count; i++)
            {
                NewCards[i].MoveCardToTarget(uno_manager.head.OwnerPlayer.HandPoints.Find((h) => h.childCount == 0), Ease.InOutBack, 0.5f);

                NewCards[i].SetCardOnHand = true;

                NewCards[i].myPlayer = uno_manager.head.OwnerPlayer;

                yield return new WaitForSeconds(0.05f);
            }

            // Waits for the last flight to end: 4 drawn cards give 1 + 3 * 0.05 = 1.15 seconds
            // before the hand is updated and re-sorted.
            var time = 1 + ((cardsindexes.Count - 1) * 0.05f);

            yield return new WaitForSeconds(time);
            uno_manager.head.OwnerPlayer.SetCardsActivity(false);
            uno_manager.head.OwnerPlayer.SortingCardOnHandsPoints();
        }
        else
        {
            for (int i = 0; i < tableTakeCardValue; i++)
            {
                var randomCard = uno_manager.head.cards[cardsindexes[i]];

                //Set Card Action For OwnerPlayer and other Players
                player.AddCard(randomCard, false);
                yield return new WaitForSeconds(0.05f);
                //Remove Cards from StorageList in offline Mode and Online Mode
                tableStorageCards.Remove(randomCard);

                SelvoroLog.Log("Player" + randomCard.myPlayer.index + " Take : Card" + randomCard.name);
            }
        }

        // Both branches end a draw by clearing the pending amount and passing the turn on by one.
        tableTakeCardValue = 0;
        uno_manager.head.SetTurn(-1, 1);
    }

    public void ChangeTableColor(string color)
    {
        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            int response = -1;

            // An unknown letter leaves response at -1, as does a refusal from the server, and then
            // nothing changes.
            switch (color)
            {
                case "R":
                    response = uno_manager.head.server.table.ChangeTableColor(LogicUnoModes.CardColor.Red);
                    break;
                case "Y":
                    response = uno_manager.head.server.table.ChangeTableColor(LogicUnoModes.CardColor.Yellow);
                    break;
                case "G":
                    response = uno_manager.head.server.table.ChangeTableColor(LogicUnoModes.CardColor.Green);
                    break;
                case "B":
                    response = uno_manager.head.server.table.ChangeTableColor(LogicUnoModes.CardColor.Blue);
                    break;

                default:
                    break;
            }

            // This is where a ChangeColor or Take4 card passes the turn offline, since
            // UseCardAbility does not advance it for those abilities.
            if (response != -1)
            {
                tableCards.Last().ShowColorIcon(color);
                // The server's return value is cast straight to the client enum, so the two color
                // enums must share numeric values.
                tableColor = (Uno_Modes.CardColor)response;
                //Fadei Panel Box
                ChangeColorPanelActivitySet(false);
                //Change Turn Next Player;
                uno_manager.head.SetTurn(-1, 1);
            }
            SelvoroLog.Log(response);
        }
        else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)
        {
            // Online the table color is not set here; the letter becomes a fixed code sent with
            // the selected card, and UseCardAbility's online branch applies
            // network.SelectedTableColor to tableColor.
            int response = -1;

            switch (color)
            {
                case "R":
                    response = 2;
                    break;
                case "Y":
                    response = 0;
                    break;
                case "G":
                    response = 3;
                    break;
                case "B":
                    response = 1;
                    break;

                default:
                    break;
            }

            if (response != -1)
            {
                uno_manager.head.network.SendMoveCard(uno_manager.head.network.SelectedCardIndex, response);
                //Fadei Panel Box
                ChangeColorPanelActivitySet(false);
            }
            SelvoroLog.Log(response);
        }
    }
    public void UseCardAbility(Uno_Modes.CardAbility ability)
    {
        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            switch (ability)
            {
                case Uno_Modes.CardAbility.None://none card ability !

                    break;

                case Uno_Modes.CardAbility.ReturnTurn:

                    uno_manager.head.PlaySound(uno_manager.head.SoundRotateCard);

                    //Change Rutate Game way
                    topGameWay.DOScaleX(topGameWay.localScale.x * -1, 0.4f);//Visual Him
                    downGameWay.DOScaleX(topGameWay.localScale.x * -1, 0.4f);//Visual Him

                    //Set Turn Change to Back Last player.

                    var rotateindex = uno_manager.head.turn;
                    SelvoroLog.Log(rotateindex);

                    // Offline the Rotate effect plays on the player who just played, with turn
                    // used as a list position.
                    StartCoroutine(uno_manager.head.players[rotateindex].SetEffect(uno_manager.head.players[rotateindex].Rotate));

                    uno_manager.head.SetTurn(-1, 1);

                    break;

                // Ban target is turn plus the server's offset, wrapped once at either end: with 4
                // players, turn 3 and offset 1 gives 4, which wraps to 0; turn 0 and offset -1
                // gives -1, which wraps to 3.
                case Uno_Modes.CardAbility.DeletNextTurn:
                    uno_manager.head.PlaySound(uno_manager.head.SoundBanCard);

                    //Set Index For BanLogic
                    var banindex = uno_manager.head.turn + uno_manager.head.server.table.TurnZarib;

                    //Cheack if Turn Is more OR less than Max Then Reset this value
                    if (banindex >= uno_manager.head.players.Count)
                    {
                        banindex = 0;
                    }
                    else if (banindex < 0)
                    {
                        banindex = uno_manager.head.players.Count - 1;
                    }
                    //Set Ban For Next Player
                    StartCoroutine(uno_manager.head.players[banindex].SetEffect(uno_manager.head.players[banindex].Ban, Ease.OutBounce));
                    // Advancing by two passes over the banned player.
                    uno_manager.head.SetTurn(-1, 2);
                    break;

                case Uno_Modes.CardAbility.ChangeColor:

                    // Only the owner gets the color panel, and only while ChangeColorPanelActivity
                    // is true; the turn is not advanced here for either color ability.
                    if (uno_manager.head.players[uno_manager.head.turn].IsOwner)//if IsowenrPlayerMode is turn Then Open Change Color Panel
                    {
                        ChangeColorPanelActivitySet(ChangeColorPanelActivity);
                    }
                    break;
                case Uno_Modes.CardAbility.Take2Card:
                    uno_manager.head.PlaySound(uno_manager.head.SoundTake2Card);
                    //The operation is already performed on the next player
                    //Just call SetTurn
                    uno_manager.head.SetTurn(-1, 1);
                    break;
                case Uno_Modes.CardAbility.Take4CardAndChangeColor:
                    if (uno_manager.head.players[uno_manager.head.turn].IsOwner)//if IsowenrPlayerMode is turn Then Open Change Color Panel
                    {
                        ChangeColorPanelActivitySet(ChangeColorPanelActivity);
                    }
                    break;

                default:
                    break;
            }
        }
        else
        {
            // A color chosen through the network is applied before the ability runs.
            if (uno_manager.head.network.SelectedTableColor.HasValue)
            {
                tableColor = (Uno_Modes.CardColor)uno_manager.head.network.SelectedTableColor.Value;
                tableCards.Last().ShowColorIcon(uno_manager.head.network.SelectedTableColor.Value);
            }

            switch (ability)
            {
                case Uno_Modes.CardAbility.None://none card ability !

                    break;

                case Uno_Modes.CardAbility.ReturnTurn:

                    uno_manager.head.PlaySound(uno_manager.head.SoundRotateCard);

                    //Change Rutate Game way
                    var target = -1f;

                    // Both markers get the opposite sign of topGameWay's current scale: a scale x
                    // of 1 gives -1, and any value not above 0 gives 1.
                    if (topGameWay.localScale.x > 0)
                        target = 1f;

                    target *= -1;
                    topGameWay.DOScaleX(target, 0.4f);//Visual Him
                    downGameWay.DOScaleX(target, 0.4f);//Visual Him

                    //Set Turn Change to Back Last player.

                    if (uno_manager.head.TurnedPlayer!=null)
                    {
                        StartCoroutine(uno_manager.head.TurnedPlayer.SetEffect(uno_manager.head.TurnedPlayer.Rotate));
                    }

                    break;

                // Uses this class's TurnZarib rather than the server's, with the same one-step
                // wrap as offline; the banned player is then found by index, not list position.
                case Uno_Modes.CardAbility.DeletNextTurn:
                    uno_manager.head.PlaySound(uno_manager.head.SoundBanCard);

                    //Set Index For BanLogic
                    var banindex = uno_manager.head.turn + TurnZarib;

                    //Cheack if Turn Is more OR less than Max Then Reset this value
                    if (banindex > uno_manager.head.players.Count - 1)
                    {
                        banindex = 0;
                    }
                    else if (banindex < 0)
                    {
                        banindex = uno_manager.head.players.Count - 1;
                    }
                    //Set Ban For Next Player

                    if (uno_manager.head.TurnedPlayer != null)
                    {
                        // The sprite comes from TurnedPlayer.Ban while the effect runs on the
                        // banned player.
                        StartCoroutine(uno_manager.head.players.Find((x) => x.index == banindex).SetEffect(uno_manager.head.TurnedPlayer.Ban,Ease.OutBounce));
                    }

                    break;

                case Uno_Modes.CardAbility.Take2Card:
                    uno_manager.head.PlaySound(uno_manager.head.SoundTake2Card);

                    //The operation is already performed on the next player
                    //Just call SetTurn

                    break;
                case Uno_Modes.CardAbility.Take4CardAndChangeColor:
                    uno_manager.head.PlaySound(uno_manager.head.SoundTake2Card);

                    break;

                default:
                    break;
            }

            // Online every ability, bans included, advances the turn by exactly one; a ban only
            // shows its effect here.
            uno_manager.head.SetTurn(-1, 1);
        }
    }
    public void TakeCardAmimationActivity(bool active)
    {
        TakeCardAnimator.gameObject.SetActive(active);
    }
    public void ChangeColorPanelActivitySet(bool activity)
    {
        if (activity)
        {
            // The board is scaled to zero before the panel turns on so the OutBack tween pops it
            // in; hiding is immediate, with no tween.
            ChangeColorBoard.localScale = Vector3.zero;
            ChangeColorPanel.gameObject.SetActive(true);

            ChangeColorBoard.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
        }
        else
        {
            ChangeColorPanel.gameObject.SetActive(false);
        }
    }
}
