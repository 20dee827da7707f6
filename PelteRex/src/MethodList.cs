/// <summary>
/// Socket method ids, compared with ObjectForSend.todo. Where ObjectForSend.TodoEnum names the same
/// message its number is used; the room-list ones carry rooms and presents in objectData[0] and [1].
/// </summary>
public enum MethodList
{
    SendRoomGetAllWork = 111,
    SendRoomWorkListGet = 112,
    ReceiveJoinRoom = 153,
    ReceiveSubscribePresentInJoinRoom = 155,
    ReceivePresentIsReady = 157,
    ReceiveSubscribePresentIsReady = 158,
    ReceivePresentExitRoom = 173,
    ReceiveAddPlayerToRoomWithBot = 182,
    HostRequestFillBot = 183,
    ReceiveSubscribePresentExitRoom = 190,
    ReceivePresentInGameStart = 191,
    ReceiveSubscribePresentInGameStart = 192,
    ReceiveIncreaseJokerNumber = 193,
    ReceiveGetPresentActiveRoom = 194,
    ReceiveIsPlaying = 195,
}
