/*
 * Spins an arrow to pick the first king of a Hokm game, then sets that player up as starter and
 * moves the crown to them. Start calls startTurn once, which picks the target seat: in offline
 * mode from server.PostTurnTime, online from the room's StarterChairNum.
 * Calculate_the_amount_of_arrow_rotation then tweens the arrow for 2 seconds, and when the tween
 * completes it starts IndexPlus. IndexPlus may tell the server the client is ready, waits 2
 * seconds, then calls NextMatchKing. NextMatchKing writes StarterPlayer and PlayerTurnIndex on the
 * shared HokmeManager._head, hides this panel and opens the trump-choice UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class HokmeTurnPanel : MonoBehaviour
{
    /// <summary>
    /// Seat of the current king; offline it is a position in PlayerList, online it is matched
    /// against each player's index.
    /// </summary>
    public int Player_Index = 1;
    public HokmePlayer King;
    public int rotate = 0;
    public float rotatetime = 0;
    /// <summary>
    /// The z angle the arrow ends on for each PlayerList entry, in order: Item1 for entry 0 through
    /// Item4 for entry 3.
    /// </summary>
    public int Turn = 0;

    (float, float, float, float) ArrowRutationForSelectingPlayer = (-1f, -270f, -180f, -90f);
    [Header("ForRotation")]
    public RectTransform Arrow;
    float TargetPosition;

    #region != != Analytic Variable != !=
    [Header("Analytics")]
    int currentRound;
    #endregion

    void Start()
    {
        // Start runs once per component, so re-enabling the panel logs a new start event in
        // OnEnable but does not spin again.
        startTurn();
    }
    private void OnEnable()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:Start");
    }
    public void startTurn()
    {
        switch (HokmeManager._head.Game_Mode)
        {
            case HokmeManager.GameMode.Offline:
                rotate = HokmeManager._head.server.PostTurnTime();
                break;
            case HokmeManager.GameMode.Online:
                {
                    rotate = SelvoroManager.Instance.gamesManager.ActiveRoom.StarterChairNum.Value;
                    // The starter's chair is the first king, even when the deal (network.King) comes after the spin.
                    Player_Index = rotate;

                    SelvoroLog.Log("HOKME King = " + rotatetime);
                }
                break;
            default:
                break;
        }

        Calculate_the_amount_of_arrow_rotation();
    }
    public IEnumerator IndexPlus()
    {
        // Runs from the arrow tween's OnComplete, so the selection phase ends only after the spin
        // has finished.
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:End");
        switch (HokmeManager._head.Game_Mode)
        {
            case HokmeManager.GameMode.Offline:
                {
                    HokmeManager._head.PlaySound(HokmeManager._head.StartTurn);
                    yield return new WaitForSeconds(2);
                    AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Start");
                    NextMatchKing();
                }
                break;
            case HokmeManager.GameMode.Online:
                {
                    // Only a seated player on a fresh game reports readiness; viewers and
                    // restarted games skip the notice.
                    if (!HokmeManager._head.network.IsRestart && HokmeManager._head.IsClientPlayer)
                    {
                        GameReadyNoticeToServer();
                    }
                    HokmeManager._head.PlaySound(HokmeManager._head.StartTurn);
                    yield return new WaitForSeconds(2);
                    AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:Start");
                    // Passing true lets NextMatchKing take the king from network.King once the
                    // server has assigned one.
                    NextMatchKing(true);
                }
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Sends the Hokm_ReadyFromClient message for the active room and local user. Only the id
    /// fields are filled, and each object is serialized separately. objectDataType lists the type
    /// names in the same order as objectData, so the receiver pairs each JSON string with its type
    /// by position.
    /// </summary>
    public void GameReadyNoticeToServer()
    {
        var RoomForSend = new Room
        {
            #region Stable
            Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId,
            #endregion
        };

        var userForSend = new User
        {
            #region Stable
            Id = SelvoroManager.Instance.userData.user.Id,
            #endregion
        };
        string json1 = Serializer.Serialize(RoomForSend);
        string json2 = Serializer.Serialize(userForSend);
        var sendItemObj = new ObjectForSend
        {
            sendDateTime = System.DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.Hokm_ReadyFromClient,
            stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Hokm_InGame },
            objectDataType = new List<string>() {
            RoomForSend.GetType().Name,
            userForSend.GetType().Name
        },
            objectData = new List<string>()
        {
            json1 ,
            json2 
        }
        };
        var ws = Network.SocketService.Instance;
        ws.Send(sendItemObj);
    }

    public void NextMatchKing(bool OnKingLoose = false)
    {
        #region extra
        HokmeManager._head.menu.ClearHistory();
        #endregion

        #region offline
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
        {

            if (OnKingLoose == true)
            {
                // Wraps the seat with indexPlus before the server's turn value is read into
                // Player_Index below.
                indexPlus();
            }
            Player_Index = HokmeManager._head.server.PostTurnTime();
            King = HokmeManager._head.PlayerList[Player_Index];
            HokmeManager._head.StarterPlayer = King;
            HokmeManager._head.PlayerTurnIndex = King.index;
            HokmeManager._head.SetPlayersCard(5);
            this.gameObject.SetActive(false);
            King.AIController.PickHokme();
            HokmeManager._head.HokmeKing = (HokmeManager.king)HokmeManager._head.server.teamking;
            // Seat 0 gets the trump-choice options; every other seat shows the waiting panel and
            // refreshes its scores through OnHokme.
            if (Player_Index == 0)
            {
                HokmeManager._head.ChoiceHokmeOpition.SetActive(true);
                HokmeManager._head.HokmePanel.SetActive(true);
                HokmeManager._head.WaitingForHokme.SetActive(false);

            }
            else
            {
                HokmeManager._head.HokmePanel.SetActive(true);
                HokmeManager._head.ChoiceHokmeOpition.SetActive(false);
                HokmeManager._head.WaitingForHokme.SetActive(true);
                HokmeManager._head.hokmewaittingforpickhokme.OnHokme();
            }

            currentRound++;
            if (currentRound <=3)
            {
                AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Round" + currentRound);
            }
            SetPlayerKingIcon(true);
        }

        #endregion

        #region online
        else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {
            this.gameObject.SetActive(false);


            // A network.King of -1 means no king has been dealt yet, so the starter chair set in
            // startTurn stays the king.
            if (OnKingLoose == true && HokmeManager._head.network.King != -1)
            {
                Player_Index = HokmeManager._head.network.King;
                HokmeManager._head.hokmewaittingforpickhokme.OnHokme();
            }
            // Online seats are found by their index field rather than by list position; if none
            // matches, King keeps its previous value.
            foreach (HokmePlayer item in HokmeManager._head.PlayerList)
            {
                if (item.index == Player_Index)
                {
                    King = item;
                    break;
                }
            }
            HokmeManager._head.StarterPlayer = King;
            HokmeManager._head.PlayerTurnIndex = King.index;
            HokmeManager._head.HokmePanel.SetActive(true);
            currentRound++;
            if (currentRound <= 3)
            {
                AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:Round" + currentRound);
            }
            SetPlayerKingIcon(true);
        }

        #endregion
    }
    /// <summary>
    /// With true, the shared crown is reparented next to the starter's crown slot, shown, and
    /// animated there by MoveCrown. With false, the shared crown is hidden and the starter's own
    /// crown image is shown instead.
    /// </summary>
    public void SetPlayerKingIcon(bool movement)
    {
        if (movement == true)
        {
            HokmeManager._head._target_position = HokmeManager._head.StarterPlayer.Crown.GetComponent<RectTransform>();
            HokmeManager._head.Crown.SetParent(HokmeManager._head._target_position.parent);
            HokmeManager._head.Crown.gameObject.SetActive(true);
            HokmeManager._head.MoveCrown();
        }
        else
        {
            HokmeManager._head.Crown.gameObject.SetActive(false);
            HokmeManager._head.StarterPlayer.Crown.enabled = true;
        }
    }

    /// <summary>
    /// Steps to the next of four seats, wrapping 3 back to 0.
    /// </summary>
    public void indexPlus()
    {
        Player_Index++;
        if (Player_Index > 3)
        {
            Player_Index = 0;
        }
    }

    #region ForRotation
    public void Calculate_the_amount_of_arrow_rotation()
    {
        SelvoroLog.Log(ArrowRutationForSelectingPlayer.Item1 + " | " + ArrowRutationForSelectingPlayer.Item2 );
        // The integer Random.Range excludes its upper bound, so this is 5 or 6 full turns.
        int roundCount= Random.Range(5, 7);
        // If rotate matches no player's index, TargetPosition keeps the value from the previous
        // spin, or 0 on the first one.
        if (rotate == HokmeManager._head.PlayerList[0].index)
        {
            TargetPosition = ArrowRutationForSelectingPlayer.Item1;
        }
        else if (rotate == HokmeManager._head.PlayerList[1].index)
        {
            TargetPosition = ArrowRutationForSelectingPlayer.Item2;
        }
        else if (rotate == HokmeManager._head.PlayerList[2].index)
        {
            TargetPosition = ArrowRutationForSelectingPlayer.Item3;
        }
        else if (rotate == HokmeManager._head.PlayerList[3].index)
        {
            TargetPosition = ArrowRutationForSelectingPlayer.Item4;
        }
        SelvoroLog.Log("!!TargetPosition = " + TargetPosition + "| Turn = " + rotate);

        // Adds whole negative turns so the arrow spins several times before stopping. For example,
        // if PlayerList[2] matches and roundCount is 6, the value is -180 - 2160 = -2340.
        TargetPosition += -360 * roundCount;
        Vector3 rot = new Vector3(Arrow.rotation.x, Arrow.rotation.y, TargetPosition);

        // WorldAxisAdd adds the angle to the arrow's current rotation instead of setting an
        // absolute one. OutCirc makes the spin fast at first and then slow into the stop.
        Arrow.DORotate(rot, 2, RotateMode.WorldAxisAdd)
        .SetEase(Ease.OutCirc).OnComplete(() =>
        {
            StartCoroutine(IndexPlus());
        });
        SelvoroLog.Log("!!Last TargetPosition = " + TargetPosition);
    }
    #endregion
}
