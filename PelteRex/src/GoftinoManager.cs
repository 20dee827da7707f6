/*
 * Runs a support chat against a remote chat service and feeds the results into the chat UI. On
 * enable it either registers the logged-in user and shows a local greeting, or, when stored user
 * and chat ids exist, loads recent history and starts polling every 15 seconds. Network calls go
 * through GoftinoNetwork coroutines whose callbacks pass messages to CreateMessages.
 * CreateMessages filters and deduplicates them by message_id against Messagedata, then
 * CreateMessage converts each date to Persian-calendar parts for ChatScene. messageCount and
 * Messagedata are the shared state that decide whether a reply holds anything new.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UIKit.Samples;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
public class GoftinoManager : MonoBehaviour
{
    /// <summary>
    /// Its contents replace the scroller's Messages list at the end of every CreateMessages call.
    /// </summary>
    public List<GoftinoMessage> Messages = new List<GoftinoMessage>();
    /// <summary>
    /// Holds every message passed to CreateMessage, in call order. CreateMessages looks up
    /// message_id here to skip duplicates, and the polling loop uses the last entry's date as its
    /// from_date.
    /// </summary>
    public List<GMessage> Messagedata = new List<GMessage>();
    public ChatScene chatscene;
    public GoftinoScroller goftinoScroller;
    public Scrollbar scrollbar;
    public InputField user_messege;
    public Button send_btn;
    public RectTransform MessageLayer;
    public GameObject Message;
    /// <summary>
    /// Set once the local greeting has been shown, so OnEnable and CreateMessages add it at most
    /// once per component.
    /// </summary>
    public bool FirstOperatorMessage = false;
    public GoftinoUrlData goftinodata = new GoftinoUrlData();
    /// <summary>
    /// When true, OnEnable no longer calls GetClientData. Only the local GetUserData coroutine sets
    /// it.
    /// </summary>
    bool SendUserDataToGoftino = false;
    public string userId = "";
    public string chatId = "";

    /// <summary>
    /// Counts the messages already accounted for. A full-history reply is only rendered when it
    /// holds more messages than this, and each message sent from this side adds one.
    /// </summary>
    int messageCount = 0;
    /// <summary>
    /// When true, OnEnable shows a loading popup before the stored-id history fetch; GetAllMessages
    /// or GetChats hide it on success.
    /// </summary>
    public bool IsUseForChatSystem = false;
    void OnEnable()
    {
        // A missing record or an empty user or chat id counts as "not registered yet".
        if (SelvoroManager.Instance.userData.localData.goftinodata == null || SelvoroManager.Instance.userData.localData.goftinodata.userId == "" || SelvoroManager.Instance.userData.localData.goftinodata.chatId == "")
        {
            // Registration needs a logged-in user with a non-zero Id; otherwise nothing happens on
            // this path.
            if (SelvoroManager.Instance.userData.user != null && SelvoroManager.Instance.userData.user.Id != 0)
            {
                if (!SendUserDataToGoftino)
                {
                    GetClientData();
                }
                SelvoroLog.Log(">>>   userID Or chatID value was null   <<<");
                //دستی پیام
                if (!FirstOperatorMessage)
                {
                    FirstOperatorMessage = true;
                    // The greeting is built only on the client and has no message_id or date, so
                    // CreateMessage stamps it with the fixed fallback date.
                    CreateMessage(new GMessage
                    {
                        sender = new Sender
                        {
                            from = "operator"
                        },
                        content = "سلام چه کمکی از دستم بر میاد؟",
                    });
                }
            }
        }
        else
        {
            SelvoroLog.Log(">>>   userID and chatID Have a value   <<<");
            if (IsUseForChatSystem)
            {
                PopupManager.Instance.ShowLoading("در حال دریافت پیام ها ...", true, () =>
                {
                    PopupManager.Instance.HideLoading();
                });
            }
            // The history fetch and the polling loop start together. The loop's first request goes
            // out only after its 15-second wait.
            GetAllMessages(50);
            StartCoroutine(UpdateMessages(15f));
        }
    }
    [Header("Music")]    
    public AudioSource audiosource;
    public AudioClip Sound_Send;
    public AudioClip Sound_CreateMessage;
    #region  ChatSystem 
    /// <summary>
    /// An empty argument means "read the input field", and only that path plays the send sound. If
    /// the text is still empty after that, the user is shown a toast and nothing is sent.
    /// </summary>
    public void SendMessageToGoftino(string userMessage = "")
    {
        if (userMessage == "")
        {
            PlaySong(Sound_Send);
            userMessage = user_messege.text;
        }

        if (userMessage != "")
        {
            SendUserMessage(userMessage);
            return;
        }
        else
        {
            PopupManager.Instance.ShowToast("متن پیام را وارد کنید", 2f);
        }
    }
    /// <summary>
    /// On success the server reply is not read here. History is fetched and polling starts just as
    /// on the stored-id path in OnEnable.
    /// </summary>
    public void GetClientData()
    {
        StartCoroutine(GoftinoNetwork.Instance.GetUserData(delegate (bool isSuccess, string report, Server_create_chat_Response Server_create_chat_Response)
       {
           SelvoroLog.LogColor(report, Color.blueViolet);
           if (isSuccess)
           {
               GetAllMessages();
               StartCoroutine(UpdateMessages(15f));
           }
       }));
    }
    /// <summary>
    /// The input field is cleared only after the server accepts the message. The local copy then
    /// takes the server's message_id, so a later poll returning the same message is skipped as a
    /// duplicate.
    /// </summary>
    public void SendUserMessage(string userMessage = "")
    {
        StartCoroutine(GoftinoNetwork.Instance.SendMessage(userMessage,
        delegate (bool isSuccess, string report, GetMessageResponse getMessageResponse)
        {
            SelvoroLog.LogColor(report, Color.blueViolet);
            if (isSuccess)
            {
                var message = new GMessage()
                {
                    date = DateTime.UtcNow.ToLocalTime().ToString(),
                    content = userMessage,
                    sender = new Sender { from = "user", id = "0" },
                    message_id = getMessageResponse.data.message_id,
                    is_seen = false
                };
                if (user_messege != null) user_messege.text = "";
                CreateMessage(message, true);

                messageCount++;
                PlaySong(Sound_CreateMessage);
            }
        }));
    }
    /// <summary>
    /// Example: with messageCount at 3, a reply of 3 messages is ignored. A reply of 5 renders any
    /// of the 5 not yet in Messagedata and sets messageCount to 5. The loading popup is hidden on
    /// any successful reply.
    /// </summary>
    public void GetAllMessages(int number = 50)
    {
        StartCoroutine(GoftinoNetwork.Instance.GetAllMessages(number, delegate (bool isSuccess, string report, GetChatsDataResponse getMessages)
        {
            SelvoroLog.LogColor(report, Color.blueViolet);
            if (isSuccess)
            {
                PopupManager.Instance.HideLoading();
                if (getMessages.data.messages.Length > messageCount)
                {
                    if (goftinoScroller != null)
                    {
                        CreateMessages(getMessages.data.messages);
                    }
                    messageCount = getMessages.data.messages.Length;
                }
            }
        }));
    }
    /// <summary>
    /// Loops while the component stays enabled. After each wait it fires a request and moves on
    /// without waiting for the reply, so a slow reply can arrive after the next wait has begun.
    /// </summary>
    IEnumerator UpdateMessages(float WaittingTime = 15f)
    {
        while (this.enabled)
        {
            yield return new WaitForSeconds(WaittingTime);
            string LastDatetimeMessage = "";
            if (Messagedata.Count > 0)
            {
                // Messages are asked for from the date of the last known message. With no messages
                // yet, an empty from_date is sent.
                LastDatetimeMessage = Setfrom_dateForSendToGoftino(Messagedata.Last().date);
            }
            StartCoroutine(GoftinoNetwork.Instance.UpdateMessages(LastDatetimeMessage, delegate (bool isSuccess, string report, GetChatsDataResponse getChatsDataResponse)
            {
                SelvoroLog.LogColor(report, Color.blueViolet);
                // Any non-empty reply goes to CreateMessages, which still drops messages already
                // in Messagedata.
                if (isSuccess && getChatsDataResponse.data.messages.Length != 0)
                {
                    SelvoroLog.Log("You have some Messages: " + getChatsDataResponse.data.messages.Length.ToString());
                    if (goftinoScroller != null)
                    {
                        CreateMessages(getChatsDataResponse.data.messages);
                    }
                }
            }));
            SelvoroLog.Log("Update Request Sended !");
        }
    }
    #region  each seperate Coroutines  
    /// <summary>
    /// Registers the user by posting their name, id, phone and email as the first chat message. The
    /// text starts with the "[Selvoro]" tag, which CreateMessages uses to hide that message from
    /// the chat.
    /// </summary>
    IEnumerator GetUserData()
    {
        SendUserDataToGoftino = true;
        var datareq = new create_chat
        {
            user_message = "[Selvoro]" + '\n' +
            $"UserName:[{SelvoroManager.Instance.userData.user.Name}]" + '\n' +
            $"UserId:[{SelvoroManager.Instance.userData.user.Id}]" + '\n' +
            $"PhoneNumber:[{SelvoroManager.Instance.userData.user.PhoneNumber}]" + '\n' +
            $"Email:[{SelvoroManager.Instance.userData.user.Email}]"
        };

        string jsonPayload = JsonUtility.ToJson(datareq);

        UnityWebRequest request = new UnityWebRequest(goftinodata.url_CreateChat, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPayload);
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        // Send the request
        yield return request.SendWebRequest();

        // Check for errors
        if (request.result != UnityWebRequest.Result.Success)
        {
            SelvoroLog.Error("Send Message Error: " + request.error);
        }
        else
        {
            // Success! Handle the response
            SelvoroLog.Log("Support chat response received.");
            var response = Serializer.Deserialize<Server_create_chat_Response>(request.downloadHandler.text);
            // The returned ids are saved to the local data file before GetChats runs, because
            // GetChats builds its query from chatId and later enables read them from the stored
            // data.
            SelvoroManager.Instance.userData.localData.goftinodata = new LocalData.GoftinoData { userId = response.data.user_id, chatId = response.data.chat_id };
            userId = SelvoroManager.Instance.userData.localData.goftinodata.userId;
            chatId = SelvoroManager.Instance.userData.localData.goftinodata.chatId;
            SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
            StartCoroutine(GetChats());
        }
    }
    /// <summary>
    /// Fetches up to numbers messages for chatId after a short delay. The loading popup is hidden
    /// whether the request succeeds or fails.
    /// </summary>
    IEnumerator GetChats(int numbers = 50, float WaittingTime = 0.2f)
    {
        yield return new WaitForSeconds(WaittingTime);
        var dataReq = new Get_Chats_data
        {
            chat_id = chatId,
            limit = numbers.ToString()
        };
        string urlWithQuery = goftinodata.url_getchats + $"?chat_id={dataReq.chat_id}&limit={dataReq.limit}";
        UnityWebRequest request = new UnityWebRequest(urlWithQuery, "GET");
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);
        request.downloadHandler = new DownloadHandlerBuffer();

        // Send the request
        yield return request.SendWebRequest();

        // Check for errors
        if (request.result == UnityWebRequest.Result.Success)
        {
            // Success! Handle the response
            SelvoroLog.Log("Support chat response received.");
            var response = Serializer.Deserialize<GetChatsDataResponse>(request.downloadHandler.text);
            if (response.data.messages.Length > messageCount)
            {
                if (goftinoScroller != null)
                {
                    CreateMessages(response.data.messages);
                }
                messageCount = response.data.messages.Length;
            }
        }
        else
        {
            SelvoroLog.Error("Send Message Error: " + request.error);
        }
        PopupManager.Instance.HideLoading();
    }
    /// <summary>
    /// A one-shot version of the polling step. It requests the messages after the last known
    /// message's date and passes any that arrive to CreateMessages.
    /// </summary>
    IEnumerator UpdateChat(float WaittingTime = 15f)
    {
        yield return new WaitForSeconds(WaittingTime);
        string LastDatetimeMessage = "";
        if (Messagedata.Count > 0)
        {
            LastDatetimeMessage = Setfrom_dateForSendToGoftino(Messagedata.Last().date);
        }
        //From Where You Want To Update Chats
        string urlWithQuery = goftinodata.url_getchats + $"?chat_id={chatId}&from_date={LastDatetimeMessage}";
        UnityWebRequest request = new UnityWebRequest(urlWithQuery, "GET");
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);
        request.downloadHandler = new DownloadHandlerBuffer();
        // Send the request
        yield return request.SendWebRequest();

        // Check for errors
        if (request.result == UnityWebRequest.Result.Success)
        {
            // Success! Handle the response
            SelvoroLog.Log("Support chat response received.");
            var response = Serializer.Deserialize<GetChatsDataResponse>(request.downloadHandler.text);
            if (response.data.messages.Length != 0)
            {
                SelvoroLog.Log("You have some Messages: " + response.data.messages.Length.ToString());
                if (goftinoScroller != null)
                {
                    CreateMessages(response.data.messages);
                }
            }
        }
        else
        {
            SelvoroLog.Error("Send Message Error: " + request.error);
        }
    }
    /// <summary>
    /// Sends a message directly rather than through GoftinoNetwork. Unlike SendUserMessage, it
    /// clears the input field before the request, so the typed text is gone even if the send fails.
    /// </summary>
    IEnumerator SendMessageCoroutine(string message)
    {
        var send_message_from_user = new send_message_from_user
        {
            chat_id = chatId,
            message = message
        };
        if (user_messege != null) user_messege.text = "";
        string jsonPayload = Serializer.Serialize(send_message_from_user);

        UnityWebRequest request = new UnityWebRequest(goftinodata.url_send_message_from_user, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPayload);
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        // Send the request
        yield return request.SendWebRequest();

        // Check for errors
        if (request.result != UnityWebRequest.Result.Success)
        {
            SelvoroLog.Error("Send Message Error: " + request.error);
        }
        else
        {
            // Success! Handle the response
            SelvoroLog.Log("Support chat response received.");
            var response = Serializer.Deserialize<GetMessageResponse>(request.downloadHandler.text);
            var message_data = new GMessage()
            {
                date = DateTime.UtcNow.ToLocalTime().ToString(),
                content = send_message_from_user.message,
                sender = new Sender { from = "user", id = "0" },
                message_id = response.data.message_id,
                is_seen = false
            };
            CreateMessage(message_data, true);
            messageCount++;
            PlaySong(Sound_CreateMessage);


        }
    }
    #endregion

    /// <summary>
    /// Adds the message to Messagedata before rendering, so a later CreateMessages call skips its
    /// message_id. The UseForClient argument is always replaced: operator messages get false and
    /// sender id 0, all others get true and the logged-in user's Id.
    /// </summary>
    public void CreateMessage(GMessage MessageData, bool UseForClient = false)
    {
        SelvoroLog.Log("CreateMessage");
        Messagedata.Add(MessageData);
        int sender_id;
        if (MessageData.sender.from == "operator")
        {
            UseForClient = false;
            sender_id = 0;
        }
        else
        {
            sender_id = SelvoroManager.Instance.userData.user.Id;
            UseForClient = true;
        }
        DateTime messageTime;
        // Messages without a date, such as the local greeting, get a fixed fallback date, which is
        // converted like any other date.
        if (MessageData.date != null)
        {
            messageTime = DateTime.Parse(MessageData.date);
        }
        else
        {
            //1621/03/21
            messageTime = new DateTime(1621, 3, 21, 0, 0, 0);
        }
        List<int> dateList = ConvertDateTimeTo_Shamsi(messageTime);
        if (chatscene != null)
        {
            // Passes the six date parts in order: Persian year, month and day, then hour, minute
            // and second.
            chatscene.Goftino_OnClickSend(MessageData.content, UseForClient, true, sender_id, "", dateList[0], dateList[1], dateList[2], dateList[3], dateList[4], dateList[5]);
        }
    }
    /// <summary>
    /// Adds the greeting first if it has not been shown, so it sits above the server messages, then
    /// walks the array from its last index down to 0. A message is only created when its index is
    /// no greater than the scroller's poolSize, its content lacks the "[Selvoro]" registration tag,
    /// and its message_id is not already in Messagedata.
    /// </summary>
    public void CreateMessages(GMessage[] GmessageList)
    {
        bool HaveNewMessage = false;
        // If the greeting has not been shown yet, it is inserted first so it sits above the server
        // history; its message_id "selvoro" cannot collide with a server id here.
        if (!FirstOperatorMessage)
        {
            var patientComment = new GMessage
            {
                sender = new Sender
                {
                    from = "operator"
                },
                content = "سلام چه کمکی از دستم بر میاد؟",
                message_id = "selvoro"
            };
            CreateMessage(patientComment);
            // The greeting is also recorded in the scroller's messagesdata; server messages are
            // not added there on this path.
            goftinoScroller.messagesdata.Add(patientComment);
            FirstOperatorMessage = true;
            HaveNewMessage = true;
        }
        for (int i = GmessageList.Length - 1; i >= 0; i--)
        {
            if (i <= goftinoScroller.poolSize)
            {
                if (!GmessageList[i].content.Contains("[Selvoro]"))
                {
                    var message = Messagedata.Find(g => g.message_id == GmessageList[i].message_id);
                    if (message == null)
                    {
                        CreateMessage(GmessageList[i]);
                        HaveNewMessage = true;
                    }
                }
            }
        }
        if (HaveNewMessage)
        {
            PlaySong(Sound_CreateMessage);

        }
        // Resets the scrollbar after every call, even when nothing new was added.
        scrollbar.value = 0;
        goftinoScroller.Messages.Clear();
        goftinoScroller.Messages.AddRange(Messages);
    }
    /// <summary>
    /// Returns six numbers: the Persian-calendar year, month and day from PersianCalendar, then the
    /// hour, minute and second taken straight from the DateTime, since the time of day is the same
    /// in both calendars.
    /// </summary>
    List<int> ConvertDateTimeTo_Shamsi(DateTime miladiDate)
    {
        PersianCalendar persianCalendar = new PersianCalendar();
        int persianYear = persianCalendar.GetYear(miladiDate);
        int persianMonth = persianCalendar.GetMonth(miladiDate);
        int persianDay = persianCalendar.GetDayOfMonth(miladiDate);
        SelvoroLog.Log($"{persianYear}/{persianMonth}/{persianDay}");
        List<int> datelist = new List<int>();
        datelist.Add(persianYear);
        datelist.Add(persianMonth);
        datelist.Add(persianDay);
        datelist.Add(miladiDate.Hour);
        datelist.Add(miladiDate.Minute);
        datelist.Add(miladiDate.Second);
        return datelist;
    }
    /// <summary>
    /// Builds the from_date text from Persian-calendar parts without zero padding. For example,
    /// year 1403, month 1, day 5 at 09:07:03 gives "1403-1-5T9:7:3". A null input returns the fixed
    /// "0-0-0T00:00:00".
    /// </summary>
    string Setfrom_dateForSendToGoftino(string messageTime)
    {
        DateTime ShamsiDT;
        List<int> datelist = new List<int>();
        string MessageDatetime = "0-0-0T00:00:00";
        if (messageTime != null)
        {
            ShamsiDT = DateTime.Parse(messageTime);
            datelist = ConvertDateTimeTo_Shamsi(ShamsiDT);
            MessageDatetime = datelist[0].ToString() + "-" + datelist[1].ToString() + "-" + datelist[2].ToString() + "T" + datelist[3].ToString() + ":" + datelist[4].ToString() + ":" + datelist[5].ToString();
        }
        return MessageDatetime;
    }
    #endregion

    /// <summary>
    /// Uses the shared SoundManager when one exists and falls back to this component's AudioSource
    /// otherwise.
    /// </summary>
    void PlaySong(AudioClip clip)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Play(clip);
        }
        else
        {
            audiosource.PlayOneShot(clip);
        }
    }
}
/// <summary>
/// The JSON request body sent to create a chat. It holds the single user_message text built in
/// GetUserData.
/// </summary>
[Serializable]
public class create_chat
{
    public string user_message;
}

/// <summary>
/// The create-chat reply. GetUserData keeps data.user_id and data.chat_id as the user's stored ids.
/// </summary>
[Serializable]
public class Server_create_chat_Response
{
    public string status;
    public ResponseData data;

}
[Serializable]
public class ResponseData
{
    public string chat_id;
    public string user_id;


}
/// <summary>
/// The request body for a message sent from the user; chat_id must be the chatId stored at
/// registration.
/// </summary>
[Serializable]
public class send_message_from_user
{
    public string chat_id;
    public string message;
}

/// <summary>
/// Query values for fetching a chat. GetChats fills chat_id and limit and then copies them into the
/// URL by hand.
/// </summary>
[Serializable]
public class Get_Chats_data
{
    [JetBrains.Annotations.CanBeNull]
    public string chat_id;
    [JetBrains.Annotations.CanBeNull]
    public string from_date;
    [JetBrains.Annotations.CanBeNull]
    public string limit;
}



/// <summary>
/// The reply to a history or update fetch. Only data.messages is read in this code.
/// </summary>
[Serializable]
public class GetChatsDataResponse
{
    public string status;
    public DataResponse data;
}
[Serializable]
public class DataResponse
{
    public GMessage[] messages;
    public int messages_count;
    public string chat_status;
    public string[] current_owner;
    public string user_id;
    public string[] all_operators;
}


/// <summary>
/// One chat message as sent by the server or built on the client. message_id is the key used for
/// deduplication, and a sender.from of "operator" marks operator messages.
/// </summary>
[Serializable]
public class GMessage
{
    [JetBrains.Annotations.CanBeNull]
    public string message_id;
    [JetBrains.Annotations.CanBeNull]
    public Sender sender;
    [JetBrains.Annotations.CanBeNull]
    public string date;
    [JetBrains.Annotations.CanBeNull]
    public string content;
    [JetBrains.Annotations.CanBeNull]
    public string type;
    [JetBrains.Annotations.CanBeNull]
    public bool is_seen;
}
[Serializable]
public class Sender
{
    public string from;
    public string id;
}

/// <summary>
/// The reply to sending a message. Only data.message_id is read, to key the locally created copy.
/// </summary>
[Serializable]
public class GetMessageResponse
{
    public string status;
    public GMessage data;
}
