/*
 * Holds one card's data (index, value, color, ability and state) together with its UI, and moves
 * the card onto the table. In offline games MoveCard runs an animated move to the table's
 * CardPlace and then hands the card to table.SendCardOnTable. In online games it sends the card
 * index over the network, or for color-changing cards opens the color panel and stores the index
 * instead. ColorIcon marks the chosen color on those cards and starts hidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class uno_card : MonoBehaviour
{
    public uno_player myPlayer;

    [Space(20)]
    public int index;

    public int value;

    public bool active;
    public bool SetCardOnHand;

    [Space(20)]
    public Uno_Modes.CardColor color;

    public Uno_Modes.CardAbility ability;
    public Uno_Modes.CardState state;

    [Space(20)]
    public RectTransform rectTransform;
    public Image BackGround;
    public Image ForeGround;
    public GameObject Block;


    [Space(20)]
    public Image ColorIcon; 
    public Sprite Icon_Blue;
    public Sprite Icon_Green;
    public Sprite Icon_Red;
    public Sprite Icon_Yellow;

    public void Start()
    {
        ColorIcon.gameObject.SetActive(false);
    }
    public void ShowColorIcon(string character)
    {
        // Only ChangeColor and Take4CardAndChangeColor cards react. "R", "Y", "G" and "B" show the
        // matching sprite, "C" hides the icon, and any other string leaves it unchanged.
        if (ability == Uno_Modes.CardAbility.ChangeColor ||
            ability == Uno_Modes.CardAbility.Take4CardAndChangeColor)
        {
            switch (character)
            {
                case "R":
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Red;
                    break;
                case "Y":
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Yellow;
                    break;
                case "G":
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Green;
                    break;
                case "B":
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Blue;
                    break;
                case "C":
                    ColorIcon.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }
    }
    public void ShowColorIcon(int character)
    {
        if (ability == Uno_Modes.CardAbility.ChangeColor ||
            ability == Uno_Modes.CardAbility.Take4CardAndChangeColor)
        {

            // Same mapping keyed by CardColor value; All hides the icon and unknown values change
            // nothing.
            switch (character)
            {
                case (int)Uno_Modes.CardColor.Red:
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Red;
                    break;
                case (int)Uno_Modes.CardColor.Yellow:
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Yellow;
                    break;
                case (int)Uno_Modes.CardColor.Green:
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Green;
                    break;
                case (int)Uno_Modes.CardColor.Blue:
                    ColorIcon.gameObject.SetActive(true); ColorIcon.sprite = Icon_Blue;
                    break;
                case (int)Uno_Modes.CardColor.All:
                    ColorIcon.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }

        }


    }
    public void MoveCard(bool IsPlayerAct = false)
    {
        // Moves not made by the player always pass; a player's own move passes only on that
        // player's turn. Example: with turn 2 and myPlayer.index 1, a drag-drop is ignored.
        if (!IsPlayerAct || (IsPlayerAct && uno_manager.head.turn == myPlayer.index))
        {
            if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
            {
                StartCoroutine(MoveCardToTable(IsPlayerAct));
            }
            else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)
            {
                // Color-changing cards wait for a color choice, so their index is parked in
                // SelectedCardIndex while the panel is open.
                if (!(ability == Uno_Modes.CardAbility.ChangeColor || ability == Uno_Modes.CardAbility.Take4CardAndChangeColor))
                {
                    uno_manager.head.network.SendMoveCard(index);
                }
                else
                {
                    uno_manager.head.table.ChangeColorPanelActivitySet(true);
                    uno_manager.head.network.SelectedCardIndex = index;
                }
            }

        }

    }
    public void CardActive(bool activity)
    {
        active = activity;
        // Block is shown over inactive cards and hidden over active ones; active also gates
        // dragging in uno_card_draggable.
        if (active == false)
        {
            Block.SetActive(true);
            return;
        }
        if (active == true)
        {
            Block.SetActive(false);
        }
    }
    public void MoveCardToTarget(RectTransform target, Ease MoveType, float Speed = 1)
    {
        uno_manager.head.PlaySound(uno_manager.head.SoundCard_0, 0.10f);

        // worldPositionStays true keeps the card where it appears on screen, so the tween animates
        // from there to the target's origin.
        rectTransform.SetParent(target, true);
        rectTransform.DOAnchorPos(Vector3.zero, Speed).SetEase(MoveType).OnComplete(() =>
        {
            // Snaps to exact zero position and rotation once the tween ends.
            rectTransform.anchoredPosition = Vector3.zero;
            rectTransform.localRotation = Quaternion.identity;
        });

        rectTransform.DOLocalRotateQuaternion(Quaternion.identity, Speed).SetEase(MoveType);
    }
    public IEnumerator MoveCardToTable(bool IsPlayerAct = false)
    {
        // The card is marked inactive first so it cannot be picked up again during the flight.
        active = false;
        this.BackGround.enabled = false;
        MoveCardToTarget(uno_manager.head.table.CardPlace, Ease.OutExpo, 0.5f);
        // The wait matches the 0.5 s tween before the table takes the card.
        yield return new WaitForSeconds(0.5f);

        uno_manager.head.table.SendCardOnTable(this, IsPlayerAct);
        rectTransform.localRotation = Quaternion.identity;

    }

}
