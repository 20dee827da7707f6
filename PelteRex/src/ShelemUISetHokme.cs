/*
 * Lets the hokm declarer pick a suit and shows the chosen hokm. ShowHokmePanel stores the actor
 * and card ids and scales the panel in; each suit button posts those ids with the suit's byte.
 * RefreshHokme swaps the icon, hides the panel, pulses the icon, plays a sound and re-sorts a
 * hand.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class ShelemUISetHokme : MonoBehaviour
{
    public Image icon;
    public RectTransform iconRect;
    public List<Sprite> hokmesSprites = new List<Sprite>();
    [Space(20)]
    [Header("---   Table Values   ---")]
    public RectTransform usedCardsParentTable;

    #region Button
    public Button buttonHeart;
    public Button buttonClubs;
    public Button buttonDiamonds;
    public Button buttonSpades;
    #endregion

    byte actorId;
    byte cardId;

    private void Start()
    {
        buttonHeart.onClick.AddListener(delegate { PickHokme((((byte)ShelemCard.CardType.Hearts))); });
        buttonClubs.onClick.AddListener(delegate { PickHokme((((byte)ShelemCard.CardType.Clubs))); });
        buttonDiamonds.onClick.AddListener(delegate { PickHokme((((byte)ShelemCard.CardType.Diamonds))); });
        buttonSpades.onClick.AddListener(delegate { PickHokme((((byte)ShelemCard.CardType.Spades))); });
    }

    public void RefreshHokme(byte hokme)
    {
        // Repeating the same value does nothing, so the pulse, sound and sort run once per change.
        // hokme indexes hokmesSprites directly, so the list order must follow the CardType byte
        // values.
        if (icon.sprite == hokmesSprites[hokme])
        {
            return;
        }
        icon.sprite = hokmesSprites[hokme];

        // The panel is hidden only when it is at full scale; during its 0.5 s opening tween it is
        // left alone.
        if (usedCardsParentTable.localScale == Vector3.one)
        {
            usedCardsParentTable.localScale = Vector3.zero;
            usedCardsParentTable.gameObject.SetActive(false);
        }

        iconRect.DOScale(new Vector3(3, 3, 3), 0.5f).OnComplete(() =>
           {
               iconRect.DOScale(new Vector3(1, 1, 1), 0.3f);
           });
        ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.showHokmeSound);

        // Sorts the hand of the first entry in the manager's players list.
        ShelemUIManager.Instance.players[0].sortCardsByHokme();
    }
    public void ShowHokmePanel(byte actorId, byte cardId)
    {
        this.actorId = actorId;
        this.cardId = cardId;
        this.usedCardsParentTable.gameObject.SetActive(true);
        this.usedCardsParentTable.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
    }
    #region on click buttons
    public void PickHokme(byte value)//on click buttons
    {
        ShelemUIManager.Instance.network.PostToServer_PlayHokmeDeclaringCard(actorId, cardId, value);
    }
    #endregion

    public void ResetRound()
    {
        // Clearing the sprite makes the next RefreshHokme see a different sprite and run; the
        // pulse then scales the icon back up from zero.
        this.iconRect.localScale = Vector3.zero;
        this.icon.sprite = null;
    }
}
