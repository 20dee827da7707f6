using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UIKit;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Pairs a websocket message with the time it arrived. The event args are a reference, so copies of
/// this struct share the same message.
/// </summary>
public struct SocketDataRecived
{
    public DateTime RicevedTime;
    public WebSocketSharp.MessageEventArgs RicevedData;

    public SocketDataRecived(DateTime ricevedTime, WebSocketSharp.MessageEventArgs ricevedData)
    {
        RicevedTime = ricevedTime;
        RicevedData = ricevedData;
    }
}

[Serializable]
public struct SocketConnection
{
    public string Ip;
    public string Port;
    /// <summary>
    /// Joins the parts with no scheme or validation. For example, Ip "host" and Port "8080" give
    /// "host:8080/Echo". Any scheme prefix must already be part of Ip.
    /// </summary>
    public string Url
    {
        get
        {
            return Ip + ":" + Port + "/Echo";
        }
    }

    public SocketConnection(string ip, string port)
    {
        Ip = ip;
        Port = port;
    }
}


[Serializable]
public class ObjectForSend
{
    public int[] state;
    public int todo;
    public DateTime sendDateTime;
    /// <summary>
    /// This list runs parallel to objectData: entry i names the type of payload i. addData keeps
    /// the two lists the same length.
    /// </summary>
    public List<string> objectDataType = new List<string>();
    public List<string> objectData = new List<string>();
    public Response response;

    /// <summary>
    /// Null until a receive time is set.
    /// </summary>
    public DateTime? receivedDateTime; // تاریخ دریافت سرور از سمت کاربر
    public int requestIndex; // ایندکس دونه دونه درخواست ها


    public ObjectForSend()
    {
        this.sendDateTime = DateTime.UtcNow;
    }

    public ObjectForSend(int todo)
    {
        this.todo = todo;
    }

    /// <summary>
    /// A null source leaves the defaults: empty lists and a default sendDateTime. Only state gets
    /// its own array; the payload lists and response are the same objects as in the source.
    /// </summary>
    public ObjectForSend(ObjectForSend other)
    {
        if (other != null)
        {
            this.state = other.state?.ToArray();
            this.todo = other.todo;
            this.sendDateTime = other.sendDateTime;
            this.objectDataType = other.objectDataType;
            this.objectData = other.objectData;
            this.response = other.response;
            this.receivedDateTime = other.receivedDateTime;
            this.requestIndex = other.requestIndex;
        }
    }

    /// <summary>
    /// These numeric values are the wire codes carried in state. Renumbering one breaks agreement
    /// with the server. Each game has its own block, with InGame at block+10.
    /// </summary>
    public enum StateEnum
    {
        Authenticate = 1,
        TicTacToe_InGameButDontNeedReciveData = 1200,
        TicTacToe_RoomLocation = 1201,
        TicTacToe_RoomViewerLocation = 1202,
        TicTacToe_PresentLocation = 1203,
        TicTacToe_GameISReady = 1204,
        TicTacToe_PlayerTurnChoice = 1205,
        TicTacToe_InGame = 1210,
        Hokm_InGameButDontNeedReciveData = 1400,
        Hokm_RoomLocation = 1401,
        Hokm_RoomViewerLocation = 1402,
        Hokm_PresentLocation = 1403,
        Hokm_PlayerTurnChoice = 1405,
        Hokm_InGame = 1410,
        SnakesAndLadders_InGameButDontNeedReciveData = 1600,
        SnakesAndLadders_RoomLocation = 1601,
        SnakesAndLadders_RoomViewerLocation = 1602,
        SnakesAndLadders_PresentLocation = 1603,
        SnakesAndLadders_PlayerTurnChoice = 1605,
        SnakesAndLadders_InGame = 1610,
        Mencsh_InGameButDontNeedReciveData = 1800,
        Mencsh_RoomLocation = 1801,
        Mencsh_RoomViewerLocation = 1802,
        Mencsh_PresentLocation = 1803,
        Mencsh_PlayerTurnChoice = 1805,
        Mencsh_InGame = 1810,
        Backgammon_InGameButDontNeedReciveData = 2000,
        Backgammon_RoomLocation = 2001,
        Backgammon_RoomViewerLocation = 2002,
        Backgammon_PresentLocation = 2003,
        Backgammon_PlayerTurnChoice = 2005,
        Backgammon_InGame = 2010,
        Uno_InGameButDontNeedReciveData = 3600,
        Uno_RoomLocation = 3601,
        Uno_RoomViewerLocation = 3602,
        Uno_PresentLocation = 3603,
        Uno_PlayerTurnChoice = 3605,
        Uno_InGame = 3610,
        Mafia_InGameButDontNeedReciveData = 4400,
        Mafia_RoomLocation = 4401,
        Mafia_RoomViewerLocation = 4402,
        Mafia_PresentLocation = 4403,
        Mafia_PlayerTurnChoice = 4405,
        Mafia_InGame = 4410,
        Shelem_InGame = 2210,
    }

    public enum TodoEnum
    {
        Authenticate = 1,
        AuthenticateAgianInGame = 2,
        Ping = 3,
        Pong = 4,
        Client_Send_ServerPong = 4,
        GamesSticker = 35,
        GetGameRoomPeresentUser = 111,
        GetRoomPeresentUser = 112,
        GetPeresentUser = 113,
        GetUserFromGame = 114,
        GetUserFromRoom = 115,
        GetUserFromUser = 116,
        GetPeresentFromPeresent = 117,
        GetRoomFromRoom = 118,
        GetGameFromGame = 119,
        GetRoomPeresentUserViewer = 120,
        CreateRoom = 151,
        UpdateRoom = 152,
        CreatePresent = 153,
        UpdatePresent = 154,
        PresentSeatTrue = 155,
        PresentSeatFalse = 156,
        PresentReadyTrue = 157,
        PresentReadyFalse = 158,
        RoomGameStart = 159,
        RoomGameStart2 = 160,
        QuickMatchRequest = 161,       // درخواست برای پر کردن کل روم
        CancelQuickMatchRequest = 162, // حذف کردن شدن برای پر کردن کل روم
        EnterViewerPresent = 163,
        ExitViewerPresent = 164,
        PeresentBlockPlayerSetDateTime = 170,
        PeresentRemovePlayerSetDateTime = 171,
        PeresentExitRoom = 173,
        AdminSitRobot = 180,
        AdminGetUpRobot = 181,
        FillFullRobot = 182,
        FillTheRestWithBot = 183,
        GetUserGameStatistics = 211,
        GetWholeListTopUserInfos = 212,
        GetListTopUserInfosInPeriod = 213,
        GetRunningGameRoom = 218,
        RoomIsFull = 190,
        UsersInRoomIsNotEnough = 191,
        InsufficientBalanceRoom_RoomManager = 192,
        EntryTimeoutHasExpentiered_GameManage = 193,
        Create_Room_Statement = 194,

        // 500 - Stream signaling
        GetStreamRoom = 502,
        StreamRoomInfo = 503,
        JoinStreamRoom = 504,
        StreamUserJoined = 505,
        LeftStreamRoom = 506,
        StreamUserLeft = 507,
        HandleStreamOffer = 511,
        HandleStreamAnswer = 512,
        HandleStreamCandidate = 513,
        StreamMediaState = 514,
        GetVoiceJoinInfo = 520,
        VoiceJoinInfo = 521,
        LeaveVoiceRoom = 522,
        VoicePolicyUpdated = 523,
        //<== TicTacToe ==> 
        TicTacToe_ReadyFromClient = 1140,
        TicTacToe_StartGameFromServer = 1101,
        TicTacToe_ActionFromClient = 1104,
        TicTacToe_ActionConfirmFromServer = 1105,
        TicTacToe_UpdateGameState = 1121,
        TicTacToe_EndGameFromServer = 1106,
        TicTacToe_WaitingForActionFromServer = 1107,
        TicTacToeGetStateOfTurn = 1122,
        //<== Hokm ==> 
        Hokm_ReadyFromClient = 1340,
        Hokm_StartGameFromServer = 1301,
        Hokm_ChooseHokmFromClient = 1302,
        Hokm_ConfirmHokmFromServer = 1303,
        Hokm_ActionFromClientWasWrong = 1304,
        Hokm_ActionConfirmFromServer = 1305,
        Hokm_EndGameFromServer = 1306,
        Hokm_PlayerConnectAgain = 1307,
        Hokm_GetHistories = 1320,
        Hokm_ActionFromClient = 1308,
        //<== SnakesAndLadders ==> 
        SnakesAndLadders_ReadyFromClient = 1540,
        SnakesAndLadders_StartGameFromServer = 1501,
        SnakesAndLadders_ActionTakeDiceFromClient = 1502,
        SnakesAndLadders_ActionTakeDiceConfirmFromServer = 1503,
        SnakesAndLadders_EndGameFromServer = 1505,
        SnakesAndLadders_UserCantMoveFromClient = 1530,
        //<== Mencsh ==> 
        Mencsh_ReadyFromClient = 1740,
        Mencsh_StartGameFromServer = 1701,
        Mencsh_ActionTakeDiceFromClient = 1702,
        Mencsh_ActionTakeDiceConfirmFromServer = 1703,
        Mencsh_ActionFromClient = 1704,
        Mencsh_EndGameFromServer = 1705,
        Mencsh_PlayerDidnotPlay = 1730,
        Mencsh_ActionConfirmFromServer = 1706,
        Mencsh_ExitGameFromServer = 1707,
        Mencsh_sendAdminToNewCoAdmin = 1708,
        //<== Backgammon ==>
        Backgammon_ReadyFromClient = 1940,
        Backgammon_StartGameFromServer = 1901,
        Backgammon_ActionTakeDiceFromClient = 1902,
        Backgammon_ActionTakeDiceConfirmFromServer = 1903,
        Backgammon_ActionMoveFromClient = 1904,
        Backgammon_ActionMoveConfirmFromServer = 1905,
        Backgammon_DoneFromClient = 1906,
        Backgammon_DoneConfirmFromServer = 1907,
        Backgammon_UndoFromClient = 1908,
        Backgammon_UndoConfirmFromServer = 1909,
        Backgammon_EndGameFromServer = 1910,
        Backgammon_AllGameDataFromServer = 1911,
        Backgammon_ResetFromServer = 1912,
        Backgammon_PlayerDouveRequest = 1913,      // درخواست دوبل از سمت کاربر
        Backgammon_GetDouveRequest = 1914,         // گرفتن درخواست دوبل برای نمایش به حریف
        Backgammon_PlayerAcceptDouve = 1915,       // پیشنهاد را قبول کردیم و ادامه بازی
        Backgammon_PlayerRejectDouve = 1916,       // پیشنهاد را رد کردیم و پایان بازی
        Backgammon_GetAcceptDouveRequest = 1917,   // گرفتن پاسخ با امتیاز جدید
        BackHome_Backgemis = 1918,
        //<== Uno ==>
        Uno_ReadyFromClient = 3540,
        Uno_StartGameFromServer = 3501,
        Uno_ClientPlayCard = 3502,
        Uno_ServerPlayCard = 3503,
        Uno_ActionTakeCardFromClient = 3504,
        Uno_ActionConfirmFromServer = 3505,
        Uno_EndGameFromServer = 3506,
        Uno_ClientGetUpdateGame = 3507,
        Uno_ServerUpdateGameState = 3508,
        //<====> Mafia <====>
        Mafia_Client_GettingRoles = 4338,                    // درخواست نقش هایی که الان توی بازی هستند از سمت سرور
        Mafia_Server_SendRoles = 4339,                       // سرور نقش های موجود در بازی را ارسال می کند
        Mafia_Client_ReadyToStart = 4340,                    // کلاینت آماده شروع مرحله جدید است
        Mafia_Server_StartInquiring = 4333,                  // سرور تایمر زدن و بازجویی را شروع کرده
        Mafia_Client_VoteToInquiry = 4334,                   // کلاینت برای بازجویی یک نفر از بچه های شهر رای می دهد
        Mafia_Server_GetInquiryVoteCount = 4335,             // تایمر بازجویی تمام و سرور از بچه های شهر می خواهد که برای بازجویی رای بدهند
        Mafia_Server_InquiryResult = 4337,                   // سرور نتیجه بازجویی را ارسال می کند و وارد مرحله ی بازداشت می شود
        Mafia_Server_TalkTurnedPlayer = 4301,                // سرور روشن کردن میکروفون در کلاینت و صحبت هر بازیکن را فعال می کند
        Mafia_Client_EndTalkTurnedPlayer = 4302,             // بازیکنی که در کلاینت از حالت صحبت کردن خارج می شود
        Mafia_Client_MicrophoneActivity = 4304,              // ارسال فعالیت وویس کاربر از سمت کلاینت
        Mafia_Server_MicrophoneActivity = 4305,              // ارسال فعالیت وویس کاربر از سمت سرور که شامل حضور جوکر هم هست
        Mafia_Client_PlayerSelectTarget = 4306,              // نقشی که پاسخ دادن به درخواست سرور برای هدف قرار دادن است ارسال می کند
        Mafia_Server_PlayerSelectTarget = 4307,              // سرور نقشی که پاسخ دادن به درخواست برای هدف قرار دادن است را برای تهدید به قرار دادن هدف ارسال می کند
        Mafia_Client_AcceptChallenge = 4308,                 // کلاینت پذیرش یا عدم پذیرش درخواست قرار گرفتن در بن بست را ارسال می کند
        Mafia_Server_AcceptChallenge = 4309,                 // سرور پذیرش یا عدم پذیرش درخواست قرار گرفتن در بن بست را ارسال می کند
        Mafia_Client_ChallengeRequest = 4310,                // از خلاینت درخواست قرار دادن فرد مورد نظر در بن بست را ارسال می کند
        Mafia_Server_ChallengeRequest = 4311,                // به سرور درخواست قرار دادن فرد مورد نظر در بن بست را ارسال می کند
        Mafia_Client_LikeActivity = 4312,                    // از سمت کاربر لایک یا دیسلایک شدن کاربر هدف را ارسال می کند
        Mafia_Server_LikeActivity = 4313,                    // سرور لایک و دیسلایک شدن کاربر هدف را با تعداد ارسال می کند
        Mafia_Server_SetTurnToVotting = 4315,                // زمانی که تایمر بحث در بن بست تمام می شود سرور فاز رای دادن های روز را فعال می کند
        Mafia_Client_SendVote = 4316,                        // کلاینت رای خودش را به سمت سرور ارسال می کند
        Mafia_Server_SendVote = 4317,                        // سرور رای را برای سایر کاربر ها ارسال می کند
        Mafia_Client_CancelVote = 4330,                      // لغو کردن رای از سمت کلاینت
        Mafia_Server_CancelVote = 4331,                      // لغو رای بازیکن از سمت سرور
        Mafia_Server_TalkAccussedPlayer = 4319,              // سرور مصاحبه با فرد دادگاه رفته را فعال می کند
        Mafia_Server_TalkDeadPlayer = 4321,                  // بازگو کردن فردی که همین الان توسط شهروند و یا توسط سیستم اعدام شده
        Mafia_Server_StartNight = 4323,                      // زمانی که تایمر عوض شدن فاز و شروع شب از سمت سرور شروع می شود و به دستور تسیم ساز به کلاینت ها
        Mafia_Client_SendNightAct = 4324,                    // ارسال انتخاب کردن یک فرد توسط هر کدام از نقش های شب از سمت کلاینت به سمت سرور
        Mafia_Server_SendNightActResult = 4325,              // ارسال نتیجه کنش های شبانه به کلاینت ها از سمت سرور
        Mafia_Client_CancelNightAct = 4326,                  // پس گرفتن کنش از سمت کلاینت
        Mafia_Server_CancelNightActResult = 4327,            // سرور نتیجه پس گرفتن کنش شبانه را ارسال می کند
        Mafia_Client_ChangeNegotiatorNightEffect = 4342,
        Mafia_Server_ChangeNegotiatorNightEffect = 4343,     // سمت سرور به کلاینت ارسال می شود که نقش مزاکره کننده اثر گذاشته و باید نمایش داده بشه
        Mafia_Server_FinishGame = 4329,
        // <==> Shelem <==>
        Shelem_Client_ReadyToPlay = 2100,
        Shelem_Server_SendFistBidderAndCards = 2101,
        Shelem_Client_Bidding = 2102,
        Shelem_Server_UpdateBidAndTurn = 2103,
        Shelem_Server_SetKingAndShowExtraCards = 2105,
        Shelem_Client_RemoveExtraCards = 2106,
        Shelem_Server_StartPlayingCard = 2107,
        Shelem_Client_PlayCardRequest = 2108,
        Shelem_Server_PlayCardResponse = 2109,
        Shelem_Server_ResetGameAndStartBidding = 2111,
        Shelem_Server_FinishGame = 2113,
        //<== Message Rolls ==> 
        AddMessage = 100101,
        UpdateMessage = 100102,
        AddConversation = 100111,
        UpdateConversation = 100112,
        AddConversationUser = 100121,
        UpdateConversationUser = 100122,
        SendMessageFromServer = 100151,
    }

    public TodoEnum todoEnum
    {
        get => (TodoEnum)todo;
        set => todo = (int)value;
    }

    /// <summary>
    /// Each read builds a new array, so changing its elements does not change state; assign the
    /// whole array instead. Null passes through both ways.
    /// </summary>
    public StateEnum[] stateEnum
    {
        get => state?.Select(s => (StateEnum)s).ToArray();
        set => state = value?.Select(v => (int)v).ToArray();
    }

    /// <summary>
    /// data must not be null. SerializeObject accepts null, but GetType then throws after
    /// objectData has grown, which leaves the two lists with different lengths. Type.Name has no
    /// namespace, and generic types read like "List`1".
    /// </summary>
    public ObjectForSend addData(object data)
    {
        objectData.Add(JsonConvert.SerializeObject(data));
        objectDataType.Add(data.GetType().Name);
        return this;
    }
    
    // Explicit copy method; the payload lists are shared with the original
    public ObjectForSend Copy()
    {
        return new ObjectForSend(this);
    }

    // Creates a copy with its own state array and payload lists
    public ObjectForSend Snapshot()
    {
        return new ObjectForSend
        {
            state = this.state != null ? (int[])this.state.Clone() : null,
            todo = this.todo,
            sendDateTime = this.sendDateTime,
            objectDataType = this.objectDataType != null 
                ? new List<string>(this.objectDataType) 
                : new List<string>(),
            objectData = this.objectData != null 
                ? new List<string>(this.objectData) 
                : new List<string>(),
            response = this.response,
            receivedDateTime = this.receivedDateTime,
            requestIndex = this.requestIndex
        };
    }
}
