/*
 * Talks to a chat web API through Unity coroutines: it sends user messages, creates a chat that
 * carries the user's profile, and fetches chat history by count or from a date. The chat and user
 * IDs live in userId and chatId. They are filled either from saved local data by GoftinoInitialize
 * or by a successful GetUserData, which also stores them and writes them to file. Every request
 * carries a JSON content type and the key header from GoftinoUrlData. Each coroutine ends by
 * calling its optional callback with a success flag, a status text and the parsed response, which
 * is null on transport failure.
 */
using System.Text;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System;

public class GoftinoNetwork : MonoBehaviour
{
    public static GoftinoNetwork Instance { get;private set; }
    /// <summary>
    /// The first instance to run Start keeps Instance, and any later copy destroys its GameObject.
    /// Instance stays null until some Start has run.
    /// </summary>
    void Start() {
        if (Instance == null) {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Source of the endpoint strings and the key header value for every request below.
    /// </summary>
    GoftinoUrlData goftinodata = new GoftinoUrlData();

    public string userId = "";
    public string chatId = "";

    /// <summary>
    /// Loads the saved IDs into the fields. SelvoroManager.Instance, its userData and localData
    /// must already exist, or this throws NullReferenceException.
    /// </summary>
    public void GoftinoInitialize()
    {
        userId = SelvoroManager.Instance.userData.localData.goftinodata.userId;
        chatId = SelvoroManager.Instance.userData.localData.goftinodata.chatId;
    }
    /// <summary>
    /// Posts chat_id and message as JSON. chatId must be set first, or the request goes out with an
    /// empty chat_id.
    /// </summary>
    public IEnumerator SendMessage(string message, Action<bool, string, GetMessageResponse> onComplete = null)
    {
        bool success = false;
        string returnMessage = "null";
        GetMessageResponse messageResponse = null;

        send_message_from_user messagedata = new send_message_from_user();
        messagedata.chat_id = chatId;
        messagedata.message = message;
        string jsonData = Serializer.Serialize(messagedata);

        using (UnityWebRequest request = new UnityWebRequest(goftinodata.url_send_message_from_user, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);

            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            // Suspends the coroutine until the request finishes or fails at the transport level.
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                returnMessage = ("Message Sent: " + request.downloadHandler.text);

                messageResponse = Serializer.Deserialize<GetMessageResponse>(request.downloadHandler.text);
                // A Success result alone is not enough here. The body must parse and carry data,
                // otherwise success is false and the callback may get a null or data-less
                // response.
                success = messageResponse != null && messageResponse.data != null;

                // Builds a local record of the sent message, stamped with local time and sender
                // "user" with id "0". message_id is filled only when the response had data.
                GMessage gmessage = new GMessage();
                DateTime timedata = DateTime.UtcNow;
                timedata = timedata.ToLocalTime();
                gmessage.date = timedata.ToString();
                gmessage.content = message;
                gmessage.sender = new Sender() { from = "user", id = "0" };
                if (success)
                    gmessage.message_id = messageResponse.data.message_id;
                gmessage.is_seen = false;
            }
            else
            {
                success = false;
                returnMessage = ("Send Message Error: " + request.error);
            }
                
            // Runs inside the using block, so the request is still alive while the callback reads
            // the response.
            onComplete?.Invoke(success,returnMessage, messageResponse);
        }
    }

    /// <summary>
    /// Creates a chat whose first message is the user's profile text. On a parsed response with
    /// data, it saves the returned IDs and adopts them.
    /// </summary>
    public IEnumerator GetUserData(Action<bool, string, Server_create_chat_Response> onComplete = null)
    {
        bool success = false;
        string returnmessage = "null";
        Server_create_chat_Response serverResponse = null;

        create_chat targetdata = new create_chat();
        // The profile values go in bracketed, one per line, under a "[Selvoro]" header line.
        targetdata.user_message = "[Selvoro]\n" + $"UserName:[{SelvoroManager.Instance.userData.user.Name}]\nUserId:[{SelvoroManager.Instance.userData.user.Id}]\nPhoneNumber:[{SelvoroManager.Instance.userData.user.PhoneNumber}]\nEmail:[{SelvoroManager.Instance.userData.user.Email}]";
        // Unlike the other methods, this body is built with JsonUtility, which writes the public
        // serializable fields of create_chat.
        string jsonData = JsonUtility.ToJson(targetdata);

        UnityWebRequest request = new UnityWebRequest(goftinodata.url_CreateChat, "POST");

        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);

        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            returnmessage = ("Message Sent: " + request.downloadHandler.text);
            serverResponse = Serializer.Deserialize<Server_create_chat_Response>(request.downloadHandler.text);
            success = serverResponse != null && serverResponse.data != null;

            if (success)
            {
                // A new GoftinoData object replaces the old one, so both IDs always come from the
                // same response.
                SelvoroManager.Instance.userData.localData.goftinodata = new LocalData.GoftinoData()
                {
                    userId = serverResponse.data.user_id,
                    chatId = serverResponse.data.chat_id
                };

                // Written to file before the fields are set, so GoftinoInitialize on a later run
                // can restore the same chat.
                SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);

                userId = SelvoroManager.Instance.userData.localData.goftinodata.userId;
                chatId = SelvoroManager.Instance.userData.localData.goftinodata.chatId;
            }
          
        }
        else
        {
            returnmessage = ("Send Message Error: " + request.error);
            success = false;
        }

        onComplete?.Invoke(success,returnmessage,serverResponse);
    }

    /// <summary>
    /// GETs the latest messages of chatId, with numbers passed as the limit.
    /// </summary>
    public IEnumerator GetAllMessages(int numbers, Action<bool, string, GetChatsDataResponse> onComplete = null)
    {
        bool success = false;
        string returnmessage = "null";
        GetChatsDataResponse serverResponse = null;
        Get_Chats_data chatdata = new Get_Chats_data();
        chatdata.chat_id = chatId;
        chatdata.limit = numbers.ToString();
        // The parameters go in the query string; for example, numbers = 20 gives
        // "...?chat_id=<chatId>&limit=20".
        string fakeurl = goftinodata.url_getchats + "?chat_id=" + chatdata.chat_id + "&limit=" + chatdata.limit;
        UnityWebRequest request = new UnityWebRequest(fakeurl, "GET");

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);
        request.downloadHandler = new DownloadHandlerBuffer();

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // Here success means only that the transport succeeded. The parsed response may still
            // be null, unlike in SendMessage.
            success = true;
            returnmessage = ("Message Sent: " + request.downloadHandler.text);

            serverResponse = Serializer.Deserialize<GetChatsDataResponse>(request.downloadHandler.text);
        }
        else
        {
            success = false;
            returnmessage = ("Send Message Error: " + request.error);
        }
        onComplete?.Invoke(success,returnmessage, serverResponse);
    }
    /// <summary>
    /// GETs the messages of chatId from a given date. Success again reflects only the transport
    /// result.
    /// </summary>
    public IEnumerator UpdateMessages(string requestByDate = "", Action<bool, string, GetChatsDataResponse> onComplete = null)
    {
        bool success = false;
        string returnmessage = "null";
        GetChatsDataResponse serverResponse = null;
        string getdate = "";

        // With the default empty date, the query ends in an empty "from_date=".
        if (requestByDate != "")
        {
            getdate = requestByDate;
        }

        string fakeurl = goftinodata.url_getchats + "?chat_id=" + chatId + "&from_date=" + getdate;

        UnityWebRequest request = new UnityWebRequest(fakeurl, "GET");
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("goftino-key", goftinodata.goftinoToken);  
        request.downloadHandler = new DownloadHandlerBuffer();

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            success = true;
            returnmessage = ("Message Sent: " + request.downloadHandler.text);

            serverResponse = Serializer.Deserialize<GetChatsDataResponse>(request.downloadHandler.text);

        }
        else
        {
            success = false;
            returnmessage = ("Send Message Error: " + request.error);
        }
        onComplete?.Invoke(success,returnmessage, serverResponse);
    }
}
/// <summary>
/// Read-only endpoint addresses and the value sent in the "goftino-key" header.
/// </summary>
public class GoftinoUrlData
{
    public readonly string goftinoToken = "YOUR_GOFTINO_KEY";
    public readonly string url_getchats = "https://api.goftino.com/v1/chat_data";

    public readonly string url_CreateChat = "https://api.goftino.com/v1/create_chat";

    public readonly string url_getdata = "https://api.goftino.com/v1/chats";

    public readonly string url_send_message_from_user = "https://api.goftino.com/v1/send_message_from_user";
}
