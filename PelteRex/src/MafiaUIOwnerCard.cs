using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local player's role card. It flips between the picture side and the description side, and
/// also fills the input panel's role icon and name.
/// </summary>
public class MafiaUIOwnerCard : MonoBehaviour
{

    /// <summary>
    /// نقش صاحب کارت
    /// </summary>
    [SerializeField]
    MafiaRolesData OwnerRole;
    [Space(10)]
    [Header("Card Objects")]
    /// <summary>
    /// جاگه پیچش ترنسفرم کارت
    /// </summary>
    public RectTransform cardTransform;
    [SerializeField]
    UnityEngine.UI.Image cardImage;
    /// <summary>
    /// کارت روی نقش بازیکن
    /// </summary>
    [SerializeField]
    private Sprite FrontCard;
    /// <summary>
    /// تصویر کارتی که نقشش داخل آن وجود دارد
    /// </summary>
    [SerializeField]
    private Sprite BackCard;
    /// <summary>
    ///  نام کارت روی کارت
    /// </summary>
    [SerializeField]
    RTLTextMeshPro Front_title;
    /// <summary>
    ///  نام کارت داخل روی کارت
    /// </summary>
    [SerializeField]
    RTLTextMeshPro Back_title;
    /// <summary>
    /// توضیحات کارت داخل کارت
    /// </summary>
    [SerializeField]
    RTLTextMeshPro Back_Discription;


    [Space(20)]
    [Header("InputPanel Objects")]
    /// <summary>
    /// آیکن نقش صاحب نقش
    /// </summary>
    [SerializeField]
    Image RoleIcon;
    /// <summary>
    /// نام نشئ صاحب نقش
    /// </summary>
    [SerializeField]
    RTLTextMeshPro RoleName;


    [Space(10)]
    [SerializeField]
    private bool inProccess;

    //متد تاب کارت
    public void TabCard()
    {
        // inProccess blocks a new flip while the tweens run. It is cleared only when the second
        // tween completes.
        if (!inProccess)
        {
            inProccess = true;

            // The card turns to 90 degrees, edge-on, so the sprite swap happens while the face is
            // not visible, then turns back to 0. Each half takes 0.5 s, one second in total.
            cardTransform.DOLocalRotate(new Vector3(0, 90, 0), 0.5f)
            .OnComplete(
                () =>
                {
                    //در صورت پیدا کردن تصویر مثبت یا منفی
                    if (cardImage.sprite == FrontCard)
                    {
                        cardImage.sprite = BackCard;
                        Back_title.enabled = true;
                        Back_Discription.enabled = true;
                        Front_title.enabled = false;
                    }
                    else
                    {
                        cardImage.sprite = FrontCard;
                        Back_title.enabled = false;
                        Back_Discription.enabled = false;
                        Front_title.enabled = true;
                    }

                    cardTransform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f)
                    .OnComplete(
                        () =>
                        {
                            inProccess = false;
                        }
                    );
                }
            );
        }
    }

    //متد مربوت کردن تمام اجزا
    public void GetPlayerRole(Mafia_Player.PlayerRole role)
    {
        // RolesData must hold an entry for this role, because Find returns null when nothing
        // matches.
        OwnerRole = MafiaUIGameManager.head.RolesData.Find(x => x.role == role);
        Back_Discription.text = OwnerRole.description;
        Back_title.text = OwnerRole.displayName;
        Front_title.text = OwnerRole.displayName;
        FrontCard = OwnerRole.cardPicture;
        // Loading a role always resets the card to the picture side.
        cardImage.sprite = FrontCard;
        RoleIcon.sprite = OwnerRole.icon;
        RoleName.text = OwnerRole.displayName;
    }
}
