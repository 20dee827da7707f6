/*
 * Shows a short, scaled-in banner for each chat message sent by someone else, while this object is
 * active in the hierarchy. At most two banners are kept. The newest gets FirstNotifColor, the
 * older one gets SecondNotifColor, and a third banner destroys the oldest.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIKit.Samples;

public class GamesChatNotification : MonoBehaviour
{
    public Color FirstNotifColor;
    public Color SecondNotifColor;
    public RectTransform rectTransform;
    public List<ChatInAllGames> Notifs = new List<ChatInAllGames>();
    public ChatInAllGames MessagePrefab;
    public float LifeTime = 5;
    public void CreateNotif(Message message)
    {

        // Nothing is shown while this object is inactive in the hierarchy, and the local user's
        // own messages never get a banner.
        if (gameObject.activeInHierarchy)
        {
            if (SelvoroManager.Instance.userData.user.Id != message.SenderId)
            {
                ChatInAllGames newNotif = Instantiate(MessagePrefab, rectTransform);

                newNotif.rectTransform.localScale = Vector3.zero;
                newNotif.rectTransform.DOScale(Vector3.one, 1).SetEase(DG.Tweening.Ease.OutBack);
                // Looks up the sender's name in the active room's entries and uses an empty string
                // when no entry matches.
                newNotif.userName.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.user.Id == message.SenderId)?.user.Name ?? "";
                string userName = "";
                // Only the first 4 characters of the name are used; for example, "Alexander"
                // becomes "Alex".
                if (newNotif.userName.text.Length > 4)
                {
                    userName = newNotif.userName.text.Substring(0, 4);
                }
                else
                {
                    userName = newNotif.userName.text;
                }

                string messageText = StickerMessageRules.Preview(message.TypeId, message.Sticker, message.Body);
                string txt = userName + " : " + messageText;

                // Text longer than 34 characters is cut to 27 characters plus "...", giving 30
                // characters; a 40-character line becomes 30.
                if (txt.Length > 34)
                {
                    txt = txt.Substring(0, 27) + "...";

                }

                newNotif.body.text = txt;
                Notifs.Add(newNotif);
                // The oldest banner is destroyed if it still exists and is always removed from the
                // list, so the list never holds more than two entries.
                if (Notifs.Count > 2)
                {
                    if (Notifs[0] != null)
                        Destroy(Notifs[0].gameObject);
                    Notifs.Remove(Notifs[0]);

                }

                SetNotifsAlfa();
            }
        }
    }

    /// <summary>
    /// With two banners, index 1 (the newest) gets FirstNotifColor and index 0 gets
    /// SecondNotifColor; a single banner keeps its prefab color.
    /// </summary>
    void SetNotifsAlfa()
    {

        if (Notifs.Count > 1)
        {


            if (Notifs[1] != null)
            {
                Notifs[1].message_background.color = FirstNotifColor;
            }

            if (Notifs[0] != null)
            {
                Notifs[0].message_background.color = SecondNotifColor;
            }

        }
    }
}
