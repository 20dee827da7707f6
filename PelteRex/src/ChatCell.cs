using System;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UIKit.Samples
{
    /// <summary>
    /// One chat bubble, for the one-to-one chat table and for the room and support chats: text or
    /// sticker, sender, Persian date, edited mark and the quoted reply strip. Sticker images load
    /// through the static loaders; a sticker with only an id first asks StickerUrlByIdLoader for
    /// its URL. When no image can be had, the body (a sticker's label) is shown instead.
    /// </summary>
    public class ChatCell : UITableViewCell
    {
        public static Func<string, Task<Sprite>> StickerSpriteLoader;
        public static Func<int, Task<string>> StickerUrlByIdLoader;

        public int userId;
        public long ConversationId;
        public long messageID;

        public RectTransform bubble;
        public Text messageText;
        public Text nameText;
        public Text dateText;
        public GameObject modifiedMark;
        public Image stickerImage;
        public ProfileImage profileImage;
        public Button bubbleButton;
        [Header("Reply strip")]
        public GameObject replyRoot;
        public Text replyNameText;
        public Text replyText;
        public Button replyButton;

        private long? replyToMessageId;

        public void UpdateData(bool isModified, string body, int fontSize, float width, float height,
            int senderId, string senderName, int year, int month, int day, int hour, int minute, int second,
            bool hasReply, string replyName, string replyBody, long? replyToId, long messageId, long conversationId,
            Sprite stickerSprite, string stickerUrl, string senderAvatar, long stickerId, bool isSticker, bool animate)
        {
            userId = senderId;
            messageID = messageId;
            ConversationId = conversationId;
            replyToMessageId = replyToId;

            if (bubble != null) bubble.sizeDelta = new Vector2(width, height);
            if (messageText != null)
            {
                messageText.fontSize = fontSize;
                messageText.text = body;
                messageText.gameObject.SetActive(!isSticker);
            }
            if (nameText != null) nameText.text = senderName;
            // A year of 0 means the message had no time.
            if (dateText != null)
                dateText.text = year > 0 ? $"{year:D4}/{month:D2}/{day:D2}  {hour:D2}:{minute:D2}" : "";
            if (modifiedMark != null) modifiedMark.SetActive(isModified);
            if (replyRoot != null) replyRoot.SetActive(hasReply);
            if (replyNameText != null) replyNameText.text = replyName;
            if (replyText != null) replyText.text = replyBody;
            if (profileImage != null)
                profileImage.SetImageByUser(new User { Id = senderId, Name = senderName, Avatar = senderAvatar });

            if (stickerImage != null)
            {
                stickerImage.sprite = stickerSprite;
                stickerImage.gameObject.SetActive(isSticker);
                if (isSticker && stickerSprite == null) LoadSticker(stickerUrl, stickerId, messageId, body);
            }

            if (animate)
            {
                transform.localScale = Vector3.one * 0.8f;
                transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
            }
        }

        private async void LoadSticker(string url, long stickerId, long messageId, string fallbackText)
        {
            Sprite sprite = null;
            try
            {
                if (string.IsNullOrWhiteSpace(url) && stickerId > 0 && stickerId <= int.MaxValue && StickerUrlByIdLoader != null)
                    url = await StickerUrlByIdLoader((int)stickerId);
                if (!string.IsNullOrWhiteSpace(url) && StickerSpriteLoader != null)
                    sprite = await StickerSpriteLoader(url);
            }
            catch (Exception ex)
            {
                SelvoroLog.Warning($"[ChatCell] Sticker {stickerId} failed: {ex.Message}");
            }
            // The cell may have been destroyed or reused for another message meanwhile.
            if (this == null || messageID != messageId) return;
            if (sprite != null)
            {
                stickerImage.sprite = sprite;
                stickerImage.preserveAspect = true;
            }
            else if (messageText != null && !string.IsNullOrEmpty(fallbackText))
            {
                messageText.gameObject.SetActive(true);
            }
        }

        /// <summary>Tapping the bubble reports this row's index and the bubble to anchor a menu on.</summary>
        public void BindClick(int index, Action<int, RectTransform> onClick)
        {
            if (bubbleButton == null) return;
            bubbleButton.onClick.RemoveAllListeners();
            bubbleButton.onClick.AddListener(() => onClick?.Invoke(index, bubble != null ? bubble : rectTransform));
        }

        /// <summary>Tapping the reply strip reports the quoted message's id.</summary>
        public void BindReplyClick(Action<long> onReplyClick)
        {
            if (replyButton == null) return;
            replyButton.onClick.RemoveAllListeners();
            replyButton.onClick.AddListener(() =>
            {
                if (replyToMessageId.HasValue) onReplyClick?.Invoke(replyToMessageId.Value);
            });
        }
    }
}
