using UnityEngine;
using UnityEngine.UI;

namespace UIKit.Samples
{
    /// <summary>
    /// A scrolling chat that only grows: each call appends a copy of the own or the other bubble
    /// prefab at the bottom of content. Used by the in-game room chat and the support chat. Text
    /// bubbles are sized like the one-to-one chat's: the text measured at 30pt on
    /// textSizeCalculator, capped at maxTextWidth, plus 70 wide and 10 high; stickers are 360
    /// square; the row adds 60 for the name and date.
    /// </summary>
    public class ChatScene : MonoBehaviour
    {
        public RectTransform content;
        public ChatCell myMessagePrefab;
        public ChatCell otherMessagePrefab;
        [SerializeField] Text textSizeCalculator;
        [SerializeField] float maxTextWidth = 600f;

        private const int FontSize = 30;
        private const float StickerSize = 360f;

        public void GamesChat_OnClickSend(string body, bool isMine, int senderId, string senderName,
            int year, int month, int day, int hour, int minute, int second, long messageId, long conversationId, string senderAvatar)
        {
            Append(isMine, body, senderId, senderName, year, month, day, hour, minute, second,
                messageId, conversationId, null, null, senderAvatar, 0, false, true);
        }

        /// <summary>label is shown in place of the sticker when its image cannot be loaded.</summary>
        public void GamesChat_OnClickSendSticker(bool isMine, long stickerId, Sprite sticker, string label, int senderId, string senderName,
            int year, int month, int day, int hour, int minute, int second, long messageId, long conversationId, string imageUrl, string senderAvatar)
        {
            Append(isMine, label, senderId, senderName, year, month, day, hour, minute, second,
                messageId, conversationId, sticker, imageUrl, senderAvatar, stickerId, true, true);
        }

        /// <summary>Support chat: the operator's messages come with sender id 0.</summary>
        public void Goftino_OnClickSend(string text, bool isMine, bool animate, int senderId, string senderName,
            int year, int month, int day, int hour, int minute, int second)
        {
            Append(isMine, text, senderId, senderName, year, month, day, hour, minute, second,
                0, 0, null, null, null, 0, false, animate);
        }

        private void Append(bool isMine, string body, int senderId, string senderName, int year, int month, int day,
            int hour, int minute, int second, long messageId, long conversationId, Sprite sticker, string stickerUrl,
            string senderAvatar, long stickerId, bool isSticker, bool animate)
        {
            ChatCell prefab = isMine ? myMessagePrefab : otherMessagePrefab;
            if (prefab == null || content == null) return;
            Vector2 size = isSticker ? new Vector2(StickerSize, StickerSize) : Measure(body);
            ChatCell cell = Instantiate(prefab, content, false);
            RectTransform row = cell.rectTransform;
            if (row != null) row.sizeDelta = new Vector2(row.sizeDelta.x, Mathf.Max(size.y + 60f, 80f));
            cell.UpdateData(false, body, FontSize, size.x, size.y, senderId, senderName,
                year, month, day, hour, minute, second, false, "", "", null, messageId, conversationId,
                sticker, stickerUrl, senderAvatar, stickerId, isSticker, animate);
        }

        private Vector2 Measure(string text)
        {
            if (textSizeCalculator == null) return new Vector2(maxTextWidth, FontSize + 10f);
            textSizeCalculator.fontSize = FontSize;
            Vector2 size = textSizeCalculator.rectTransform.sizeDelta;
            size.x = maxTextWidth;
            textSizeCalculator.rectTransform.sizeDelta = size;
            textSizeCalculator.text = text;
            return new Vector2(Mathf.Min(maxTextWidth, textSizeCalculator.preferredWidth) + 70f, textSizeCalculator.preferredHeight + 10f);
        }
    }
}
