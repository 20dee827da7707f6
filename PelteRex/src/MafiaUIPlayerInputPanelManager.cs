/*
 * Drives the owner player's action bar in the mafia game UI. SetPanelState takes the player's
 * state, the game phase and whether it is the owner's turn, and picks a speaking, hand-sticker,
 * voting, no-action or night layout by toggling panel GameObjects. Button handlers read the turn,
 * phase and owner state from MafiaUIGameManager.head and its network object, then forward
 * microphone, challenge, vote, skip, sticker and night-target requests to it. Microphone sprites
 * and animators are refreshed only when a layout is chosen, so they reflect
 * OwnerPlayer.IsMicrophoneActive as of the latest SetPanelState call.
 */
using RTLTMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MafiaUIPlayerInputPanelManager : MonoBehaviour
{
    [Header("Notification")]
    public RTLTextMeshPro Text_Notification;


    [Space(20)]
    [Header("RegularOptions")]
    public RTLTextMeshPro Text_RoleName;
    public RTLTextMeshPro Text_DayCounter;//for day and night
    public RTLTextMeshPro Text_TimeCounter;//for (Mic)Talktiming and (Vot)Votting timing

    public GameObject Panel_NoneAction_Parent;
    public GameObject Panel_NoneAction_Talking;
    public GameObject Panel_NoneAction_Voting;


    [Space(20)]
    [Header("RegularOptions")]
    public Image Image_Days;
    public Sprite Sprite_Sun;//For Daytime
    public Sprite Sprite_Moon;//ForNighttime

    public Slider Timer;


    [Space(20)]
    [Header("YourTurnOptions")]
    public Animator daytalkingMicAnim;
    public Animator nightMicAnim;
    public GameObject Panel_YourTurnOptions;
    public GameObject Panel_YourTurnOptions_DayTalkingMode;
    public GameObject MicrophoneButtonInNightPanel;



    public Image Image_Target;
    public Image Image_Microphone;
    public Sprite Sprite_RedTarget;
    public Sprite Sprite_GreenTarget;
    public Sprite Sprite_MicrophoneActive;
    public Sprite Sprite_MicrophoneMute;
    /// <summary>
    /// ChangeTargetMode flips this between Green and Red on the owner's turn; it starts as Green.
    /// </summary>
    [SerializeField] public Mafia_Player.PlayerTarget ProfileTarget = Mafia_Player.PlayerTarget.Green;

    [Space(20)]
    [Header("OthersTurnOptions")]
    public GameObject Panel_OthersTurnOptions;
    public GameObject Panel_OthersTurnOptions_DayTalkingMode;
    public GameObject Panel_OthersTurnOptions_VoteMode;

    public Button ChallengeButton;
    public Image ChallengeImage;
    public Image Image_ChallengeState;
    public RTLTextMeshPro Text_ChallengeState;
    public Sprite Sprite_ChallengeDenied;
    public Sprite Sprite_ChallengeAccepted;


    [Space(20)]
    public MafiaUIPlayer OwnerPlayer;
   
   
   
    [Space(20)]
    public List<MafiaUIPlayer> Targets = new();
    public int TargetLimit = 1;
    /// <summary>
    /// Time.time of the last accepted hand sticker; SendHandSticker measures the cooldown from it.
    /// </summary>
    public float LastTimeSendSticker;

    [Header("For HandStickers")]
    public float cooldownSeconds = 3f;


    [Space(20)]
    public List<Button> AllButtons = new();
    public List<Image> AllImages = new();



    [Header("ForNight")]
    public RectTransform Panel_Night;
    public Image actIcon;
    public Image Image_NightMicrophone;
    public Button actBtn;
    public Color DeActiveButtonColor;
    public Color DeActiveImageColor;
    /// <summary>
    /// Set once DeActiveButtons has run, so later killed states don't dim the controls again.
    /// </summary>
    private bool isOwnerDead;

    /// <summary>
    /// The challenge button is handled first and death dimming second. The switch then only changes
    /// which panels are visible, and phases it doesn't list leave the layout as it was.
    /// </summary>
    public void SetPanelState(Mafia_Player.PlayerGameState playerState, MafiaLogic.GameState gameState, bool IsOwnerTurn)
    {
        // The challenge control is enabled only after the first day (dayCount above 0) and only
        // while the owner is alive; nothing in this method disables it again.
        if (MafiaUIGameManager.head.network.dayCount > 0 && OwnerPlayer.state == Mafia_Player.PlayerHealthState.Alive)
        {
            ChallengeButton.interactable = true;
            ChallengeImage.color = new Color(255, 255, 255, 255);

        }
        // Both kinds of death dim the controls; DeActiveButtons itself stops this from repeating.
        if (playerState == Mafia_Player.PlayerGameState.Killed || playerState == Mafia_Player.PlayerGameState.KilledByShot)
            DeActiveButtons();


        switch (gameState)
        {
            case MafiaLogic.GameState.Night: SetPanel_NightAction(); break;
            case MafiaLogic.GameState.DayTalking:
                // During day talking the speaker gets the microphone layout and every other player
                // gets the hand-sticker layout.
                if (IsOwnerTurn)
                    SetPanel_Speaking();
                else
                    SetPanel_HandSticker();
                break;
            case MafiaLogic.GameState.Inquiry: SetPanel_Votting(); break;
            case MafiaLogic.GameState.Vote:
            case MafiaLogic.GameState.FinalVote:
                // In Vote and FinalVote the player whose turn it is gets no controls, while
                // everyone else gets the voting layout.
                if (IsOwnerTurn) SetPanel_NoneAction();
                else SetPanel_Votting();
                break;
            // In Vindication and Execution only the turn owner gets the speaking layout.
            case MafiaLogic.GameState.Vindication:
            case MafiaLogic.GameState.Execution:
                if (IsOwnerTurn) SetPanel_Speaking();
                else SetPanel_NoneAction();
                break;
            case MafiaLogic.GameState.FinishGame:
                SetPanel_NoneAction();
                break;

        }

    }

    /// <summary>
    /// Speaking layout: the own-turn panel in day-talking mode. The day microphone sprite and
    /// animation follow IsMicrophoneActive, and the night animator is stopped and hidden.
    /// </summary>
    private void SetPanel_Speaking()
    {
        Panel_Night.gameObject.SetActive(false);


        Panel_OthersTurnOptions.SetActive(false);
        Panel_YourTurnOptions.SetActive(true);

        Panel_NoneAction_Parent.SetActive(false);


        Panel_NoneAction_Talking.SetActive(false);
        Panel_NoneAction_Voting.SetActive(false);
        Panel_YourTurnOptions_DayTalkingMode.SetActive(true);

        if (OwnerPlayer.IsMicrophoneActive)
        {
            Image_Microphone.sprite = Sprite_MicrophoneActive;
            daytalkingMicAnim.speed = 1;
            daytalkingMicAnim.gameObject.SetActive(true);

        }
        else
        {
            Image_Microphone.sprite = Sprite_MicrophoneMute;
            daytalkingMicAnim.speed = 0;
            daytalkingMicAnim.gameObject.SetActive(false);

        }

        nightMicAnim.speed = 0;
        nightMicAnim.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hand-sticker layout for listeners during day talking: the others'-turn panel, with its vote
    /// sub-panel hidden.
    /// </summary>
    private void SetPanel_HandSticker()
    {
        Panel_Night.gameObject.SetActive(false);
        Panel_OthersTurnOptions.SetActive(true);
        Panel_YourTurnOptions.SetActive(false);

        Panel_NoneAction_Parent.SetActive(false);


        Panel_NoneAction_Talking.SetActive(false);
        Panel_NoneAction_Voting.SetActive(false);



        Panel_OthersTurnOptions_VoteMode.SetActive(false);
        Panel_OthersTurnOptions_DayTalkingMode.SetActive(true);
    }

    /// <summary>
    /// Takes the phase from MafiaUIGameManager.head rather than a parameter. Vote and FinalVote
    /// show the voting message; every other phase, FinishGame included, shows the talking message.
    /// </summary>
    public void SetPanel_NoneAction()
    {
        Panel_NoneAction_Parent.SetActive(true);
        if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Vote || MafiaUIGameManager.head.gameState == MafiaLogic.GameState.FinalVote)
        {
            Panel_NoneAction_Talking.SetActive(false);
            Panel_NoneAction_Voting.SetActive(true);
        }
        else
        {
            Panel_NoneAction_Talking.SetActive(true);
            Panel_NoneAction_Voting.SetActive(false);
        }
        Panel_Night.gameObject.SetActive(false);

        Panel_YourTurnOptions_DayTalkingMode.SetActive(false);

        Panel_OthersTurnOptions.SetActive(false);
        Panel_YourTurnOptions.SetActive(false);

    }

    /// <summary>
    /// Voting layout, used in Inquiry and for non-turn players in Vote and FinalVote. The no-action
    /// children are left as they were because their parent is hidden.
    /// </summary>
    private void SetPanel_Votting()
    {
        Panel_Night.gameObject.SetActive(false);


        Panel_OthersTurnOptions.SetActive(true);
        Panel_YourTurnOptions.SetActive(false);

        Panel_NoneAction_Parent.SetActive(false);


        Panel_OthersTurnOptions_DayTalkingMode.SetActive(false);
        Panel_OthersTurnOptions_VoteMode.SetActive(true);
    }

    /// <summary>
    /// Night layout. Only Bad-team owners get the night microphone button, whose sprite and
    /// animation follow IsMicrophoneActive. The act icon starts as the role's NightIcon, and
    /// ChangenegotiationIcon may then swap it and sets its colours.
    /// </summary>
    private void SetPanel_NightAction()
    {
        if (OwnerPlayer.roleData.team == MafiaLogic.GameTeams.Bad)
        {
            MicrophoneButtonInNightPanel.SetActive(true);

            if (OwnerPlayer.IsMicrophoneActive)
            {
                Image_NightMicrophone.sprite = Sprite_MicrophoneActive;
                nightMicAnim.speed = 1;
                nightMicAnim.gameObject.SetActive(true);

            }
            else
            {
                Image_NightMicrophone.sprite = Sprite_MicrophoneMute;
                nightMicAnim.speed = 0;
                nightMicAnim.gameObject.SetActive(false);
            }
        }
        else
        {
            MicrophoneButtonInNightPanel.SetActive(false);
            nightMicAnim.speed = 0;
            nightMicAnim.gameObject.SetActive(false);
        }


        daytalkingMicAnim.speed = 0;
        daytalkingMicAnim.gameObject.SetActive(false);
        Panel_NoneAction_Parent.SetActive(false);

        Panel_YourTurnOptions_DayTalkingMode.SetActive(false);
        Panel_OthersTurnOptions.SetActive(false);
        Panel_YourTurnOptions.SetActive(true);

        Panel_Night.gameObject.SetActive(true);

        actIcon.sprite = OwnerPlayer.roleData.NightIcon;
        ChangenegotiationIcon();

    }

    /// <summary>
    /// Disables every button in AllButtons and greys out its image, then greys out every image in
    /// AllImages. It runs at most once per component, because this class never clears isOwnerDead.
    /// </summary>
    private void DeActiveButtons()
    {
        if (isOwnerDead)
            return;

        foreach(Button btn in AllButtons)
        {
            btn.interactable = false;
            btn.image.color = DeActiveButtonColor;
        }
        foreach (Image img in AllImages)
        {
            img.color = DeActiveImageColor;
        }


        isOwnerDead = true;
    }
    /// <summary>
    /// Shows or hides the challenge result badge; the sprite and text are set even when activity is
    /// false.
    /// </summary>
    public void ChangeChallengeState(bool activity, bool result, string text)
    {
        Image_ChallengeState.gameObject.SetActive(activity);
        Image_ChallengeState.sprite = result ? Sprite_ChallengeAccepted : Sprite_ChallengeDenied;
        Text_ChallengeState.text = text;
    }
    /// <summary>
    /// Shows number + 1 with a night or day prefix chosen from the manager's current phase, so
    /// passing 2 shows 3.
    /// </summary>
    public void SetDayNumber(byte number)
    {
        number++;
        if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Night)
        {
            Text_DayCounter.text = "شب " + number.ToString();
        }
        else
        {
            Text_DayCounter.text = "روز " + number.ToString();
        }
    }
    /// <summary>
    /// Asks the manager for the opposite of OwnerPlayer.IsMicrophoneActive in two cases: on the
    /// owner's turn outside the night, or at night for a Bad-team owner. Any other click does
    /// nothing. The phase here comes from the network object, not head.gameState.
    /// </summary>
    public void ChangeMicrophoneMode()
    {
        if (((MafiaUIGameManager.head.network.Turn == OwnerPlayer.index) && (MafiaUIGameManager.head.network.gameState != MafiaLogic.GameState.Night)))
        {
            if (OwnerPlayer.IsMicrophoneActive)
            {
                MafiaUIGameManager.head.MicroPhoneActivity(OwnerPlayer.index, false);
            }
            else
            {
                MafiaUIGameManager.head.MicroPhoneActivity(OwnerPlayer.index, true);
            }
        }
        else
        {
            if (OwnerPlayer.roleData.team == MafiaLogic.GameTeams.Bad && MafiaUIGameManager.head.network.gameState == MafiaLogic.GameState.Night)
            {
                if (OwnerPlayer.IsMicrophoneActive)
                {
                    MafiaUIGameManager.head.MicroPhoneActivity(OwnerPlayer.index, false);
                }
                else
                {
                    MafiaUIGameManager.head.MicroPhoneActivity(OwnerPlayer.index, true);
                }
            }
        }
    }
    /// <summary>
    /// Ignored unless it is the owner's turn. The current sprite decides the direction, not
    /// ProfileTarget: a green sprite switches both to red, and any other sprite switches both to
    /// green.
    /// </summary>
    public void ChangeTargetMode()
    {
        if (MafiaUIGameManager.head.network.Turn != OwnerPlayer.index)
            return;


        if (Image_Target.sprite == Sprite_GreenTarget)
        {
            Image_Target.sprite = Sprite_RedTarget;
            ProfileTarget = Mafia_Player.PlayerTarget.Red;
        }
        else
        {
            Image_Target.sprite = Sprite_GreenTarget;
            ProfileTarget = Mafia_Player.PlayerTarget.Green;
        }
    }


    /// <summary>
    /// Toggles the request: sends a challenge request if none is pending for the owner, otherwise
    /// cancels it.
    /// </summary>
    public void ChallengeRequest()
    {
        if (!OwnerPlayer.IsRequestForChallenge)
        {
            MafiaUIGameManager.head.PlayerGetChallengeRequest(OwnerPlayer.index);
        }
        else
        {
            MafiaUIGameManager.head.PlayerCancelChallenge(OwnerPlayer.index);
        }
    }

    /// <summary>
    /// Only the player whose turn it is can skip; SkipPlayerTurn is called without an index.
    /// </summary>
    public void SkipTurn()
    {
        if (MafiaUIGameManager.head.network.Turn != OwnerPlayer.index)
            return;

        MafiaUIGameManager.head.SkipPlayerTurn();
    }


    /// <summary>
    /// Rate-limits stickers per panel using Time.time. A rejected call only logs and leaves
    /// LastTimeSendSticker unchanged, so the wait counts from the last accepted sticker. The id is
    /// narrowed to a byte for the server call.
    /// </summary>
    public void SendHandSticker(int StickerId)
    {

        if (Time.time - LastTimeSendSticker < cooldownSeconds)
        {
            SelvoroLog.Log("Please wait 5 seconds before using this again.");
            return;
        }
        else
        {
            LastTimeSendSticker = Time.time;
            MafiaUIGameManager.head.network.PostToServer_ShowHandSticker(OwnerPlayer.index, (byte)StickerId);
        }



    }

    /// <summary>
    /// In Vote and FinalVote a click toggles the owner's vote. In Inquiry it always sends an
    /// inquiry vote request, and other phases ignore it.
    /// </summary>
    public void SendVoteRequest()
    {
        if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Vote || MafiaUIGameManager.head.gameState == MafiaLogic.GameState.FinalVote)
        {

            if (OwnerPlayer.IsVoted)
            {
                MafiaUIGameManager.head.CancelVote(OwnerPlayer.index);
            }
            else
            {
                MafiaUIGameManager.head.PlayerSendVoteRequest(OwnerPlayer.index);
            }
        }
        else if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Inquiry)
        {
            MafiaUIGameManager.head.PlayerSendInquiryVoteRequest(OwnerPlayer.index);
        }
    }
    

   /// <summary>
   /// Both night-target calls use head.ownerPlayer's index rather than OwnerPlayer's.
   /// </summary>
   public void TargetPlayers(byte target)
    {
        MafiaUIGameManager.head.SendNightAction(MafiaUIGameManager.head.ownerPlayer.index, target);
    }
        public void CancelTarget(byte target)
    {
        MafiaUIGameManager.head.CancelNightTarget(MafiaUIGameManager.head.ownerPlayer.index, target);
    }
    /// <summary>
    /// Negotiator only: asks the server to flip the night effect between Negotiated and Killed. Any
    /// other current effect is sent as None.
    /// </summary>
    public void ChangenegotiationEffect()
    {
        if (OwnerPlayer.roleData.role == Mafia_Player.PlayerRole.Negotiator)
        {
            NightEffect toSet = NightEffect.None;
            if (OwnerPlayer.roleData.nightEffect == NightEffect.Negotiated)
            {
                toSet = NightEffect.Killed;
            }
            else if (OwnerPlayer.roleData.nightEffect == NightEffect.Killed)
            {
                toSet = NightEffect.Negotiated;
            }
            MafiaUIGameManager.head.network.PostToServer_ChangeNegotiatorEffect(OwnerPlayer.index, (byte)toSet);

        }
    }

    /// <summary>
    /// A Negotiator in Killed mode borrows the Godfather's NightIcon from the manager's RolesData;
    /// otherwise the role's own icon is used. Every call, negotiator or not, ends by refreshing the
    /// act colours.
    /// </summary>
    public void ChangenegotiationIcon()
    {
        if (OwnerPlayer.roleData.role == Mafia_Player.PlayerRole.Negotiator)
        {
            if (OwnerPlayer.roleData.nightEffect == NightEffect.Killed)
            {
                actIcon.sprite = MafiaUIGameManager.head.RolesData.Find(x => x.role == Mafia_Player.PlayerRole.Godfather).NightIcon;
            }
            else
            {
                actIcon.sprite = OwnerPlayer.roleData.NightIcon;
            }
        }
        ActUIActivity();
    }

    /// <summary>
    /// The act icon and button look active only when the owner can act at night and is alive;
    /// otherwise they take the deactive colours. Button interactivity is not changed here.
    /// </summary>
    public void ActUIActivity()
    {
        if (OwnerPlayer.CanActAtNight && OwnerPlayer.state == Mafia_Player.PlayerHealthState.Alive)
        {
            actIcon.color = Color.white;
            actBtn.image.color = Color.white;
        }
        else
        {
            actIcon.color = DeActiveImageColor;
            actBtn.image.color = DeActiveButtonColor;
        }
    }
}
