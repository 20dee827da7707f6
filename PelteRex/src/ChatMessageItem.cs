/*
 * Fills a table cell with one chat message: the text comes from StickerMessageRules.Preview, and
 * the sent time is shown as local HH:mm, or as the raw SentAt string when it cannot be parsed.
 */
using System;
using Selvoro.Model.Social;
using RTLTMPro;
using UIKit;
using UnityEngine;

public class ChatMessageItem : UITableViewCell
{
    public RTLTextMeshPro messageText;
    public RTLTextMeshPro timeText;

    public MessageDto message;
    
    public void Setup( MessageDto data)
    {
        
        messageText.text = StickerMessageRules.Preview(data.TypeId, data.Sticker, data.Body);
        message = data;
        // A null or empty SentAt leaves timeText holding whatever it showed before.
        if (!string.IsNullOrEmpty(data.SentAt))
        {
            try
            {
                DateTime date =  DateTime.Parse(data.SentAt);
                date = date.ToLocalTime();
                timeText.text = date.ToString("HH:mm");
            }
            catch
            {
                timeText.text = data.SentAt;
            }
        }

    }
}
