using DG.Tweening;
using JetBrains.Annotations;
using static MafiaLogic;
using RTLTMPro;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player's seat. Refresh applies a server snapshot to every part of it.
/// </summary>
public class MafiaUIPlayer : MonoBehaviour
{
    [Header("Player Sprites")]
    public List<Sprite> HandStikersSprites = new List<Sprite>();
    public enum HandStickersId
    {
        Like,
        DisLike
    }


    //شماره بازیکن
    public byte index;
    //شماره بازیکن نمایش داده شده در صفحه
    public byte indexInUI;
    //مقدار فتو کارت برای سیستم
    public byte VoteCounterTextCounter;
    public string Name;


    // شماره
    [Space(20)]
    public bool IsOwner;
    //وضعیت میکرفون کابر
    public bool IsMicrophoneActive;
    //چالش فعال
    public bool IsRequestForChallenge, IsChallengeAccepted, IsVoted, IsAccused, CanActAtNight;



    //نمایش لحظه ای افکت هایی که روی بازیکن زده میشوند و یا باید نمایان شوند
    [Space(20)]
    public Present present;
    public ProfileImage Profile;
    public RectTransform Transform;


    [Header("JustFor Owner")]
    //مدیریت باکس تعاملات دیگر بازیکنان
    [SerializeField]
    [CanBeNull]
    public MafiaUIPlayerInputPanelManager InputPanel;
    //مدیریت اطلاع رسانی باکس صدا
    [SerializeField]
    [CanBeNull]
    public MafiaUIOwnerNotification notificationPanel;


    //مربوط به زمانی که بازیکن در حالت های
    //بین شب و مشخص کردن بازیکنی که باید کشته شود
    //یا شب برای انتخاب همسان شب
    //یا محاکمه بازیکین که کشته نمیشود
    [Space(20)]
    [Header("Player States")]
    public MafiaUIGetPlayerEffect mafiaUIGetPlayerEffect;
    public Mafia_Player.PlayerGameState PlayerGameState;
    public MafiaRolesData roleData;
    public Mafia_Player.PlayerHealthState state;
    public Mafia_Player.PlayerTarget ProfileTarget;

    //نمایش افکت های بازیکنان که در حالت آنباشن هستند
    //یا توسط بازیکن صاحب اختیار در حالت  هدف قرار گرفته باشند
    [Space(20)]
    public RTLTextMeshPro Profile_index;
    public RTLTextMeshPro Profile_challenge_Text;
    public RTLTextMeshPro VoteCounterText;

    [Space(20)]
    [Header("Challenge Panels")]
    //تایید و یا رد تایید درخواست چالش
    public Button Owner_challengeRequestImage;
    //نمایش درت خر درخواست چالش
    public GameObject Other_challengeRequest;

    //عکس وضعیت و نقش
    [Space(20)]
    [Header("Profile Images")]
    public Image Image_ProfileTarget;
    public Image Image_ProfileIcon;
    public Image Image_HandSticker;
    public Image Image_BackgroundIndex;
    public Sprite OwnerBackgroundIndex;


    //آیکن های بازیکنان
    [Space(20)]
    [Header("Profile Panels")]
    //پنل مدیریت حرف زدن و یا بر حسب حالت های مختلف به جز شب نمودار نمایش تاییی های روز
    public GameObject ProfileIconPanel;
    //پنل نمایانگر دست رای دادن
    public GameObject VoteCounterPanel;
    //پنل نمایانگر جواب های دست
    public GameObject HandVote;
    //انیمیشی کراتور مربوط به تصاویر استیکر های دست
    public Animator HandStickerAnim;

    //بورد مربوط به نمایش نقش بازیکن در حالت شب
    [Space(20)]
    [Header("Night RoleBoard")]
    public Image RoleBoard;
    public RTLTextMeshPro RoleText;

    //آیکن های استیکر های دستی
    [Space(20)]
    [Header("Hand Icons")]
    public Sprite Like;
    public Sprite Dislike;
    public Sprite Challenge;
    public Sprite Vote;

    //آیکن های استیکر های بازیکنان
    [Header("Profile Icons")]
    public Sprite profileIcon_Speak;
    public Sprite profileIcon_MuteSpeak;
    public Sprite profileIcon_Vindication;
    public Sprite profileIcon_Dead;
    public Sprite profileIcon_Sleep;
    //ایفکت زدن گلوله به بازیکن
    public MafiaUIKillByShotEffect ProfileShotEffect;

    //ایکن مربوط به تارگت های دوبازیکنان
    [Header("Target Icons")]
    public Sprite profileIcon_RedTarget;
    public Sprite profileIcon_GreenTarget;

    private void Start()
    {
        Owner_challengeRequestImage.gameObject.SetActive(false);
    }

    //متد دریافت اسنپشات اصلی و تنظیم هر بخش
    public void Refresh(MafiaPlayerSnapshot snapshot)
    {
        index = snapshot.Index;
        // index is zero-based and the seat shows it one-based, so index 0 shows "1". The byte cast
        // wraps 255 to 0.
        indexInUI = (byte)(index + 1);
        CanActAtNight = snapshot.IsNightActActive;
        Profile_index.text = indexInUI.ToString();
        VoteCounterTextCounter = snapshot.VoteCount;
        VoteCounterText.text = snapshot.VoteCount.ToString();

        // Role and health are applied first because RefreshProfile, through RefreshRoleBoard,
        // reads roleData and state.
        RefreshRole(snapshot.Role);
        RefreshHealth(snapshot.Health);
        RefreshProfile(snapshot.State, snapshot.IsPlayerAccused);

        RefreshProfileTarget(snapshot.Target);
        RefreshInputPanel(snapshot.State, snapshot.IsCurrentTurn);
        RefReshVote(snapshot.IsPlayerVoted);

        RefreshChallenge(snapshot.IsRequestForChallenge, snapshot.IsChallengeAccepted);

        //تن دادن بازیکن صاحب به این متد برای اطلاعتاش
        if (IsOwner == true && notificationPanel != null)
        {
            notificationPanel.RefreshState();
        }
    }

    private void RefreshProfile(Mafia_Player.PlayerGameState State, bool Accused)
    {
        switch (State)
        {
            case Mafia_Player.PlayerGameState.none:
                VoteCounterPanel.SetActive(false);

                //در صورتی که حالت بازی شب نباشد
                //زمانی که بازیکن صاحب نقش مشخص است
                //متد به این نحوه است که باید در فاز روز و یا محاکمه ها عمل به نماش سیمب مربوط به میکروفون
                //در حالت روشن بودن را بپردازد
                if (MafiaUIGameManager.head.gameState != MafiaLogic.GameState.Night)
                {
                    ShowProfileIcon(profileIcon_Speak, false);
                }

                RefreshRoleBoard();
                break;
            case Mafia_Player.PlayerGameState.Speaking:
                IsMicrophoneActive = true;
                VoteCounterPanel.SetActive(false);
                ShowProfileIcon(profileIcon_Speak, true);
                RefreshRoleBoard();

                //در صورت روشن نبودن میکروفحن
                if (IsOwner == true && voice != null)
                {
                    voice.SetMuted(false);
                }
                break;
            case Mafia_Player.PlayerGameState.Mute:
                IsMicrophoneActive = false;
                VoteCounterPanel.SetActive(false);
                ShowProfileIcon(profileIcon_MuteSpeak, true);
                RefreshRoleBoard();

                //در صورت روشن نبودن میکروفحن
                if (IsOwner == true && voice != null)
                {
                    voice.SetMuted(true);
                }
                break;
            case Mafia_Player.PlayerGameState.GettingVote:
                VoteCounterPanel.SetActive(true);
                //در صورت محاکمه شدن بازیکن
                if (Accused == true)
                {
                    ShowProfileIcon(profileIcon_Vindication, true);
                }
                //در صورت انتخاب بازیکن برای محاکمه
                else
                {
                    ShowProfileIcon(profileIcon_Speak, false);
                }
                break;
            case Mafia_Player.PlayerGameState.Accused:
                VoteCounterPanel.SetActive(false);
                ShowProfileIcon(profileIcon_Vindication, true);
                break;
            case Mafia_Player.PlayerGameState.Killed:
                VoteCounterPanel.SetActive(false);
                ShowProfileIcon(profileIcon_Dead, true);
                RefreshRoleBoard();
                break;
            case Mafia_Player.PlayerGameState.KilledByShot:
                VoteCounterPanel.SetActive(false);
                RefreshRoleBoard();
                // The shot plays only on the change into KilledByShot, so repeated snapshots do
                // not replay it.
                if (PlayerGameState != Mafia_Player.PlayerGameState.KilledByShot)
                {
                    PlayShotOnProfile();
                }

                break;
            default:
                break;
        }

        // Stored after the switch, so the check above compares against the previous state.
        PlayerGameState = State;
    }

    private void RefreshProfileTarget(Mafia_Player.PlayerTarget newTarget)
    {
        ProfileTarget = newTarget;

        switch (ProfileTarget)
        {
            case Mafia_Player.PlayerTarget.none:
                SetTargetIconOnProfile(null, false);
                break;
            case Mafia_Player.PlayerTarget.Red:
                SetTargetIconOnProfile(profileIcon_RedTarget, true);
                break;
            case Mafia_Player.PlayerTarget.Green:
                SetTargetIconOnProfile(profileIcon_GreenTarget, true);
                break;
            default:
                break;
        }
    }

    private void RefreshInputPanel(Mafia_Player.PlayerGameState PlayerState, bool Isturned)
    {
        //فقط در صورتی این متد اجرا شود که احتیاری باشد و بازیکن صاحب نقش باشد
        if (InputPanel == null || IsOwner == false) { return; }

        //و همچنین وضعیت بازیکن برای حالت شب و در طلی آن نمایش پاککردن دکمه فرستادن برای بازیکنی که حال زو است نمایصی اچگرنه وات دیگه
        InputPanel.SetPanelState(PlayerState, MafiaUIGameManager.head.gameState, Isturned);

        //در صورت برابر بودن حالت یا شب یا غیر از آب مدیریت پنل
        if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Night)
        {
            //مدیریت پنل
            InputPanel.ActUIActivity();
        }
    }

    private void RefReshVote(bool IsPlayerVoted)
    {
        IsVoted = IsPlayerVoted;

        if (IsPlayerVoted == true)
        {
            ShowVoteSticker(Vote, true);
        }
        else
        {
            ShowVoteSticker(null, false);
        }
    }

    private void RefreshChallenge(bool IsRequestForChallenge, bool IsChallengeAccepted)
    {
        this.IsRequestForChallenge = IsRequestForChallenge;
        this.IsChallengeAccepted = IsChallengeAccepted;

        //درخواست چالش
        if (IsRequestForChallenge == true && IsChallengeAccepted == false)
        {
            ChallengeHandler("قبول چالش", true);
        }
        //قبول شدن درخواست چالش
        else if (IsChallengeAccepted == true)
        {
            ChallengeHandler("قبول شد", true);
        }
        //دریافت چالش
        else
        {
            ChallengeHandler("چالش دادن", false);
        }

        //این قسمت باید درست تصیم و کار را مدیریت بکند
        if (index != MafiaUIGameManager.head.network.Turn)
        {
            //در قسمتی که صاحب باشد نمایش سایر وضعیت  ها صالح شده برای  دیگران
            if (IsOwner & IsChallengeAccepted == true)
            {
                InputPanel.ChangeChallengeState(true, true, "قبول شد");
            }
            //در قسمتی که صاحب نباشد نمایش وضعیت بر روی درخواست چالش   
            if (!IsOwner & IsChallengeAccepted == true && MafiaUIGameManager.head.ownerPlayer.IsRequestForChallenge == true)
            {
                MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.ChangeChallengeState(true, false, "رد شد");
            }
        }
    }

    private void RefreshHealth(Mafia_Player.PlayerHealthState newHealth)
    {
        //در صورتی که بازیکن صاحب نقش خودش باشد و زنده بوده و اکنون کشته شده باشد
        //نمایش علت خروج او از بازی
        if (state == Mafia_Player.PlayerHealthState.Alive && newHealth == Mafia_Player.PlayerHealthState.Dead && IsOwner == true)
        {
            //در صورت محاکمه شدن کاربر
            if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Night)
            {
                MafiaUIGameManager.head.panelTargetResult.ShowPopularPanel(
                    "شما محاکمه شدید",
                    "شما توسط مردم محاکمه شدید و از بازی خارج شدید",
                    MafiaUIGameManager.head.panelTargetResult.execution,
                    4f
                );
            }
            //در صورت زده شدن توسط مافیا
            else if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Day)
            {
                MafiaUIGameManager.head.panelTargetResult.ShowPopularPanel(
                    "شما کشته شدید",
                    "شما توسط مافیا کشته شدید و از بازی خارج شدید",
                    MafiaUIGameManager.head.panelTargetResult.shot,
                    4f
                );
            }
        }

        state = newHealth;
    }

    private void RefreshRole(Mafia_Player.PlayerRole Role)
    {
        // roleData becomes null if RolesData has no entry for Role.
        roleData = MafiaUIGameManager.head.RolesData.Find(r => r.role == Role);
    }

    //متد مدیریت نمایش تخته در شب برای همکاری بین مردان
    private void RefreshRoleBoard()
    {
        //در صورتی که بازی شب نباشد باید ابتدا جلویاین قدم از خروجی گزاری گرفته شود
        if (MafiaUIGameManager.head.gameState != MafiaLogic.GameState.Night) { return; }



        //بازیکن مرده
        if (state == Mafia_Player.PlayerHealthState.Dead)
        {
            //غیر فعال کردم تصویر بورد نقش
            RoleBoard.gameObject.SetActive(false);
            //توقف افکت های بازیکن
            mafiaUIGetPlayerEffect.StopNightEffect();

            //در صوت بازیکنی که در تیم مافیاست و یا بازیکن صاحب نقش در مافیا باشد نمایش رد موقعیت وی
            if (roleData.team == GameTeams.Bad && MafiaUIGameManager.head.ownerPlayer.roleData.team == GameTeams.Bad)
            {
                //فعال کردن تصویر بورد
                RoleBoard.gameObject.SetActive(true);
                //ست کردن نام روی به نام بازیکن
                RoleText.text = roleData.displayName;
            }
        }

        // بازیکن زنده و یا بازیکن صاحب نقش خوب
        else
        {
            //در صوت بازیکن صاحب خوب بودن
            if (MafiaUIGameManager.head.ownerPlayer.roleData.team == GameTeams.Good)
            {
                //غیر فعال کردن بوردنقش بازیکن صاحب نقش
                RoleBoard.gameObject.SetActive(false);
                //ست کردن آیکن بازیکنی که هستش
                ShowProfileIcon(profileIcon_Speak, false);

                //بازیکنی دیگر هر کاربر خوب
                if (this.IsOwner == true && roleData.role != Mafia_Player.PlayerRole.Good && roleData.role != Mafia_Player.PlayerRole.Armored)
                {
                    return;
                }
                //ست کردن افکت اماده باش تچال بودن بازیکن
                mafiaUIGetPlayerEffect.SetUIEffectSleep();
            }
            //در صوت بازیکن صاحب بد بودن
            else if (MafiaUIGameManager.head.ownerPlayer.roleData.team == GameTeams.Bad)
            {
                //در صورت بازیکنی خوب باشد بازیکنی دیگر جز همان مافیاها
                if (roleData.team == GameTeams.Good)
                {
                    //ست کردن آیکن بلندگو
                    ShowProfileIcon(profileIcon_Speak, false);

                    mafiaUIGetPlayerEffect.SetUIEffectSleep();
                }
                //از بازیکنی بد باشد
                else if (roleData.team == GameTeams.Bad)
                {
                    //فعال کردن بودنقش
                    RoleBoard.gameObject.SetActive(true);
                    //ست کردن آیکن بلندگو
                    ShowProfileIcon(profileIcon_Speak, false);
                    //نمایش موقعیت بازیکن
                    RoleText.text = roleData.displayName;
                }
            }
        }
    }

    //متد ست کردن حالت صاحب بودن
    public void MakePlayerOwner()
    {
        // Called once for the local player's seat. IsOwner gates the voice, input panel and
        // notification updates.
        IsOwner = true;
        Image_BackgroundIndex.sprite = OwnerBackgroundIndex;
    }


    #region Events

    //پذیرش اجرای چالش
    public void AcceptChallenge()
    {
        //در صوت عدم قبول چالش
        if (IsChallengeAccepted == false)
        {
            // The accept request is sent only when the challenge is not already accepted, so
            // repeated clicks do not send it again.
            MafiaUIGameManager.head.PlayerSendAcceptChallengeRequest(index);
        }
    }

    #endregion

    #region Helpers

    //متد مانیتور کردی نشانگر پروفایل
    public void ShowProfileIcon([CanBeNull] Sprite Icon, bool IsActive)
    {
        //غرار ارفتن پروفایل نشان دهنده وضعیت در پروفایل
        ProfileIconPanel.SetActive(IsActive);

        if (Icon != null)
        {
            Image_ProfileIcon.sprite = Icon;
        }
    }

    //نمایش نشانگر صزت دست بازیکنان
    private void ShowVoteSticker([CanBeNull] Sprite Icon, bool IsActive)
    {
        HandVote.SetActive(IsActive);

        //در صورت داشتن تصویر آیکن به روز رسانی شود
        if (Icon != null)
        {
            Image_HandSticker.sprite = Icon;
            Image_HandSticker.SetNativeSize();
        }
    }

    //مدیران نمایش استیکر های دست هایی که میتواند روی پروفایل قرار بگیرد
    public void ShowHandSticker(int spriteId)
    {
        //آیدی تصویر استیکر
        Sprite sprite = HandStikersSprites[spriteId];

        //در صورت داشتن تصویر جایگزین استیکر فعال شدانیمیشن برای نمایش بوردماده تصویر
        if (sprite != null)
        {
            Image_HandSticker.sprite = sprite;
            Image_HandSticker.SetNativeSize();
            HandStickerAnim.SetTrigger("show");
        }
    }

    //متد برای دریافت روی ای که باید نمایان شود که سه حالت دارد
    private void ChallengeHandler(string TitleText, bool IsActive)
    {
        Profile_challenge_Text.text = TitleText;

        // فعال بودن چالش
        if (IsActive)
        {
            //در صورت صحت ما بازیکن نوبت دهنده باشیم دکمه فرستادن قابلیلت دادن چالش فرستادن را داشته باشیم
            if (MafiaUIGameManager.head.network.Turn == MafiaUIGameManager.head.ownerPlayer.index)
            {
                Other_challengeRequest.gameObject.SetActive(false);
                Owner_challengeRequestImage.gameObject.SetActive(true);
            }
            //صرف نظر از هر بازیکنی باید متن چالش فعال باشد
            else
            {
                Owner_challengeRequestImage.gameObject.SetActive(false);
                Other_challengeRequest.gameObject.SetActive(true);
            }
        }
        //غیر فعال بودن دکمه و متن چالش
        else
        {
            Owner_challengeRequestImage.gameObject.SetActive(false);
            Other_challengeRequest.gameObject.SetActive(false);
        }
    }

    //متد نمایش تصویر مشخض کردن هدف بازیکن
    private void SetTargetIconOnProfile([CanBeNull] Sprite Icon, bool IsActive)
    {
        Image_ProfileTarget.gameObject.SetActive(IsActive);

        if (Icon != null)
        {
            Image_ProfileTarget.sprite = Icon;
            Image_ProfileTarget.SetNativeSize();
        }
    }

    //متد پخش شدن آنیمیشن اصابت گلوله
    private void PlayShotOnProfile()
    {
        ProfileShotEffect.Play();
    }

    private void Log(string message)
    {
        SelvoroLog.LogColor("Player Log : " + message, Color.blueViolet, null, "Log");
    }
    #endregion

    #region  From GameManager
    // درخواست تغییر هدف
    public void ChangeTargetRequest()
    {
        MafiaUIGameManager.head.ChangeTargetRequest(index, ProfileTarget);
    }
    #endregion

    //کنترلر صدای بازیکن
    private MediaStreamController voice
    {
        // Resolved on every access. Callers check for null before using it.
        get
        {
            return MediaStreamController.Resolve();
        }
    }
}
