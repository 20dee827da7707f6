/*
 * Keeps the in-game chat panel in step with incoming and outgoing room messages. Text typed in the
 * input field goes out over the socket controller. Stickers are posted through the sticker API,
 * and the reply is rebuilt into a Message and fed back through SendMessage, the same entry point
 * used for received messages. SendMessage drops repeated ids, adds a chat cell through ChatScene,
 * raises a notification, and shows a popup above the sender's chair. Chair numbers and sender
 * details come from the active game's room, or else the games manager's active room.
 */
using UnityEngine;
using UnityEngine.UI;

using UIKit;
using UIKit.Samples;
using System.Threading.Tasks;
using Selvoro.Model.Sticker;

using System.Collections.Generic;
using SelvaTo;
using System;
using Selvoro.Model.Social;
using System.Globalization;
using Application = UnityEngine.Application;

public class GamesChatManager : MonoBehaviour
{
    public GamesChatNotification gameschatnotification;
    public ChatScene chatscene;

    public InputField inputfield;
    public User ClientUser;
    

    public ScrollRect scrollRect;

    [Header("Music")]
    public AudioSource audiosource;
    public AudioClip Sound_Send;
    public AudioClip Sound_CreateMessage;

    /// <summary>
    /// Set to true every time SendMessage handles a new message; nothing in this class reads it.
    /// </summary>
    public bool IsLastMessageSended = true;
    /// <summary>
    /// Ids of recently handled messages, used to drop repeats. It holds at most 100 entries, oldest
    /// first.
    /// </summary>
    private List<long> messageIds = new List<long>();
    /// <summary>
    /// Chair of the last sticker popup started locally. int.MinValue never equals a real chair,
    /// which is 0 or higher.
    /// </summary>
    private int _localChair = int.MinValue;
    /// <summary>
    /// Unscaled time of that popup. The start value of -100 keeps the 3-second echo check in
    /// ShowChairFromMessage from matching at startup.
    /// </summary>
    private float _localChairAt = -100f;
    
    /// <summary>
    /// Wiring onSubmit makes pressing Enter in the single-line field send the message; blank or
    /// whitespace-only text is ignored.
    /// </summary>
    void Start()
    {
        ClientUser = SelvoroManager.Instance.userData.user;
        WireChatCellStickerLoaders();
        inputfield.lineType = InputField.LineType.SingleLine;
        inputfield.onSubmit.AddListener(OnSubmitMessage);
        inputfield.onEndEdit.AddListener(OnEndEdit);
    }

       
    private void OnSubmitMessage(string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            SendMessageRequest();
        }
    }

    private void OnEndEdit(string text)
    {
    }

    /// <summary>
    /// Shared entry point for every message shown in the panel: socket pushes and locally confirmed
    /// stickers both arrive here.
    /// </summary>
    public void SendMessage(Message message)
    {
        SelvoroLog.Log("Received in-game chat message.");
        // Messages already in messageIds are dropped, so a message delivered twice produces only
        // one cell, sound and notification.
        if (messageIds.Contains(message.Id))
            return;

        // Refreshes ClientUser first, so the isMine test below uses the current local user.
        EnsureChatReady();
        saveMessageId(message.Id);
        PlaySong(Sound_CreateMessage);

        bool isMine = ClientUser != null && message.SenderId == ClientUser.Id;
        User sender = FindSenderUser(message.SenderId);
        List<int> shamsi = ConvertDateTimeTo_Shamsi(message.SentAt);
        // The sender name comes from the room's user when one is found, otherwise from the name
        // carried on the message.
        AppendChatMessageToUi(message, isMine, sender != null ? sender.Name : message.SenderName, ResolveSenderAvatar(message, sender), shamsi);

        if (gameschatnotification != null)
            gameschatnotification.CreateNotif(message);

        IsLastMessageSended = true;

        // Because | binds tighter than &&, this scrolls when the view is within 5% of the bottom
        // or the message is the local user's own; otherwise the reader's scroll position is left
        // alone.
        if (scrollRect != null && scrollRect.isActiveAndEnabled &&
            scrollRect.verticalNormalizedPosition <= 0.05f | isMine) GoToLastMessage();

    }
    
    /// <summary>
    /// A verticalNormalizedPosition of 0 is the bottom of the scroll view, where the newest message
    /// sits.
    /// </summary>
    public void GoToLastMessage()
    {
        if (scrollRect == null || !scrollRect.isActiveAndEnabled)
            return;
        scrollRect.verticalNormalizedPosition = 0;
    }



    /// <summary>
    /// Reloads ClientUser from the manager when one is available and keeps the old value otherwise,
    /// then makes sure the sticker loaders are set.
    /// </summary>
    private void EnsureChatReady()
    {
        User localUser = SelvoroManager.Instance != null && SelvoroManager.Instance.userData != null
            ? SelvoroManager.Instance.userData.user
            : null;
        if (localUser != null)
            ClientUser = localUser;
        WireChatCellStickerLoaders();
    }

    /// <summary>
    /// Fills ChatCell's static sticker loaders only when they are empty, so loaders set elsewhere
    /// are kept. It runs on Start and again for each message.
    /// </summary>
    private static void WireChatCellStickerLoaders()
    {
        if (ChatCell.StickerSpriteLoader == null)
            ChatCell.StickerSpriteLoader = StickerGridSlot.LoadSpriteAsync;
        if (ChatCell.StickerUrlByIdLoader == null)
            ChatCell.StickerUrlByIdLoader = ResolveStickerUrlByIdAsync;
    }

    /// <summary>
    /// Checks the controller's local URL lookup first and calls the API only when that gives
    /// nothing. It returns null when the id is not positive, there is no manager, or the request
    /// fails.
    /// </summary>
    private static async Task<string> ResolveStickerUrlByIdAsync(int stickerId)
    {
        string cached = StickerController.FindImageUrl(stickerId);
        if (!string.IsNullOrWhiteSpace(cached))
            return cached;

        if (SelvoroManager.Instance == null || stickerId <= 0)
            return null;

        ApiResult<StickerInfo> result = await new StickerApi(SelvoroManager.Instance)
            .GetStickerAsync(stickerId);

        if (!result.IsSuccess || result.Value == null)
            return null;

        return result.Value.imageUrl;
    }

    /// <summary>
    /// Sends a sticker or a text message to the chat scene, then starts the matching popup above
    /// the sender's chair. Nothing happens if chatscene or the message is null.
    /// </summary>
    private void AppendChatMessageToUi(
        Message message,
        bool isMine,
        string userName,
        string avatarUrl,
        List<int> shamsi)
    {
        if (chatscene == null || message == null) return;
        // Any date part missing from the list is passed to the scene as 0.
        int day = shamsi != null && shamsi.Count > 0 ? shamsi[0] : 0;
        int month = shamsi != null && shamsi.Count > 1 ? shamsi[1] : 0;
        int year = shamsi != null && shamsi.Count > 2 ? shamsi[2] : 0;
        int hour = shamsi != null && shamsi.Count > 3 ? shamsi[3] : 0;
        int minute = shamsi != null && shamsi.Count > 4 ? shamsi[4] : 0;
        int second = shamsi != null && shamsi.Count > 5 ? shamsi[5] : 0;

        if (StickerMessageRules.IsSticker(message.TypeId, message.Sticker, message.Body))
        {
            long stickerId = message.Sticker != null ? message.Sticker.stickerId : 0;
            // If the payload has no usable id, the id is parsed from an older-style message body
            // when possible; otherwise it stays 0.
            if (
                stickerId <= 0
                && StickerMessageRules.TryParseLegacyBody(message.Body, out int parsedId, out _)
            )
                stickerId = parsedId;

            string imageUrl = StickerController.ResolveChatImageUrl(
                message.Sticker,
                message.Body
            );
            chatscene.GamesChat_OnClickSendSticker(
                isMine,
                stickerId,
                null,
                "استیکر",
                message.SenderId,
                userName,
                day, month, year, hour, minute, second,
                message.Id, message.ConversationId, imageUrl, avatarUrl
            );
            ShowChairFromMessage(message);
            return;
        }

        chatscene.GamesChat_OnClickSend(
            message.Body,
            isMine,
            message.SenderId,
            userName,
            day, month, year, hour, minute, second,
            message.Id, message.ConversationId, avatarUrl
        );
        ShowChairText(message);
    }

    /// <summary>
    /// Returns the local user when the id matches, otherwise the user of the room entry whose
    /// UserId or user.Id matches. It returns null for id 0, when the games manager is missing, or
    /// when no entry matches.
    /// </summary>
    private static User FindSenderUser(int senderId)
    {
        if (senderId == 0 || SelvoroManager.Instance == null || SelvoroManager.Instance.gamesManager == null)
            return null;

        User localUser = SelvoroManager.Instance.userData != null ? SelvoroManager.Instance.userData.user : null;
        if (localUser != null && localUser.Id == senderId)
            return localUser;

        // Prefers the active game's room and falls back to the manager's ActiveRoom.
        Room room = (SelvoroManager.Instance.gamesManager.ActiveGame != null
            ? SelvoroManager.Instance.gamesManager.ActiveGame.room
            : null) ?? SelvoroManager.Instance.gamesManager.ActiveRoom;

        if (room == null || room.Presents == null)
            return null;

        Present present = room.Presents.Find(p => p != null
            && (p.UserId == senderId || (p.user != null && p.user.Id == senderId)));

        return present != null ? present.user : null;
    }

    /// <summary>
    /// An avatar carried on the message wins over the one stored on the user.
    /// </summary>
    private static string ResolveSenderAvatar(Message message, User user)
    {
        if (message != null && !string.IsNullOrEmpty(message.SenderAvatar))
            return message.SenderAvatar;
        return user != null ? user.Avatar : null;
    }

    /// <summary>
    /// Only non-empty text is sent. Nothing is added to the panel here; the message appears only if
    /// it comes back in through SendMessage.
    /// </summary>
    public void SendMessageRequest()
    {
        if (inputfield.text != "")
        {
            PlaySong(Sound_Send);

            // ClientUser and the room are dereferenced below without checks, so both must be
            // non-null when text is sent.
            Room room = ResolveActiveRoom();
            Message message = new Message
            {
                SenderId = ClientUser.Id,
                SentAt = DateTime.UtcNow,
                RoomId = room.Id,
                Body = inputfield.text,
                MessageType = "Text"
            };

            SelvoroManager.Instance.socketController.ChatInGameAction(message,room);
            inputfield.text = "";
            inputfield.OnDeselect(null);
            inputfield.DeactivateInputField();
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Async void: the sticker is posted to the room over HTTP, and the confirmed message is then
    /// shown locally through SendMessage.
    /// </summary>
    public async void SendStickerMessage(long stickerId)
    {
        SelvoroLog.Log($"[Sticker] GamesChat send start id={stickerId}", this);

        Room room = ResolveActiveRoom();
        if (room == null)
        {
            SelvoroLog.Warning("[GamesChat] SendSticker skipped — no active room.");
            return;
        }

        EnsureChatReady();
        if (ClientUser == null)
        {
            SelvoroLog.Warning("[GamesChat] SendSticker skipped — no local user.");
            return;
        }

        // Limits the id to 1..int.MaxValue, so the (int) casts below keep its value.
        if (stickerId <= 0 || stickerId > int.MaxValue)
        {
            SelvoroLog.Warning("[GamesChat] SendSticker skipped — stickerId is missing.");
            return;
        }

        // StickerSendGate.TryConsume decides whether another sticker may be sent now; when it
        // refuses, the send is dropped with a log entry.
        if (!StickerSendGate.TryConsume())
        {
            SelvoroLog.Warning($"[GamesChat] {StickerErrorParser.ToFa(2508)}");
            return;
        }

        Message message;
        SelvoroLog.Log($"[Sticker] POST room id={room.Id} stickerId={stickerId}", this);
        StickerApi api = new StickerApi(SelvoroManager.Instance);
        ApiResult<MessageDto> result = await api.SendRoomStickerAsync(room.Id, (int)stickerId);
        // Unity's overloaded == is true here if the component was destroyed while the request was
        // pending, so the rest is skipped.
        if (this == null)
            return;

        if (!result.IsSuccess || result.Value == null)
        {
            SelvoroLog.Warning(
                $"[Sticker] POST room failed http={result.HttpStatus} code={result.ErrorCode} "
                + StickerErrorParser.ToFa<MessageDto>(result), this);
            return;
        }

        SelvoroLog.Log($"[Sticker] POST room ok messageId={result.Value.Id}", this);

        MessageDto dto = result.Value;
        // Missing reply fields are filled from local knowledge: type 11 when the server sent 0,
        // and the requested sticker id and a locally known image URL when the payload lacks them.
        if (dto.TypeId == 0)
            dto.TypeId = 11;
        if (dto.Sticker == null)
            dto.Sticker = new StickerMessagePayload { stickerId = (int)stickerId };
        if (dto.Sticker.stickerId <= 0)
            dto.Sticker.stickerId = (int)stickerId;
        if (string.IsNullOrWhiteSpace(dto.Sticker.imageUrl))
            dto.Sticker.imageUrl = StickerController.FindImageUrl((int)stickerId);

        DateTime sentAt = DateTime.UtcNow;
        // A server timestamp is used only if it parses with the invariant culture. Otherwise the
        // local UTC time of the reply stands.
        if (
            !string.IsNullOrEmpty(dto.SentAt)
            && DateTime.TryParse(
                dto.SentAt,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out DateTime parsedSentAt
            )
        )
            sentAt = parsedSentAt;

        message = new Message
        {
            Id = dto.Id,
            SenderId = dto.SenderId != 0 ? dto.SenderId : ClientUser.Id,
            SentAt = sentAt,
            RoomId = room.Id,
            Body = dto.Body,
            TypeId = dto.TypeId != 0 ? dto.TypeId : (byte)11,
            Sticker = dto.Sticker,
            MessageType = string.IsNullOrEmpty(dto.MessageType) ? "STICKER_GAME" : dto.MessageType,
        };

        // The server id is recorded in messageIds here, so if the same message later arrives over
        // the socket it is dropped as a duplicate.
        SendMessage(message);
        StickerController.NotifySent("game", (int)stickerId);

        if (inputfield != null && inputfield.isActiveAndEnabled)
        {
            inputfield.text = "";
            inputfield.OnDeselect(null);
            inputfield.DeactivateInputField();
            if (UnityEngine.EventSystems.EventSystem.current != null)
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>Adds a sticker-over-chair popup (locally sent stickers).</summary>
    public void ShowChairSprite(int chair, Sprite sprite)
    {
        // Records the chair and time so that ShowChairFromMessage can skip the server echo of this
        // same sticker.
        if (sprite == null || chair < 0) return;
        _localChair = chair;
        _localChairAt = Time.unscaledTime;
        PlayChairSticker(chair, sprite);
    }

    /// <summary>Adds a sticker-over-chair popup from a received message.</summary>
    private void ShowChairFromMessage(Message message)
    {
        if (message == null || message.Sticker == null
            || string.IsNullOrWhiteSpace(message.Sticker.imageUrl)) return;
        int chair = ResolveChairNumber(message.SenderId);
        if (chair < 0) return;
        // Skip our own just-sent sticker — it already has a popup queued locally.
        if (ClientUser != null && message.SenderId == ClientUser.Id
            && chair == _localChair && Time.unscaledTime - _localChairAt < 3f)
            return;
        LoadAndShowChair(chair, message.Sticker.imageUrl);
    }

    /// <summary>
    /// Async void: the sprite loads first, and the popup is skipped if loading returned null or the
    /// component was destroyed meanwhile.
    /// </summary>
    private async void LoadAndShowChair(int chair, string imageUrl)
    {
        Sprite s = await StickerGridSlot.LoadSpriteAsync(imageUrl);
        if (this == null || s == null) return;
        PlayChairSticker(chair, s);
    }

    /// <summary>
    /// Searches every StickerMessage in the scene, inactive objects included. The sprite is shown
    /// on each enabled one whose MyPlayerIndex equals the chair and which has a sticker target; the
    /// count is logged.
    /// </summary>
    private void PlayChairSticker(int chair, Sprite sprite)
    {
        StickerMessage[] all = Object.FindObjectsByType<StickerMessage>(
            FindObjectsInactive.Include, FindObjectsSortMode.None);
        int shown = 0;
        for (int i = 0; i < all.Length; i++)
        {
            StickerMessage sm = all[i];
            // Example: with chair 2 and three matching components, one of them disabled, the loop
            // shows two popups.
            if (sm == null || !sm.enabled || sm.MyPlayerIndex != chair || sm.sticker == null)
                continue;
            sm.StartShow(sprite);
            shown++;
        }
        SelvoroLog.Log($"[Sticker] Chair popup chair={chair} shown={shown}", this);
    }

    /// <summary>
    /// Text popups are skipped for empty bodies and for anything the sticker rules treat as a
    /// sticker or an older-style sticker body.
    /// </summary>
    private void ShowChairText(Message message)
    {
        if (message == null || string.IsNullOrWhiteSpace(message.Body)) return;
        if (StickerMessageRules.IsLegacyBody(message.Body)
            || StickerMessageRules.IsSticker(message.TypeId, message.Sticker, message.Body))
            return;

        int chair = ResolveChairNumber(message.SenderId);
        if (chair < 0) return;

        PlayChairText(chair, message.Body);
    }

    /// <summary>
    /// Same scan as PlayChairSticker, but without requiring a sticker target.
    /// </summary>
    private void PlayChairText(int chair, string body)
    {
        StickerMessage[] all = Object.FindObjectsByType<StickerMessage>(
            FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            StickerMessage sm = all[i];
            if (sm == null || !sm.enabled || sm.MyPlayerIndex != chair)
                continue;
            sm.StartShowText(body);
        }
    }

    /// <summary>
    /// Returns -1 when there is no room, no matching room entry, or the entry has no chair number;
    /// callers treat a negative result as "no popup".
    /// </summary>
    private static int ResolveChairNumber(int senderId)
    {
        Room room = ResolveActiveRoom();
        if (room == null || room.Presents == null) return -1;

        Present p = room.Presents.Find(x =>
            x != null && (x.UserId == senderId
                || (x.user != null && x.user.Id == senderId)));

        if (p == null || !p.ChairNumber.HasValue) return -1;
        return p.ChairNumber.Value;
    }

    private static Room ResolveActiveRoom()
    {
        GamesManager gm = SelvoroManager.Instance != null ? SelvoroManager.Instance.gamesManager : null;
        if (gm == null) return null;
        if (gm.ActiveGame != null && gm.ActiveGame.room != null)
            return gm.ActiveGame.room;
        return gm.ActiveRoom;
    }


    public void SetMessageData(Message message)
    {
    }



    /// <summary>
    /// Returns a six-item list in the order year, month, day (Persian calendar), then hour, minute
    /// and second taken directly from the given DateTime.
    /// </summary>
    private List<int> ConvertDateTimeTo_Shamsi(DateTime miladiDate)
    {
        PersianCalendar pc = new PersianCalendar();

        int shamsiYear = 0;
        int shamsiMonth = 1;
        int shamsiDay = 0;

        shamsiYear = pc.GetYear(miladiDate);
        shamsiMonth = pc.GetMonth(miladiDate);
        shamsiDay = pc.GetDayOfMonth(miladiDate);
        SelvoroLog.Log(
            shamsiYear + "/" + shamsiMonth + "/" + shamsiDay
        );

        List<int> theDate = new List<int>();
        theDate.Add(shamsiYear);
        theDate.Add(shamsiMonth);
        theDate.Add(shamsiDay);
        theDate.Add(miladiDate.Hour);
        theDate.Add(miladiDate.Minute);
        theDate.Add(miladiDate.Second);

        return theDate;
    }

    /// <summary>
    /// Plays through the shared SoundManager when it exists, and otherwise as a one-shot on this
    /// object's AudioSource.
    /// </summary>
    private void PlaySong(AudioClip clip)
    {
        if (SoundManager.Instance != null)
            SoundManager.Instance.Play(clip);
        else
            audiosource.PlayOneShot(clip);
    }


    /// <summary>
    /// Example: adding the 101st id brings the count to 101, and the oldest id is removed, leaving
    /// 100.
    /// </summary>
    private void saveMessageId(long id)
    {
        messageIds.Add(id);

        if (messageIds.Count > 100) //delete first item if  list.count > 100
        {
            messageIds.RemoveAt(0);
        }
    }
}
