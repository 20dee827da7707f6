using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A support ticket's row in the list, and the header of the reply panel: subject, text and date.
/// Tapping it selects the ticket (uiManager.ticketMessage) and opens the reply panel.
/// </summary>
public class TicketPrefab : MonoBehaviour
{
    public MessageTicket messageTicket;
    public UiManager uiManager;
    public Text txtSubject;
    public Text txtMessage;
    public Text txtDate;
    public Button button;

    private void Awake()
    {
        if (button != null) button.onClick.AddListener(OpenReplies);
    }

    public void SetData(MessageTicket ticket)
    {
        messageTicket = ticket;
        if (ticket == null) return;
        txtSubject.text = ticket.Subject;
        txtMessage.text = ticket.Text;
        txtDate.text = ticket.RegisterDate.ToString("yyyy/MM/dd HH:mm");
    }

    private void OpenReplies()
    {
        if (messageTicket == null || uiManager == null) return;
        uiManager.ticketMessage = messageTicket;
        PanelTicketReply replyPanel = FindFirstObjectByType<PanelTicketReply>(FindObjectsInactive.Include);
        if (replyPanel != null) replyPanel.gameObject.SetActive(true);
    }
}
