/*
 * Provides a single report menu for chat messages. ShowPanel stores the chosen chat cell and opens
 * the menu at the message's position. ReportSelectedMessage hides the menu, sends the report for
 * that cell's conversation and message id, and shows a success or error toast.
 */
using UnityEngine;
using UIKit.Samples;

public class GamesChatReport : MonoBehaviour
{
    public ChatCell chatCell;
    public GameObject Parent;
    public RectTransform MenuPanel;
    public static GamesChatReport instance;

    void Awake()
    {
        // A second instance destroys its own GameObject, so the first one stays in the static
        // field.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            Parent.SetActive(false);
        }
    }

    public void ShowPanel(ChatCell chatCell, Vector3 messagePosition)
    {
        this.chatCell = chatCell;
        Parent.SetActive(true);
        MenuPanel.position = messagePosition;
    }

    /// <summary>
    /// The panel is hidden before the request is awaited, so it closes right away whatever the
    /// outcome; nothing happens when no cell was chosen.
    /// </summary>
    public async void ReportSelectedMessage()
    {
        if (chatCell != null)
        {
            var api = new SocialFeaturesApi(SelvoroManager.instance);
            Parent.SetActive(false);
            bool success = await api.ReportMessage(chatCell.ConversationId, chatCell.messageID);
            if (success)
            {
                PopupManager.Instance.ShowSuccessToast("گزارش شما ثبت شد.", 2);
            }
            else
            {
                PopupManager.Instance.ShowErrorToast("ثبت گزارش ناموفق بود.", 3);
            }
        }
    }
}
