using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reply in a ticket's thread: text and date, on the right for the player's own replies and
/// on the left, with the other background, for support's.
/// </summary>
public class ReplyTicketPrefab : MonoBehaviour
{
    public Text txtMessage;
    public Text txtDate;
    public Image background;
    public Sprite ownSprite;
    public Sprite otherSprite;
    public HorizontalLayoutGroup layout;

    public void SetData(ReplayTicket reply, bool isOther)
    {
        txtMessage.text = reply.Text;
        txtDate.text = reply.RegisterDate.ToString("yyyy/MM/dd HH:mm");
        background.sprite = isOther ? otherSprite : ownSprite;
        layout.childAlignment = isOther ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
    }
}
