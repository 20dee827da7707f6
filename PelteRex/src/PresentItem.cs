/*
 * Drives one chair of a room lobby, showing either an empty seat with sit-down and add-bot buttons
 * or the occupant's picture, name, score, ready state and stand-up control. UpdatePresent first
 * recomputes the flags from room, present and the local user, then redraws the widgets from those
 * flags, so room must be set before it runs. Clicks change no local state: each builds a fresh
 * Present request, sends it through the socket controller, logs an analytics event and plays a
 * sound, and the chair redraws only when UpdatePresent runs again.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;
using TMPro;
using RTLTMPro;


public class PresentItem : MonoBehaviour {

    [Space(20)] public GameObject seatEmptyBackImage;
    public Button isSeatPresentButton;
    public Button isSeatPresentFalseButton;

    [Space(15)] public Button addBotButton;
    public Button removeBotButton;

    [Space(30)][Header("PresentSeatDown")]
    public GameObject seatBackImage;

    [Space(20)][Header("Profile")]
    public ProfileImage profileImage;
    public GameObject adminSign;

    [Space(20)][Header("Profile Information")]
    public GameObject userInfo;
    public Text usernameText;
    public Text userLevelText;

    [Space(15)][Header("Ready")]
    public Image isReadyFlagImage;
    public GameObject panelReadyButton;
    public Button isReadyButton;
    public Button isReadyBottomButton;
    public Button isReadyFalseButton;

    //////////////////////////////////this data refhrence///////////////////////////////
    [Space(20)] [Header("this room class (dont edit)")] [Space(5)]
    public Room room;

    [Space(20)] [Header("this present class (dont edit)")] [Space(5)]
    public Present present;

    /// <summary>
    /// Chair index copied into seat-down, ready, not-ready and bot requests; stand-up requests send
    /// 255 instead.
    /// </summary>
    public byte ChairNumber = 0;


    /// <summary>
    /// Written only by UpdatePresentData and read by the UI methods, so these flags reflect its
    /// last call. userSeatInThisRoom means the local user sits in any chair of the room;
    /// userSeatInThisPresent means in this chair.
    /// </summary>
    public bool userSeatInThisRoom;
    public bool userSeatInThisPresent;
    public bool userIsAdminInThisRoom;
    public bool userIsAdminInThisPresent;
    public bool thisPresentIsAdmin;


    public bool isBot;

    private SocketManager socketManager;

    private void Awake() {
        // Both seat buttons share one handler, which picks sitting down or standing up from the
        // present's state.
        isSeatPresentButton.onClick.AddListener(PresentSeatButtonClick);
        isSeatPresentFalseButton.onClick.AddListener(PresentSeatButtonClick);

        addBotButton.onClick.AddListener(AddBotButtonClick);
        removeBotButton.onClick.AddListener(RemoveBotButtonClick);

        // Both ready buttons toggle rather than set, so either one can make the player ready or
        // not ready.
        isReadyButton.onClick.AddListener(ReadyButtonSwitchClick);
        isReadyBottomButton.onClick.AddListener(ReadyButtonSwitchClick);

        socketManager = SelvoroManager.Instance.socketManager;
    }

    public async UniTask UpdatePresent() {
        UpdatePresentData();
        await UpdatePresentUi();
    }

    public void UpdatePresentData() {
        // Every flag is reset first so a value from a previous present cannot survive into this
        // one.
        userSeatInThisRoom = false;
        userSeatInThisPresent = false;
        userIsAdminInThisRoom = false;
        userIsAdminInThisPresent = false;
        thisPresentIsAdmin = false;

        isBot = false;

        // Only a seated entry of the local user counts; an entry with IsSeat false or null leaves
        // the flag false, and the scan stops at the first seated one.
        for(int i = 0; i < room.Presents.Count; i++) {
            if(room.Presents[i].UserId == SelvoroManager.Instance.userData.user.Id) {
                if(room.Presents[i].IsSeat == true) {
                    userSeatInThisRoom = true;
                    break;
                }
            }
        }
        if(present != null && present.UserId == SelvoroManager.Instance.userData.user.Id) {
            if(present.IsSeat == true) {
                userSeatInThisPresent = true;
            }
        }

        // The check does not use i, so the flag ends true exactly when the room has at least one
        // present and the local user is the room admin.
        for(int i = 0; i < room.Presents.Count; i++) {
            if(room.AdminUserId == SelvoroManager.Instance.userData.user.Id) {
                userIsAdminInThisRoom = true;
            }
        }
        // Set only when this chair holds the admin and the local user is that admin.
        if(present != null && present.UserId == room.AdminUserId) {
            if(room.AdminUserId == SelvoroManager.Instance.userData.user.Id) {
                userIsAdminInThisPresent = true;
            }
        }

        if(present != null && present.UserId == room.AdminUserId) {
            thisPresentIsAdmin = true;
        }

        if(present != null) {
            for(int i = 0; i < SelvoroManager.Instance.BotList.Count; i++) {
                if(present.UserId == SelvoroManager.Instance.BotList[i].UserId) {
                    isBot = true;
                    return;
                }
            }
        }
    }

    public async UniTask UpdatePresentUi() {
        // IsSeat of false or null shows an empty chair, as does a user that is still null after
        // the fetch below.
        if(present == null || present.IsSeat != true) {
            SetEmptyPresent();
            return;
        }
        if(present.user == null) {
            // A missing user is loaded by id and stored on the present, so later redraws of the
            // same present skip the request.
            present.user = await SelvoroManager.Instance.userApi.GetUserById(present.UserId);
        }

        if(present.user != null) {
            seatEmptyBackImage.SetActive(false);
            seatBackImage.SetActive(true);
            profileImage.SetImageByUser(present.user);
            usernameText.text = present.user.Name;
            userLevelText.text = string.Format("{0}" ,present.user.UserScore);
            // Ready: the flag and user info show and the bottom button hides, while the occupant
            // keeps the top button to undo. Not ready: the occupant sees both ready buttons
            // instead of the info; everyone else sees the info.
            if(present.IsReady == true) {
                isReadyFlagImage.gameObject.SetActive(true);
                isReadyBottomButton.gameObject.SetActive(false);
                userInfo.gameObject.SetActive(true);
                if(userSeatInThisPresent) {
                    isReadyButton.gameObject.SetActive(true);
                } else {
                    isReadyButton.gameObject.SetActive(false);
                }
            } else {
                isReadyFlagImage.gameObject.SetActive(false);
                if(userSeatInThisPresent) {
                    isReadyButton.gameObject.SetActive(true);
                    isReadyBottomButton.gameObject.SetActive(true);
                    userInfo.gameObject.SetActive(false);
                } else {
                    isReadyButton.gameObject.SetActive(false);
                    isReadyBottomButton.gameObject.SetActive(false);
                    userInfo.gameObject.SetActive(true);
                }

            }

            // The stand-up button appears for the occupant and for the room admin on any occupied
            // chair, matching who HandlePresentSeatSate lets stand a player up.
            if(userIsAdminInThisRoom || userSeatInThisPresent) {
                isSeatPresentFalseButton.gameObject.SetActive(true);
            } else if(!userSeatInThisPresent) {
                isSeatPresentFalseButton.gameObject.SetActive(false);
            }

            if(thisPresentIsAdmin) {
                adminSign.SetActive(true);
            } else {
                adminSign.SetActive(false);
            }


        } else {
            SetEmptyPresent();
        }

    }

    /// <summary>
    /// Fire-and-forget overload for callers that cannot await; a null argument is ignored and the
    /// previous present is kept.
    /// </summary>
    public async void UpdatePresent(Present tempPresent) {

        if(tempPresent != null) {
            present = tempPresent;
            await UpdatePresent();
        }

    }

    private void PresentSeatButtonClick() {

        HandlePresentSeatSate();
    }
    /// <summary>
    /// A seated chair stands up on click for its owner, and for the room admin whoever holds it.
    /// </summary>
    private void HandlePresentSeatSate() {
        // A missing present, or IsSeat false or null, counts as an empty chair and sends a
        // sit-down for the local user; a seated chair clicked by someone who is neither its owner
        // nor admin does nothing.
        if(present == null) {
            PresentDown();
            return;
        }

        if(present.IsSeat.HasValue) {
            if(present.IsSeat.Value == true) {
                //kesi sit down
                if(present.UserId == SelvoroManager.Instance.userData.user.Id || userIsAdminInThisRoom) {
                    PresentUp();
                }
            } else {
                PresentDown();
            }
        } else {
            PresentDown();
        }
    }
    /// <summary>
    /// Asks to place the local user in this chair, not ready; ActiveGame must be set because its
    /// name goes into the analytics event.
    /// </summary>
    private void PresentDown() {
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SeatDown", null);
        var presentTemp = new Present {
            IsSeat = true,
            IsReady = false,
            RoomId = room.Id,
            ChairNumber = ChairNumber,
            UserId = SelvoroManager.Instance.userData.user.Id,
        };
        SelvoroManager.Instance.socketController.PresentSeatDown(room, presentTemp);
        SoundManager.Instance.Play(SoundType.PresentSeatDown);
    }
    private void PresentUp() {
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SeatUp", null);
        var presentTemp = new Present {
            RoomId = room.Id,
            UserId = present.UserId,
            IsSeat = false,
            IsReady = false,
            ChairNumber = (byte)255,
        };

        SelvoroManager.Instance.socketController.PresentSeatUp(room, presentTemp);
        SoundManager.Instance.Play(SoundType.PresentSeatUp);
    }


    /// <summary>
    /// Sends the opposite of the present's IsReady; null counts as not ready and sends a ready
    /// request. present must not be null.
    /// </summary>
    private void ReadyButtonSwitchClick() {

        if(present.IsReady == true) {
            PresentNotReady();
        } else {
            PresentReady();
        }
    }
    private void ReadyButtonClick() {
        PresentReady();
    }

    private void PresentReady() {
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":ReadyRequest", null);
        var presentTemp = new Present() { RoomId = room.Id, UserId = SelvoroManager.Instance.userData.user.Id, IsSeat = true, IsReady = true, ChairNumber = ChairNumber };
        SelvoroManager.Instance.socketController.PresentReady(room, presentTemp);
        SoundManager.Instance.Play(SoundType.PresentReady);
    }

    private void NotReadyButtonClick() {
        PresentNotReady();
    }
    private void PresentNotReady() {
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":NotreadyRequest", null);
        var presentTemp = new Present() { RoomId = room.Id, UserId = SelvoroManager.Instance.userData.user.Id, IsSeat = true, IsReady = false, ChairNumber = ChairNumber };
        SelvoroManager.Instance.socketController.PresentNotReady(room, presentTemp);
        SoundManager.Instance.Play(SoundType.PresentNotReady);
    }


    private void AddBotButtonClick() {
        AddBot();
    }

    private void AddBot() {
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":AddBotRequest", null);
        // The bot is always the first BotList entry, so the list needs at least one; it is seated
        // already ready, with the local user's id sent as requester.
        var presentTemp = new Present() { RoomId = room.Id, UserId = SelvoroManager.Instance.BotList[0].UserId, IsSeat = true, IsReady = true, ChairNumber = ChairNumber };
        SelvoroManager.Instance.socketController.AddBot(room, presentTemp, SelvoroManager.Instance.userData.user.Id);
        SoundManager.Instance.Play(SoundType.PresentSeatDownBot);
    }

    private void RemoveBotButtonClick() {
        RemoveBot();
    }

    private void RemoveBot() {
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":RemoveBotRequest", null);
        // The bot to remove is identified by this chair's present, so present must be set.
        var presentTemp = new Present() { RoomId = room.Id, UserId = present.UserId, IsSeat = true, IsReady = true, ChairNumber = ChairNumber };
        SelvoroManager.Instance.socketController.RemoveBot(room, presentTemp, SelvoroManager.Instance.userData.user.Id);
        SoundManager.Instance.Play(SoundType.PresentSeatUpBot);
    }

    /// <summary>
    /// Resets the chair to empty. The sit-down button hides when the local user already sits
    /// elsewhere in the room, and the add-bot button shows only for the room admin; both read the
    /// flags, so UpdatePresentData must run first.
    /// </summary>
    public void SetEmptyPresent() {
        seatBackImage.SetActive(false);
        profileImage.SetImageByUser(null);
        adminSign.SetActive(false);
        usernameText.text = "";
        userLevelText.text = "0";

        isReadyFlagImage.gameObject.SetActive(false);
        isReadyButton.gameObject.SetActive(false);
        isReadyBottomButton.gameObject.SetActive(false);

        seatEmptyBackImage.SetActive(true);
        if(userSeatInThisRoom) {
            isSeatPresentButton.gameObject.SetActive(false);
        } else {
            isSeatPresentButton.gameObject.SetActive(true);
        }

        if(userIsAdminInThisRoom) {
            addBotButton.gameObject.SetActive(true);
        } else {
            addBotButton.gameObject.SetActive(false);
        }



        adminSign.SetActive(false);
    }
}
