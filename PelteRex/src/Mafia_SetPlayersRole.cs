/*
 * Runs the opening role reveal. PlayShowCard must be started as a coroutine. It fills the owner's
 * role card and head icon, moves each player card to its matching target slot with a stagger, then
 * slides the owner card to the horizontal centre and shows the tab button. IsAnimationDone stops
 * the reveal from playing a second time. EndFirstShowRole tears the screen down once: it destroys
 * the player cards, hides the texts and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static Mafia_SetPlayersRole;

public class Mafia_SetPlayersRole : MonoBehaviour
{
    public GameObject setRolesText;
    [Header("Move Animation")]
    [SerializeField] private bool IsAnimationDone;

    [SerializeField]
    MafiaUIOwnerCard OwnerCard;

    [SerializeField]
    Button tabCardButton;

    [Header("Move Animation")]
    public RTLTMPro.RTLTextMeshPro timerTextCount;
    [Header("Move Animation")]
    public RTLTMPro.RTLTextMeshPro TitleText;
    [Header("Move Animation")]
    public RTLTMPro.RTLTextMeshPro DownText;
    public List<RectTransform> PlayersCard = new List<RectTransform>();
    public List<RectTransform> PlayersCardTarget = new List<RectTransform>();

    [SerializeField] private float moveDuration = 0.5f;
    [SerializeField] private float moveStagger = 0.05f;
    [SerializeField] private Ease moveEase = Ease.OutQuad;

    public List<Sprite> icons = new List<Sprite>();

    bool DeActiveOnce;

    [Space(10)]
    [Header("Set Head Icon")]
    public Image roleHeadIcon;

    public IEnumerator PlayShowCard()
    {
        if (!IsAnimationDone)
        {
            MafiaUIGameManager.head.narrator.PlayWellComeToGame();
            // Role data is filled before any movement so the owner card already shows its role
            // when it slides in.
            FillRoleDataOnUI();

            yield return new WaitForSeconds(0.5f);
            Sequence Seq = MoveCardsToPlayersWorldTransform();
            Seq.Play();
            yield return Seq.WaitForCompletion();

            yield return new WaitForSeconds(1);
            // This sequence is not awaited. The tab button appears 0.5 s later, while the 1.5 s
            // owner-card tween may still be running.
            Seq = MoveOwnerCardToPlayersWorldTransform();
            Seq.Play();

            IsAnimationDone = true;

            yield return new WaitForSeconds(0.5f);

            tabCardButton.gameObject.SetActive(true);
            setRolesText.SetActive(false);
        }
    }

    private Sequence MoveCardsToPlayersWorldTransform()
    {
        Sequence Seq = DOTween.Sequence();

        if (MafiaUIGameManager.head == null || MafiaUIGameManager.head.players == null)
        {
            SelvoroLog.Warning("[Mafia_SetPlayersRole] MafiaUIGameManager.head or its players list is null.");
            return Seq;
        }

        // Only as many cards move as the shorter of the two lists allows. For example, 8 cards and
        // 6 players move only the first 6. PlayersCardTarget is indexed with the same i, so it
        // needs at least count entries.
        int count = Mathf.Min(PlayersCard.Count, MafiaUIGameManager.head.players.Count);
        for (int i = 0; i < count; i++)
        {
            RectTransform card = PlayersCard[i];
            MafiaUIPlayer target = MafiaUIGameManager.head.players[i];
            // The player entry is only checked for presence. The destination comes from
            // PlayersCardTarget, not from the player's transform.
            if (card == null || target == null || target.Transform == null) continue;

            Vector3 targetPos = PlayersCardTarget[i].localPosition;

            // Card i starts at i × moveStagger. With 6 cards, a 0.05 s stagger and 0.5 s duration,
            // the last card starts at 0.25 s and the sequence ends at 0.75 s.
            Seq.Insert(i * moveStagger,
                card.DOLocalMove(targetPos, moveDuration)
                    .SetEase(moveEase));
        }

        return Seq;
    }
    private Sequence MoveOwnerCardToPlayersWorldTransform()
    {
        Sequence Seq = DOTween.Sequence();

        // The owner card keeps its current anchored y and moves its x to 0 over 1.5 s.
        Seq.Insert(0f,
           OwnerCard.cardTransform.DOLocalMove(
               new Vector3(0, OwnerCard.cardTransform.anchoredPosition.y, 0), 1.5f)
                .SetEase(Ease.InOutBack));

        return Seq;
    }

    public void EndFirstShowRole()
    {
        // Later calls return at once. The destroyed cards still sit in PlayersCard.
        if (DeActiveOnce)
            return;

        DeActiveOnce = true;

        foreach (var item in PlayersCard)
        {
            Destroy(item.gameObject);
        }

        timerTextCount.enabled = false;
        TitleText.enabled = false;
        DownText.enabled = false;
        gameObject.SetActive(false);
    }


    public void FillRoleDataOnUI()
    {
        OwnerCard.GetPlayerRole(MafiaUIGameManager.head.ownerPlayer.roleData.role);

        // SetNativeSize resizes the image to the new sprite's own pixel size.
        roleHeadIcon.sprite = MafiaUIGameManager.head.ownerPlayer.roleData.icon;
        roleHeadIcon.SetNativeSize();
    }
}
