/*
 * Runs a single-conversation chat screen. It loads the conversation's messages into a UITableView
 * and acts as that table's own data source and delegate. Each row is rendered as a ChatCell
 * holding either text or a sticker, with an optional reply preview and a Persian-calendar
 * timestamp. Messages are sent, edited, deleted, copied and reported through the social and
 * sticker APIs. messagesList is kept newest first, so row 0 is the latest message and scrolling to
 * it uses bottom alignment. The load, send, edit and delete paths capture the conversation id
 * before awaiting and drop the result if the open conversation changed in the meantime, while the
 * static ActiveInstance and LastOpenedConversationId let send paths recover an id when the local
 * one is 0.
 */
using Cysharp.Threading.Tasks;
using Selvoro.Model.Social;
using Selvoro.Model.Sticker;
using RTLTMPro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TMPro;
using UIKit;
using UIKit.Samples;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements the table data source and delegate, so UITableView asks this object for the row
/// count, row heights and cell contents. It also implements the hardware back handler, so Back
/// first closes the action panel and then the open thread.
/// </summary>
public class ChatPageController : MonoBehaviour, IUITableViewDataSource, IUITableViewDelegate, IHardwareBackHandler
{
    [Header("Panels & UI")]
    public GameObject panelMessage;
    public GameObject panelConversation;

    /// <summary>
    /// Shared between composing new messages and editing an existing one; editingMessageId decides
    /// which of the two OnClickSend performs.
    /// </summary>
    public InputField inputField;
    public Button sendButton;
    /// <summary>
    /// Optional; when it is unassigned, SetPeerLeft shows a warning toast instead of this note.
    /// </summary>
    [Header("Read-only chat (optional)")]
    [SerializeField] GameObject peerLeftNote;

    public GameObject profileImage;
    public RTLTextMeshPro conversationName;
    /// <summary>
    /// Off-screen Text used only by CalculateTextSize, which overwrites its font size, width and
    /// text on every measurement.
    /// </summary>
    [SerializeField] Text textSizeCalculator;

    [Header("UITableView Settings")]
    public UITableView tableView;
    /// <summary>
    /// Picked per row by comparing SenderId with myId, and the prefab's name doubles as the reuse
    /// identifier in CellAtIndexInTableView.
    /// </summary>
    public UITableViewCell myMessagePrefab;
    public UITableViewCell otherMessagePrefab;

    [Header("Message Action Panel")]
    public MessageActionPanel actionPanel;

    [Header("Reply Preview UI (Optional)")]
    public GameObject replyPreviewRoot;
    public RTLTextMeshPro replyPreviewText;
    public Button cancelReplyButton;

    [Header("Scroll To Bottom")]
    public GameObject scrollToBottomButton;
    public RTLTextMeshPro unreadCountText;

    /// <summary>
    /// Sticker rows skip text measurement and use this fixed square; LengthForCellInTableView uses
    /// the same height, so a sticker row is 360 + 60 = 420 tall, or 475 when it has a reply.
    /// </summary>
    private const float ChatStickerBubbleWidth = 360f;
    private const float ChatStickerBubbleHeight = 360f;

    /// <summary>
    /// 0 means no conversation, per IsValidConversationId, and CloseConversation resets it to 0.
    /// </summary>
    private long conversationId = 0;
    private bool peerLeft;
    /// <summary>
    /// Calls SetPeerLeft only on a real change, so repeated notifications of the same state don't
    /// show the toast again or notify SocialUIManager again.
    /// </summary>
    public void UpdatePeerLeft(bool value)
    {
        if (value != peerLeft) SetPeerLeft(value);
    }

    /// <summary>
    /// Locks the input field and send button while the peer has left and unlocks them when the
    /// value is false; only the true case notifies SocialUIManager.
    /// </summary>
    private void SetPeerLeft(bool value)
    {
        peerLeft = value;
        if (inputField != null) inputField.interactable = !value;
        if (sendButton != null) sendButton.interactable = !value;
        if (peerLeftNote != null) peerLeftNote.SetActive(value);
        if (value && peerLeftNote == null && PopupManager.Instance != null)
            PopupManager.Instance.ShowWarningToast("کاربر مقابل از این گفتگو خارج شده است.", 2.5f);
        if (value)
        {
            var social = FindFirstObjectByType<SocialUIManager>(FindObjectsInactive.Include);
            if (social != null) social.MarkPeerLeft(conversationId);
        }
    }
    /// <summary>
    /// Returns true when the caller must stop: either the result belongs to a conversation that is
    /// no longer open, or the status and code pair is one handled here. 409 with 2022 makes the
    /// chat read-only, and 403 with 2005 or 404 with 2020 closes the thread and removes it from the
    /// social list. False lets the caller run its own failure handling.
    /// </summary>
    private bool HandleConversationError<T>(ApiResult<T> result, long id)
    {
        // A stale result is reported as handled, so the caller does no UI work for a conversation
        // that has already been closed or switched.
        if (CurrentConversationId != id) return true;

        if (result.HttpStatus == 409 && result.ErrorCode == 2022)
        {
            SetPeerLeft(true);
            return true;
        }

        if ((result.HttpStatus == 403 && result.ErrorCode == 2005) ||
            (result.HttpStatus == 404 && result.ErrorCode == 2020))
        {
            // The manager is looked up before CloseConversation resets local state, and the
            // captured id parameter, not the field that CloseConversation clears, is passed to
            // RemoveConversation.
            var social = FindFirstObjectByType<SocialUIManager>(FindObjectsInactive.Include);
            CloseConversation();
            if (social != null) social.RemoveConversation(id);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Stays 0 if user data isn't loaded when Awake runs; rows compare SenderId with it to choose a
    /// prefab and to decide which actions are allowed.
    /// </summary>
    private long myId = 0;

    /// <summary>
    /// Sent along with the next text or sticker message, and cleared by CancelReply, which
    /// ApplySentMessage calls after a successful send.
    /// </summary>
    private long? replyToMessageId = null;
    private MessageDto replyToMessageCache = null;
    /// <summary>
    /// When set, OnClickSend edits this message instead of sending a new one. It is cleared after a
    /// successful edit and by CloseConversation.
    /// </summary>
    private long? editingMessageId = null;
    /// <summary>
    /// Newest message first, so list index and table row index are the same and index 0 is the
    /// bottom of the chat.
    /// </summary>
    private List<MessageDto> messagesList = new List<MessageDto>();
    /// <summary>
    /// -1 means nothing is selected. HideActionPanel resets it, and every action callback re-checks
    /// the bounds because the list can change while the panel is open.
    /// </summary>
    private int selectedMessageIndex = -1;
    /// <summary>
    /// Counts messages that arrived while the user was scrolled up, and is reset whenever the view
    /// is back at the bottom.
    /// </summary>
    private int unreadMessagesCount = 0;
    private bool isUserAtBottom = true;
    /// <summary>
    /// Stores the frame of the last send so the Update and onEndEdit Enter paths cannot both send
    /// the same text in one frame.
    /// </summary>
    private int lastSendFrame = -1;

    public static ChatPageController ActiveInstance { get; private set; }
    /// <summary>
    /// Static, so it outlives a single instance; it is set only for valid ids, cleared by
    /// CloseConversation, and used as the fallback id by the send paths.
    /// </summary>
    public static long LastOpenedConversationId { get; private set; }

    public static bool IsValidConversationId(long id) => id != 0;

    /// <summary>The open conversation id, falling back to the id of the loaded messages.</summary>
    public long CurrentConversationId
    {
        // Example: with conversationId 0 and loaded messages belonging to conversation 42, this
        // returns 42; with an empty list it returns 0. Async callbacks compare against this after
        // awaiting.
        get
        {
            if (IsValidConversationId(conversationId))
                return conversationId;
            if (messagesList != null)
            {
                for (int i = 0; i < messagesList.Count; i++)
                {
                    if (messagesList[i] != null && IsValidConversationId(messagesList[i].ConversationId))
                        return messagesList[i].ConversationId;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Also true when the message panel is visible without a valid id, so Back still closes a
    /// half-opened thread.
    /// </summary>
    public bool HasOpenConversation =>
        IsValidConversationId(CurrentConversationId) ||
        (panelMessage != null && panelMessage.activeInHierarchy);
    /// <summary>
    /// Registers all UI listeners once. It then hides the action panel and clears any reply, so the
    /// screen starts with no selection and no preview.
    /// </summary>
    void Awake()
    {
        sendButton.onClick.AddListener (OnClickSend);
        WireChatCellStickerLoaders();

        if (tableView != null)
        {
            tableView.dataSource = this;
            tableView.@delegate = this;
            // Scrolling hides the action panel, whose position would otherwise no longer match its
            // message, and recomputes whether the view is at the bottom.
            if (tableView.scrollRect != null)
                tableView.scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }

        if (SelvoroManager.instance?.userData?.user != null)
        {
            myId = SelvoroManager.instance.userData.user.Id;
        }

        if (inputField != null)
        {
            inputField.onEndEdit.AddListener(OnInputFieldEndEdit);
        }

        if (cancelReplyButton != null)
        {
            cancelReplyButton.onClick.AddListener(CancelReply);
        }

        if (scrollToBottomButton != null)
        {
            scrollToBottomButton.GetComponent<Button>().onClick.AddListener(OnClickScrollToBottom);
            scrollToBottomButton.SetActive(false);
        }

        HideActionPanel();
        CancelReply();
    }

    private void OnScrollValueChanged(Vector2 scrollPosition)
    {
        if (actionPanel != null && actionPanel.gameObject.activeSelf)
        {
            HideActionPanel();
        }
        CheckIfUserAtBottom();
    }

    private void CheckIfUserAtBottom()
    {
        if (tableView == null || tableView.scrollRect == null) return;
        
        // Unity's verticalNormalizedPosition is 0 at the bottom and 1 at the top. Within 5% counts
        // as the bottom: 0.03 is at the bottom, 0.2 is not.
        float verticalScrollValue = tableView.scrollRect.verticalNormalizedPosition;
        
        isUserAtBottom = verticalScrollValue <= 0.05f;

        UpdateScrollToBottomButton();
    }

    /// <summary>
    /// Has three states. Scrolled up with unread messages shows the button and the count, scrolled
    /// up with none shows the button without a count, and at the bottom the button is hidden and
    /// the unread count is reset.
    /// </summary>
    private void UpdateScrollToBottomButton()
    {
        if (scrollToBottomButton == null) return;
        if (!isUserAtBottom && unreadMessagesCount > 0)
        {
            scrollToBottomButton.SetActive(true);
            if (unreadCountText != null)
            {
                unreadCountText.text = unreadMessagesCount.ToString();
                unreadCountText.gameObject.SetActive(true);
            }
        }
        else if (!isUserAtBottom)
        {
            scrollToBottomButton.SetActive(true);
            if (unreadCountText != null)
            {
                unreadCountText.gameObject.SetActive(false);
            }
        }
        else
        {
            scrollToBottomButton.SetActive(false);
            unreadMessagesCount = 0;
        }
    }

    private void OnClickScrollToBottom()
    {
        if (messagesList.Count > 0)
        {
            // Row 0 is the newest message, so bottom alignment on it over 0.3 seconds returns to
            // the latest part of the chat.
            tableView.ScrollToCellAt(0, 0.3f, UITableViewAlignment.Bottom, true, 0f, null);
            unreadMessagesCount = 0;
            isUserAtBottom = true;
            UpdateScrollToBottomButton();
        }
    }
    /// <summary>
    /// Enter in a focused field sends the message. OnInputFieldEndEdit covers the same key in case
    /// focus is already lost this frame. Both paths can fire for one key press, but OnClickSend
    /// runs only once per frame.
    /// </summary>
    void Update()
    {
        if (inputField != null && inputField.isFocused)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                OnClickSend();
            }
        }
    }
    /// <summary>
    /// onEndEdit also fires when focus is lost for other reasons, so the key check limits sending
    /// to Enter presses.
    /// </summary>
    private void OnInputFieldEndEdit(string text)
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnClickSend();
        }
    }
    /// <summary>
    /// Reloads only when the message panel is already shown, as when the screen is re-enabled with
    /// a thread open; ActiveInstance is claimed only with a valid id.
    /// </summary>
    void OnEnable()
    {
        if (panelMessage != null && panelMessage.activeSelf)
        {
            if (IsValidConversationId(conversationId))
                ActiveInstance = this;
            LoadMessages();
        }
    }

    void OnDisable()
    {
        if (ActiveInstance == this)
            ActiveInstance = null;
    }
    /// <summary>
    /// Async void because it is a button and key handler. The guards run in order: peer left,
    /// trimmed text empty, already sent this frame. The method then either edits the message in
    /// editingMessageId or sends the text as type 1.
    /// </summary>
    public async void OnClickSend()
    {
        if (peerLeft) return;
        string text = inputField.text.Trim();
        if (string.IsNullOrEmpty(text)) return;
        // Duplicate Enter events within one frame stop here, because the frame number is recorded
        // before any await.
        if (lastSendFrame == Time.frameCount) return;
        lastSendFrame = Time.frameCount;

        SocialFeaturesApi api = new SocialFeaturesApi(SelvoroManager.instance);

        if (editingMessageId.HasValue) {
            // حالت ویرایش پیام:
            long msgId = editingMessageId.Value;
            var editReq = new EditMessageRequest { newBody = text };
            // Captured before the await so the check below can tell whether the user switched or
            // closed the conversation while the request was pending.
            long editConversationId = conversationId;
            var result = await api.EditMessageAsync(editConversationId, msgId, editReq);
            if (CurrentConversationId != editConversationId) return;
            // When the error is not one handled there, execution continues to the Value check,
            // which logs the failure.
            if (!result.IsSuccess && HandleConversationError(result, editConversationId)) return;
            if (result.Value != null)
            {
                int index = messagesList.FindIndex(m => m.Id == msgId);
                if (index >= 0)
                {
                    MessageDto updatedMsg = messagesList[index];
                    // Falls back to the locally typed text when the server returns an empty body.
                    updatedMsg.Body = string.IsNullOrEmpty(result.Value.Body) ? text : result.Value.Body;
                    messagesList[index] = updatedMsg;
                }
                // Edit mode ends only after a successful result; on failure the field keeps the
                // text and the edit stays pending.
                editingMessageId = null;
                inputField.text = "";
                HideActionPanel();
                tableView.ReloadData();
                inputField.ActivateInputField();
            }
            else
            {
                SelvoroLog.Error("Edit Message Failed");
            }
        }
        else {
            await SendConversationBodyAsync(text, 1);
        }
    }

    /// <summary>
    /// Sends a sticker message to the open conversation.
    /// </summary>
    public async void SendStickerMessage(long stickerId, string stickerName = null)
    {
        if (peerLeft) return;
        SelvoroLog.Log($"[Sticker] ChatPage send start id={stickerId} on {name}");

        EnsureConversationIdResolved();

        // Uses the recovered local id first and otherwise the static last-opened id.
        long sendConversationId = IsValidConversationId(conversationId)
            ? conversationId
            : LastOpenedConversationId;

        if (!IsValidConversationId(sendConversationId))
        {
            SelvoroLog.Warning(
                $"[ChatPage] SendSticker skipped on '{name}'. " +
                $"localId={conversationId}, current={CurrentConversationId}, lastOpened={LastOpenedConversationId}, " +
                $"active={(ActiveInstance != null ? ActiveInstance.name : "null")}. Open a chat thread first.");
            return;
        }

        // The id is cast to int for the API, so values above int.MaxValue are rejected along with
        // 0 and negative ids.
        if (stickerId <= 0 || stickerId > int.MaxValue)
        {
            SelvoroLog.Warning("[ChatPage] SendSticker skipped — stickerId is missing.");
            return;
        }

        // A shared gate must grant this send; when it refuses, a message from StickerErrorParser
        // is logged and nothing is posted.
        if (!StickerSendGate.TryConsume())
        {
            SelvoroLog.Warning("[ChatPage] " + StickerErrorParser.ToFa(2508));
            return;
        }

        // Adopting the fallback id locally makes CurrentConversationId equal sendConversationId,
        // so the after-await check below passes.
        if (!IsValidConversationId(conversationId))
            conversationId = sendConversationId;

        SelvoroLog.Log($"[Sticker] POST conversation id={sendConversationId} stickerId={stickerId}");
        var api = new StickerApi(SelvoroManager.Instance);
        var result = await api.SendConversationStickerAsync(
            sendConversationId,
            (int)stickerId,
            replyToMessageId);
        // this == null catches a Unity object destroyed during the await; results are also dropped
        // if the component is disabled or another conversation is open.
        if (this == null || !isActiveAndEnabled || CurrentConversationId != sendConversationId)
            return;

        if (!result.IsSuccess || result.Value == null)
        {
            if (HandleConversationError(result, sendConversationId)) return;
            SelvoroLog.Warning(
                $"[Sticker] POST conversation failed http={result.HttpStatus} code={result.ErrorCode} " +
                StickerErrorParser.ToFa(result));
            return;
        }

        SelvoroLog.Log($"[Sticker] POST conversation ok messageId={result.Value.Id}");
        // Fills in any sticker fields missing from the response, so the new row is rendered as a
        // sticker with an id and image.
        EnrichStickerPayload(result.Value, (int)stickerId);
        await ApplySentMessage(result.Value);
        StickerController.NotifySent("normal", (int)stickerId);
    }

    /// <summary>
    /// Leaves a valid id untouched. Otherwise it recovers the id first from the loaded messages and
    /// then from LastOpenedConversationId, claiming ActiveInstance when it does; if neither source
    /// has a valid id, it stays 0.
    /// </summary>
    private void EnsureConversationIdResolved()
    {
        if (IsValidConversationId(conversationId)) return;

        if (messagesList != null)
        {
            for (int i = 0; i < messagesList.Count; i++)
            {
                if (messagesList[i] != null && IsValidConversationId(messagesList[i].ConversationId))
                {
                    conversationId = messagesList[i].ConversationId;
                    ActiveInstance = this;
                    SelvoroLog.Log($"[ChatPage] Recovered conversationId={conversationId} from messages.");
                    return;
                }
            }
        }

        if (IsValidConversationId(LastOpenedConversationId))
        {
            conversationId = LastOpenedConversationId;
            ActiveInstance = this;
            SelvoroLog.Log($"[ChatPage] Recovered conversationId={conversationId} from LastOpenedConversationId.");
        }
    }

    /// <summary>Posts a message body to the open conversation.</summary>
    private async Task SendConversationBodyAsync(string body, byte typeId)
    {
        if (peerLeft || string.IsNullOrEmpty(body))
            return;

        EnsureConversationIdResolved();

        long sendConversationId = IsValidConversationId(conversationId)
            ? conversationId
            : LastOpenedConversationId;

        if (!IsValidConversationId(sendConversationId))
        {
            SelvoroLog.Error("[ChatPage] Send failed — conversationId is 0.");
            return;
        }

        if (!IsValidConversationId(conversationId))
            conversationId = sendConversationId;

        SocialFeaturesApi api = new SocialFeaturesApi(SelvoroManager.instance);

        var msgReq = new SendMessageRequest
        {
            body = body,
            typeId = typeId,
            replyToMessageId = this.replyToMessageId
        };

        var result = await api.SendMessageAsync(sendConversationId, msgReq);
        // Results for a conversation that is no longer open are dropped without touching the list.
        if (CurrentConversationId != sendConversationId) return;
        if (!result.IsSuccess && HandleConversationError(result, sendConversationId)) return;

        // When a failure is not one handled above, Value is checked here and the failure is logged
        // when it is null.
        MessageDto sentMessage = result.Value;
        if (sentMessage != null) {
            await ApplySentMessage(sentMessage);
        }
        else {
            SelvoroLog.Error("Send Message Failed");
        }
    }

    /// <summary>
    /// Shared by the text and sticker send paths. It inserts the message at the bottom, clears the
    /// input, reply and panel, scrolls down and refocuses the field.
    /// </summary>
    private async Task ApplySentMessage(MessageDto sentMessage)
    {
        if (sentMessage == null)
            return;

        // Ignore messages that are already in the list.
        if (sentMessage.Id != 0 && messagesList.Exists(m => m != null && m.Id == sentMessage.Id))
            return;

        // Index 0 is the newest position, matching the order LoadMessages fills the list in.
        messagesList.Insert(0, sentMessage);

        if (inputField != null)
            inputField.text = "";

        CancelReply();
        HideActionPanel();
        tableView.ReloadData();
        // Yields once so the reload is processed before ScrollToCellAt runs against the table.
        await Task.Yield();
        tableView.ScrollToCellAt(0, 0.1f, UITableViewAlignment.Bottom, true, 0f, null);

        isUserAtBottom = true;
        unreadMessagesCount = 0;
        UpdateScrollToBottomButton();
        if (inputField != null)
            inputField.ActivateInputField();
    }

    /// <summary>
    /// Only searches the loaded messages, so a reply to a message outside the loaded page returns
    /// null and the row renders without a reply block.
    /// </summary>
    private MessageDto FindRepliedMessage(MessageDto msg)
    {
        if (msg == null || !msg.ReplyToMessageId.HasValue) return null;
        return messagesList.Find(m => m.Id == msg.ReplyToMessageId.Value);
    }

    /// <summary>
    /// Newlines become spaces so the preview stays on one line. Example: a 50-character text
    /// returns its first 40 characters plus "...", 43 in all; null or empty returns "".
    /// </summary>
    private string TrimReplyText(string text, int maxLength = 40)
    {
        if (string.IsNullOrEmpty(text)) return "";
        text = text.Replace("\n", " ").Replace("\r", " ");
        if (text.Length > maxLength)
        {
            return text.Substring(0, maxLength) + "...";
        }
        return text;
    }
    /// <summary>
    /// Shows the message panel, requests the conversation's messages with arguments 0 and 150,
    /// replaces the list, and marks the conversation read when at least one message came back.
    /// </summary>
    public async Task LoadMessages()
    {
      
            panelMessage.SetActive(true);
            panelConversation.SetActive(false);
            SocialFeaturesApi api = new SocialFeaturesApi(SelvoroManager.instance);
            long requestedId = conversationId;
            var result = await api.GetMessagesAsync(requestedId, 0, 150);
            // The requested id is compared after the await so a response for a conversation the
            // user already left is ignored.
            if (CurrentConversationId != requestedId) return;
            if (!result.IsSuccess && HandleConversationError(result, requestedId)) return;
            if (!result.IsSuccess)
            {
                SelvoroLog.Error("Load Messages Failed");
                return;
            }

            MessageListResponse response = result.Value;

            // The list is replaced only after a successful result, so a failed load keeps the
            // messages that were shown before.
            messagesList.Clear();
            HideActionPanel();

            if (response?.Messages != null)
                messagesList.AddRange(response.Messages);
            tableView.ReloadData();

            await Task.Yield();

            if (messagesList.Count > 0)
            {
                // Zero duration jumps straight to the newest message after a load instead of
                // animating.
                tableView.ScrollToCellAt(0, 0f, UITableViewAlignment.Bottom, true, 0f, null);
                isUserAtBottom = true;
                unreadMessagesCount = 0;
                UpdateScrollToBottomButton();
                await api.ReadConversation(conversationId);
            }


    }
    /// <summary>
    /// Ignores messages for other conversations. At the bottom it scrolls down and marks the
    /// conversation read; when scrolled up it increments the unread count so the button shows it.
    /// </summary>
    public async void AddReceivedMessage(MessageDto message)
    {
        if (message.ConversationId == conversationId)
        {
            messagesList.Insert(0, message);
            HideActionPanel();
            tableView.ReloadData();
            await Task.Yield();
            SocialFeaturesApi api = new SocialFeaturesApi(SelvoroManager.instance);
            if (isUserAtBottom)
            {
                tableView.ScrollToCellAt(0, 0.1f, UITableViewAlignment.Bottom, true, 0f, null);
                await api.ReadConversation(conversationId);
            }
            else
            {
                unreadMessagesCount++;
                UpdateScrollToBottomButton();
            }
        }
    }
    /// <summary>
    /// The id and peer-left state are set before loading, so the error handling and the after-await
    /// checks inside LoadMessages see the new conversation. A null id argument gives a user id of 0
    /// for the profile image.
    /// </summary>
    public async void OpenConversation(long convId, string title, string avatarId, int? id, bool peerHasLeft = false)
    {
        conversationId = convId;
        // Passing false also re-enables an input left locked by a previous conversation whose peer
        // had left.
        SetPeerLeft(peerHasLeft);
        if (IsValidConversationId(convId))
            LastOpenedConversationId = convId;
        ActiveInstance = this;
        SelvoroLog.Log($"[ChatPage] OpenConversation id={convId} on '{name}'");
        User user = new User();
        user.Avatar = avatarId;
        user.Id = id.GetValueOrDefault();
        profileImage.GetComponent<ProfileImage>().SetImageByUser(user);
        conversationName.text = title;
        gameObject.SetActive(true);
        await LoadMessages();
    }
    /// <summary>
    /// Clears the list and sets conversationId to 0, so CurrentConversationId becomes 0. Any
    /// request still awaiting for the old id then fails its check and is dropped; for example, a
    /// delete pending for conversation 42 compares 0 with 42 and returns.
    /// </summary>
    public void CloseConversation()
    {
        messagesList.Clear();
        HideActionPanel();
        CancelReply();
        editingMessageId = null;
        unreadMessagesCount = 0;
        isUserAtBottom = true;
        tableView.ReloadData();
        inputField.text = "";
        conversationId = 0;
        LastOpenedConversationId = 0;
        // Runs after the id is cleared; with false, SetPeerLeft unlocks the input and does not
        // notify SocialUIManager.
        SetPeerLeft(false);
        if (ActiveInstance == this)
            ActiveInstance = null;
        panelMessage.SetActive(false);
        panelConversation.SetActive(true);
    }

    /// <summary>Android back — dismiss actions first, then close an open thread within this screen.</summary>
    public bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;

        if (actionPanel != null && actionPanel.gameObject.activeSelf)
        {
            HideActionPanel();
            return true;
        }

        if (!HasOpenConversation)
            return false;

        CloseConversation();
        return true;
    }

    public int NumberOfCellsInTableView(UITableView tableView)
    {
        return messagesList.Count;
    }

    /// <summary>
    /// Must agree with the sizes set in CellAtIndexInTableViewWillAppear. Example: text measuring
    /// 100 high gives 110, a reply adds 55 for 165, and padding adds 60 for 225; the result is
    /// never below 80.
    /// </summary>
    public float LengthForCellInTableView(UITableView tableView, int index)
    {
        MessageDto message = messagesList[index];

        float baseHeight;
        if (IsStickerMessage(message))
        {
            baseHeight = ChatStickerBubbleHeight;
        }
        else
        {
            int fixedFontSize = 30;
            Vector2 calculatedSize = CalculateTextSize(message.Body, fixedFontSize);
            baseHeight = calculatedSize.y + 10f;
        }

        var repliedMsg = FindRepliedMessage(message);
        if (message.ReplyToMessageId.HasValue && repliedMsg != null)
        {
            baseHeight += 55f;
        }
        return Mathf.Max(baseHeight + 60f, 80f);
    }

    /// <summary>
    /// The prefab's name is the reuse key, so mine and other rows are pooled separately.
    /// </summary>
    public UITableViewCell CellAtIndexInTableView(UITableView tableView, int index)
    {
        var pref = messagesList[index].SenderId == myId ? myMessagePrefab : otherMessagePrefab;
        return tableView.ReuseOrCreateCell(pref.name, pref, reuseEvenWhenBoundsAreChanged: true);
    }

    /// <summary>
    /// Binds the loaded cell to its message. It computes the bubble size, the reply label and text,
    /// the local timestamp and the sticker image or id, then wires the tap and reply-tap handlers.
    /// </summary>
    public void CellAtIndexInTableViewWillAppear(UITableView tableView, int index)
    {
        MessageDto message = messagesList[index];
        ChatCell chatCell = tableView.GetLoadedCell<ChatCell>(index);

        if (chatCell != null)
        {
            WireChatCellStickerLoaders();

            int fixedFontSize = 30;
            bool isStickerMsg = IsStickerMessage(message);
            string bodyText = isStickerMsg ? string.Empty : message.Body;
            float targetWidth;
            float targetHeight;
            if (isStickerMsg)
            {
                targetWidth = ChatStickerBubbleWidth;
                targetHeight = ChatStickerBubbleHeight;
            }
            else
            {
                Vector2 calculatedSize = CalculateTextSize(message.Body, fixedFontSize);
                // Width gets 70 extra and height 10 extra around the measured text; the 10 matches
                // the height used in LengthForCellInTableView.
                targetWidth = calculatedSize.x + 70f;
                targetHeight = calculatedSize.y + 10f;
            }

            var repliedMsg = FindRepliedMessage(message);
            bool hasReply = repliedMsg != null;

            if (hasReply)
            {
                targetHeight += 55f;
            }

            // The fields stay 0 when SentAt is missing or unparsable, and the cell then receives
            // all zeros.
            int jYear = 0, jMonth = 0, jDay = 0, jHour = 0, jMin = 0, jSec = 0;
            if (!string.IsNullOrEmpty(message.SentAt))
            {
                if (DateTime.TryParse(message.SentAt, out DateTime utcTime))
                {
                    // A fixed +3:30 offset is added to the parsed value before PersianCalendar
                    // splits out the date. For example, 20:45 becomes 00:15, and the calendar day
                    // moves forward with it.
                    DateTime iranTime = utcTime.AddHours(3).AddMinutes(30);
                    var pc = new System.Globalization.PersianCalendar();
                    jYear = pc.GetYear(iranTime);
                    jMonth = pc.GetMonth(iranTime);
                    jDay = pc.GetDayOfMonth(iranTime);
                    jHour = iranTime.Hour;
                    jMin = iranTime.Minute;
                    jSec = iranTime.Second;
                }
            }

            string replyName = "";
            string replyText = "";

            if (hasReply)
            {
                // Replies to my own message get a fixed label; other senders fall back to a
                // generic label when they have no name.
                replyName = repliedMsg.SenderId == myId ? "شما" : (string.IsNullOrEmpty(repliedMsg.SenderName) ? "کاربر" : repliedMsg.SenderName);
                replyText = TrimReplyText(FormatBodyForPreview(repliedMsg), 40);
            }

            bool wasModified = !string.IsNullOrEmpty(message.ModifiedAt);
            string stickerImageForCell = isStickerMsg
                ? StickerController.ResolveChatImageUrl(message.Sticker, message.Body)
                : null;

            long stickerIdForCell = 0;
            // The id comes from the sticker payload first and then from a legacy body format; a
            // row with neither an image nor an id logs a warning but is still bound.
            if (isStickerMsg)
            {
                if (message.Sticker != null && message.Sticker.stickerId > 0)
                    stickerIdForCell = message.Sticker.stickerId;
                else if (StickerMessageRules.TryParseLegacyBody(message.Body, out int legacyId, out _))
                    stickerIdForCell = legacyId;

                if (string.IsNullOrWhiteSpace(stickerImageForCell) && stickerIdForCell <= 0)
                {
                    SelvoroLog.Warning(
                        $"[Sticker] Chat message {message.Id} has no sticker imageUrl or id");
                }
            }

            chatCell.UpdateData(
                wasModified,
                bodyText,
                fixedFontSize,
                targetWidth,
                targetHeight,
                message.SenderId,
                string.IsNullOrEmpty(message.SenderName) ? "کاربر" : message.SenderName,
                jYear, jMonth, jDay, jHour, jMin, jSec,
                hasReply,
                replyName,
                replyText,
                message.ReplyToMessageId,
                message.Id,
                message.ConversationId,
                null,
                stickerImageForCell,
                message.SenderAvatar,
                stickerIdForCell,
                isStickerMsg,
                false);

            // Tapping the already selected message while the panel is open closes it; tapping
            // another message moves the panel there.
            chatCell.BindClick(index, new Action<int, RectTransform>((clickedIndex, anchor) => {
                if (selectedMessageIndex == clickedIndex && actionPanel != null && actionPanel.gameObject.activeSelf)
                {
                    HideActionPanel();
                }
                else
                {
                    ShowActionPanelForMessage(clickedIndex, anchor);
                }
            }));

            chatCell.BindReplyClick(new Action<long>((replyMsgId) => {
                ScrollToMessage(replyMsgId, 0.3f);
            }));
        }
    }
    /// <summary>
    /// Searches only the loaded messages. It returns false and logs a warning when the message
    /// isn't there, for example a reply to an older message.
    /// </summary>
    public bool ScrollToMessage(long messageId, float duration = 0.3f)
    {
        int index = messagesList.FindIndex(m => m.Id == messageId);
        if (index >= 0)
        {
            tableView.ScrollToCellAt(index, duration, UITableViewAlignment.Bottom, true, 0f, null);
            return true;
        }
        else
        {
            SelvoroLog.Warning($"Message with ID {messageId} not found in current conversation.");
            return false;
        }
    }
    public void CellAtIndexInTableViewDidDisappear(UITableView tableView, int index)
    {
    }
    /// <summary>
    /// Sets the calculator's width to two-thirds of the scroll view's width and reads its preferred
    /// size. Example: with a 900-wide view, short text measuring 200 stays 200, while long text is
    /// capped at 600 and wraps to a taller height.
    /// </summary>
    private Vector2 CalculateTextSize(string text, int fontSize)
    {
        textSizeCalculator.fontSize = fontSize;
        Vector2 size = textSizeCalculator.rectTransform.sizeDelta;
        size.x = (tableView.scrollRect.transform as RectTransform).rect.width * 2f / 3f;
        textSizeCalculator.rectTransform.sizeDelta = size;
        textSizeCalculator.text = text;
        return new Vector2(Mathf.Min(size.x, textSizeCalculator.preferredWidth), textSizeCalculator.preferredHeight);
    }

    private static bool IsStickerMessage(MessageDto msg) =>
        msg != null && StickerMessageRules.IsSticker(msg.TypeId, msg.Sticker, msg.Body);

    /// <summary>
    /// Fills the static ChatCell hooks only when they are null, so hooks assigned elsewhere are
    /// kept; it is called from Awake and again for each cell that appears.
    /// </summary>
    private static void WireChatCellStickerLoaders()
    {
        if (ChatCell.StickerSpriteLoader == null)
            ChatCell.StickerSpriteLoader = StickerGridSlot.LoadSpriteAsync;

        if (ChatCell.StickerUrlByIdLoader == null)
            ChatCell.StickerUrlByIdLoader = ResolveStickerUrlByIdAsync;
    }

    /// <summary>
    /// Checks StickerController's cache first and then asks the API. It returns null when there is
    /// no manager, the id isn't positive, or the request fails.
    /// </summary>
    private static async Task<string> ResolveStickerUrlByIdAsync(int stickerId)
    {
        string cached = StickerController.FindImageUrl(stickerId);
        if (!string.IsNullOrWhiteSpace(cached))
            return cached;

        if (SelvoroManager.Instance == null || stickerId <= 0)
            return null;

        var result = await new StickerApi(SelvoroManager.Instance).GetStickerAsync(stickerId);
        return result.IsSuccess && result.Value != null ? result.Value.imageUrl : null;
    }

    /// <summary>Ensures the sent message carries the sticker typeId, id and imageUrl.</summary>
    private static void EnrichStickerPayload(MessageDto message, int stickerId)
    {
        if (message == null || stickerId <= 0)
            return;

        if (message.TypeId == 0)
            message.TypeId = 10;

        if (message.Sticker == null)
            message.Sticker = new StickerMessagePayload { stickerId = stickerId };

        if (message.Sticker.stickerId <= 0)
            message.Sticker.stickerId = stickerId;

        if (string.IsNullOrWhiteSpace(message.Sticker.imageUrl))
            message.Sticker.imageUrl = StickerController.FindImageUrl(stickerId);
    }

    private static string FormatBodyForPreview(MessageDto msg)
    {
        if (msg == null) return "";
        return StickerMessageRules.Preview(msg.TypeId, msg.Sticker, msg.Body);
    }
    /// <summary>
    /// Places the panel in canvas-local space by converting the anchor's world position to a screen
    /// point and back with a null camera, which Unity treats as an overlay canvas. The panel is
    /// centred horizontally at x 0 and lined up vertically with the tapped message.
    /// </summary>
    private void ShowActionPanelForMessage(int index, RectTransform anchor)
    {
        if (index < 0 || index >= messagesList.Count) return;
        if (actionPanel == null || anchor == null) return;

        selectedMessageIndex = index;
        MessageDto message = messagesList[index];

        bool isMyMessage = (message.SenderId == myId);

        Canvas parentCanvas = GetComponentInParent<Canvas>();
        RectTransform panelRect = actionPanel.GetComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(0.5f, 0.5f);
        panelRect.anchorMax = new Vector2(0.5f, 0.5f);
        panelRect.pivot = new Vector2(0.5f, 0.5f);

        Vector3 anchorWorldPos = anchor.position;

        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, anchorWorldPos);

        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.GetComponent<RectTransform>(), screenPoint, null, out localPoint);

        panelRect.anchoredPosition = new Vector2(0, localPoint.y);

        panelRect.localScale = Vector3.one;

        // Edit needs my own, undeleted, non-sticker message; delete needs my own undeleted one;
        // report needs someone else's undeleted one. Reply and copy callbacks are always passed.
        bool showReport = !isMyMessage && !message.IsDeleted;
        actionPanel.Show(
            isMyMessage && !message.IsDeleted && !IsStickerMessage(message), // Edit (متن)
            isMyMessage && !message.IsDeleted,                                    // Delete
            showReport,                                                            // Report (پیام طرف مقابل)
             BeginEditSelectedMessage,
             DeleteSelectedMessage,
             BeginReplySelectedMessage,
             CopySelectedMessage,
             ReportSelectedMessage
             );
    }

    /// <summary>
    /// Resets the selection along with hiding the panel, so a callback that fires later finds index
    /// -1 and does nothing.
    /// </summary>
    private void HideActionPanel()
    {
        selectedMessageIndex = -1;
        if (actionPanel != null)
        {
            actionPanel.Hide();
        }
    }
    /// <summary>
    /// Records the reply target and shows its preview; the id is sent with the next message and
    /// then cleared.
    /// </summary>
    private void BeginReplySelectedMessage()
    {
        if (selectedMessageIndex < 0 || selectedMessageIndex >= messagesList.Count) return;
        MessageDto msg = messagesList[selectedMessageIndex];

        replyToMessageId = msg.Id;
        replyToMessageCache = msg;

        if (replyPreviewRoot != null) replyPreviewRoot.SetActive(true);
        if (replyPreviewText != null)
        {
            replyPreviewText.text = FormatBodyForPreview(msg);
        }

        HideActionPanel();
        inputField.ActivateInputField();
    }

    /// <summary>
    /// Public and bound to the cancel button; it is also called after every successful send and
    /// when a conversation closes.
    /// </summary>
    public void CancelReply()
    {
        replyToMessageId = null;
        replyToMessageCache = null;
        if (replyPreviewRoot != null) replyPreviewRoot.SetActive(false);
        if (replyPreviewText != null) replyPreviewText.text = "";
    }
    /// <summary>
    /// Only my own undeleted messages can be edited, and only within 12 hours of SentAt. Example: a
    /// message sent 13 hours ago shows an error toast and the panel closes. An unparsable SentAt
    /// also shows a toast.
    /// </summary>
    private void BeginEditSelectedMessage()
    {
        if (selectedMessageIndex < 0 || selectedMessageIndex >= messagesList.Count) return;
        MessageDto msg = messagesList[selectedMessageIndex];
        if (msg.SenderId != myId || msg.IsDeleted) return;

        // محدودیت زمانی ۱۲ ساعت بر اساس زمان ارسال پیام
        if (!System.DateTime.TryParse(msg.SentAt, out System.DateTime sentTime))
        {
            PopupManager.Instance.ShowErrorToast("خطا در تشخیص زمان پیام.", 3f);
            HideActionPanel();
            return;
        }
        if ((System.DateTime.UtcNow - sentTime.ToUniversalTime()).TotalHours > 12.0)
        {
            PopupManager.Instance.ShowErrorToast("امکان ویرایش پیام بعد از ۱۲ ساعت وجود ندارد.", 3f);
            HideActionPanel();
            return;
        }

        // Puts the old body into the field with the caret at the end; the next send goes through
        // the edit branch of OnClickSend.
        editingMessageId = msg.Id;
        inputField.text = msg.Body;
        inputField.caretPosition = inputField.text.Length;

        CancelReply(); // لغو حالت پاسخ اگر فعال باشد
        HideActionPanel(); // بستن منوی عملیات پیام
        inputField.ActivateInputField();
    }

    /// <summary>
    /// Applies an edit that arrived from elsewhere, copying the body and ModifiedAt so the cell
    /// shows the edited mark. Messages that aren't loaded are ignored.
    /// </summary>
    public void UpdateEditedMessage(MessageDto editedMessage)
    {
        int index = messagesList.FindIndex(m => m.Id == editedMessage.Id);
        if (index >= 0)
        {
            MessageDto msg = messagesList[index];
            msg.Body = editedMessage.Body;
            msg.ModifiedAt = editedMessage.ModifiedAt;
            messagesList[index] = msg;

            // The success toast is the editor's (the own message edited on another device); another member's edit is only shown.
            if (msg.SenderId == myId)
                PopupManager.Instance.ShowSuccessToast("پیام با موفقیت ویرایش شد!", 2f);

            tableView.ReloadData();
        }
    }

    /// <summary>
    /// The message is captured before the await and its index looked up again afterwards, because
    /// the list can change while the request is pending. The table reloads whether or not the
    /// message is still there.
    /// </summary>
    private async void DeleteSelectedMessage()
    {
        if (selectedMessageIndex < 0 || selectedMessageIndex >= messagesList.Count) return;
        MessageDto msg = messagesList[selectedMessageIndex];
        if (msg.SenderId != myId || msg.IsDeleted) return;
        HideActionPanel();
        SocialFeaturesApi api = new SocialFeaturesApi(SelvoroManager.instance);
        long deleteConversationId = conversationId;
        var result = await api.DeleteMessageAsync(deleteConversationId, msg.Id);
        if (CurrentConversationId != deleteConversationId) return;
        if (!result.IsSuccess && HandleConversationError(result, deleteConversationId)) return;

        if (result.IsSuccess)
        {
            int index = messagesList.FindIndex(m => m.Id == msg.Id);
            if (index >= 0)
            {
                PopupManager.Instance.ShowSuccessToast("پیام با موفقیت حذف شد!", 2f);
                messagesList.RemoveAt(index);

            }
            tableView.ReloadData();
        }
        else
        {
            SelvoroLog.Error("Delete Message Failed");
        }
    }

    /// <summary>
    /// The parameter shares the field's name, so the field is read through this; deletions for
    /// other conversations are ignored.
    /// </summary>
    public void RemoveDeletedMessage(long messageId, long conversationId)
    {
        if (this.conversationId != conversationId) return;
        int index = messagesList.FindIndex(m => m.Id == messageId);
        if (index >= 0)
        {
            messagesList.RemoveAt(index);
            tableView.ReloadData();
        }
    }
    /// <summary>
    /// Copies the preview text rather than the raw body, so a sticker message copies its preview
    /// form.
    /// </summary>
    private void CopySelectedMessage()
    {
        if (selectedMessageIndex < 0 || selectedMessageIndex >= messagesList.Count) return;
        MessageDto msg = messagesList[selectedMessageIndex];
        if (msg.IsDeleted) return;

        UniClipboard.SetText(StickerMessageRules.Preview(msg.TypeId, msg.Sticker, msg.Body));
        PopupManager.Instance.ShowSuccessToast("پیام کپی شد!", 2f);
        HideActionPanel();
    }

    /// <summary>
    /// Hides the panel before awaiting, then shows a success or error toast based on the API's
    /// boolean result.
    /// </summary>
    private async void ReportSelectedMessage()
    {
        if (selectedMessageIndex < 0 || selectedMessageIndex >= messagesList.Count) return;
        MessageDto msg = messagesList[selectedMessageIndex];
        if (msg.IsDeleted) return;

        HideActionPanel();

        SocialFeaturesApi api = new SocialFeaturesApi(SelvoroManager.instance);
        bool success = await api.ReportMessage(conversationId, msg.Id);
        if (success)
        {
            PopupManager.Instance.ShowSuccessToast("گزارش شما ثبت شد.", 2f);
        }
        else
        {
            PopupManager.Instance.ShowErrorToast("ثبت گزارش ناموفق بود.", 3f);
        }
    }
}
