/*
 * Represents one card on screen: its identity, where it is, which sprite faces up and whether it
 * accepts clicks. Clicks are routed by position and game state to the owning ShelemUIPlayer or to
 * MoveToTable. Every move sets the shared ShelemUIManager.isCardMoving flag and clears it when the
 * position tween completes, and OnClick ignores clicks while the flag is set. Helpers for round
 * reset, discarding and returning to the hand restore position, owner, visibility and face.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ShelemUICard : MonoBehaviour
{
    [Header("---   basic Values   ---")]
    public byte id;
    public ShelemCard.CardType type;
    public ShelemCard.Rank basicRank;
    public ShelemCard.Position position;

    [Header("---   Card Picture   ---")]
    [Space(20)]
    public Image cardImage;
    public Sprite frontCard;
    public Sprite backCard;
    public Button button;
    public Color BlockedColor;


    [Header("---   Values   ---")]
    [Space(20)]
    public ShelemUIPlayer player;
    public RectTransform rectTransform;

    /// <summary>
    /// Whether clicks are accepted; ChangeCardActivity also sets the blocked tint from it.
    /// </summary>
    public bool IsActive;
    public bool frontCardActivity;

    void Start()
    {
        button.onClick.AddListener(OnClick);
    }

    #region Main Methods
    public void OnClick()
    {
        // Ignores clicks during any card animation or while this card is blocked.
        if(ShelemUIManager.Instance.isCardMoving ||!IsActive) { return; }
        // InKingsSixExtraCards cards go to the hand. Hand cards go to the table in the PlayingCard
        // or DeclaringHokm state, or to the extra cards in the RemoveExtraCards state. Other
        // positions and states do nothing.
        switch (position)
        {
            case ShelemCard.Position.InKingsSixExtraCards:
                player.MoveCardExtraToHand(this);
                break;
            case ShelemCard.Position.InPlayersHand:
                if (ShelemUIManager.Instance.gameState == ShelemLogic.State.PlayingCard
                || ShelemUIManager.Instance.gameState == ShelemLogic.State.DeclaringHokm)
                {
                    // The play sound waits until the card reaches the table.
                    MoveToTable(0.3f,
                     player.tablePlace, () => { PlaySound(); }, true);
                }
                else if (ShelemUIManager.Instance.gameState == ShelemLogic.State.RemoveExtraCards)
                {
                    player.MoveCardHandToExtra(this);
                    ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.playCardSound);
                }
                break;
        }
        
    }

    public void Refresh()
    {
        
    }
    /// <summary>
    /// Reparents with worldPositionStays true so the card starts where it visibly is, then tweens
    /// it upright onto the target's anchor point over duration. The final values are set again on
    /// completion, and action runs only after the position tween ends.
    /// </summary>
    public void MoveToTarget(float duration, RectTransform target, [CanBeNull] System.Action action = null,
     Ease selectedEase = Ease.Linear)
    {
        ShelemUIManager.Instance.isCardMoving = true;

        rectTransform.SetParent(target, true);
        rectTransform.DOAnchorPos(Vector3.zero, duration).SetEase(selectedEase).OnComplete(() =>
        {
            rectTransform.anchoredPosition = Vector3.zero;
            ShelemUIManager.Instance.isCardMoving = false;
            action?.Invoke();
        });
        rectTransform.DOLocalRotate(Vector3.zero, duration).OnComplete(() =>
        {
            rectTransform.localRotation = Quaternion.identity;
        });
    }
    
    /// <summary>
    /// Reports the play to the logic before animating, then moves the card onto target. The owner's
    /// card takes half of duration. Another player's card ignores duration and takes 0.5 s: a 0.3 s
    /// flip that shows its face halfway, then a 0.2 s move.
    /// </summary>
    public void MoveToTable(float duration, RectTransform target, [CanBeNull] System.Action action = null, bool isClientClick = false)
    {
        if(isClientClick)
        {
            // Marks this card as the player's pending selection; BackCardToHand clears it.
            player.selectectCardToRequest = this;
        }

        ShelemUIManager.Instance.table.SendCardToLogic(player.id,id);

        ShelemUIManager.Instance.isCardMoving = true;

        rectTransform.SetParent(target, true);
        if (player.isOwner)
        {
            rectTransform.DOAnchorPos(Vector3.zero, duration/2).OnComplete(() =>
            {
                rectTransform.anchoredPosition = Vector3.zero;
                ShelemUIManager.Instance.isCardMoving = false;
                action?.Invoke();
            });
            rectTransform.DOLocalRotate(Vector3.zero, duration/2).OnComplete(() =>
            {
                rectTransform.localRotation = Quaternion.identity;
            });
        }
        else
        {
            Sequence seqq = DOTween.Sequence();
            // The player at index 2 flips about the y axis and every other player about x. The
            // angles are read once, when the sequence is built.
            if (ShelemUIManager.Instance.players.IndexOf(player) != 2)
            {
                seqq.Insert(0, rectTransform.DOLocalRotate(new Vector3(-90, rectTransform.localEulerAngles.y, rectTransform.localEulerAngles.z), 0.15f)
               .OnComplete(() => { ChangeFrontCardActivity(true); })); // Rotate halfway to see the other side of the card
                seqq.Insert(0.15f, rectTransform.DOLocalRotate(new Vector3(0, rectTransform.localEulerAngles.y, rectTransform.localEulerAngles.z), 0.15f));
            }
            else
            {
                seqq.Insert(0, rectTransform.DOLocalRotate(new Vector3(rectTransform.localEulerAngles.x,-90,  rectTransform.localEulerAngles.z), 0.15f)
               .OnComplete(() => { ChangeFrontCardActivity(true); })); // Rotate halfway to see the other side of the card
                seqq.Insert(0.15f, rectTransform.DOLocalRotate(new Vector3(rectTransform.localEulerAngles.x,0,  rectTransform.localEulerAngles.z), 0.15f));

            }

            // Starts at 0.3 s, after the flip; its completion clears isCardMoving and runs action.
            seqq.Insert(0.3f, rectTransform.DOAnchorPos(Vector3.zero, 0.2f).OnComplete(() =>
            {
                rectTransform.anchoredPosition = Vector3.zero;
                ShelemUIManager.Instance.isCardMoving = false;
                action?.Invoke();
            }));
            seqq.Insert(0.3f, rectTransform.DOLocalRotate(Vector3.zero, 0.2f).OnComplete(() =>
            {
                rectTransform.localRotation = Quaternion.identity;
            }));
            seqq.Play();
        }
    }

    /// <summary>
    /// Changes the parent.
    /// </summary>
    /// <param name="target">Target.</param>
    public void ChangeParent(RectTransform target)
    {
        rectTransform.SetParent(target, true);
        rectTransform.anchoredPosition = Vector3.zero;
        rectTransform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Changes the front card activity.
    /// </summary>
    /// <param name="active">If set to <c>true</c> active.</param>
    public void ChangeFrontCardActivity(bool active)
    {
        frontCardActivity = active;
        if (frontCardActivity)
        {
            cardImage.sprite = frontCard;
        }
        else
        {
            cardImage.sprite = backCard;
        }
    }

    /// <summary>
    /// Changes the card activity.
    /// </summary>
    /// <param name="active">If set to <c>true</c> active.</param>
    public void ChangeCardActivity(bool active)
    {
        IsActive = active;
        if (IsActive)
        {
            cardImage.color = Color.white;
        }
        else
        {
            cardImage.color = BlockedColor;
        }
    }

    /// <summary>
    /// Deactivates the card and restores its normal color.
    /// </summary>
    public void ResetActivity()
    {
        IsActive = false;
        cardImage.color = Color.white;
    }

    #endregion

    /// <summary>
    /// Hides the card and parks it face down under the table's used-cards parent.
    /// </summary>
    public void MoveToUsedCards()
    {
        position = ShelemCard.Position.InUsedCards;
        ChangeFrontCardActivity(false);
        gameObject.SetActive(false);
        ChangeParent(ShelemUIManager.Instance.table.usedCardsParent);
    }

    /// <summary>
    /// Returns the card to storage for the next round: no owner, inactive, face down and visible
    /// under the start parent. ResetActivity leaves the white tint, unlike
    /// ChangeCardActivity(false).
    /// </summary>
    public void ResetRound()
    {
        position = ShelemCard.Position.InStorage;
        player = null;
        ResetActivity();
        ChangeFrontCardActivity(false);
        ChangeParent(ShelemUIManager.Instance.table.startCardsParent);
        gameObject.SetActive(true);
    }

    public void PlaySound()
    {
        // Plays the hokme sound only when this card is of the table's hokme type or a Joker, the
        // table already holds cards, and the current match's backgroundType differs from this
        // card's type. Otherwise it plays the normal sound, so a hokme card played on an empty
        // table gets the normal sound.
        if (type == ShelemUIManager.Instance.table.hokme || type == ShelemCard.CardType.Joker)
        {
            if (ShelemUIManager.Instance.table.tableCards.Count > 0)
            {
                if (ShelemUIManager.Instance.table.currentMatch.backgroundType != type)
                {
                    ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.playHokmeCardSound);
                    return;
                }
            }
        }

        ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.playCardSound);
        
    }
    /// <summary>
    /// Undoes a pending selection: it clears the selection, removes the card from the player's
    /// list, passes it to MoveCardExtraToHand and calls sortCardsByHokme.
    /// </summary>
    public void BackCardToHand()
    {
        player.selectectCardToRequest = null;
        player.cards.Remove(this);
        player.MoveCardExtraToHand(this);
        player.sortCardsByHokme();
    }
}
