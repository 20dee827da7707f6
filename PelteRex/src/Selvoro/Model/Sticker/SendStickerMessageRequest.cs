/*
 * Request body for sending a sticker message: type id, optional sticker id, body text and reply
 * target.
 */
using System;

namespace Selvoro.Model.Sticker
{
    [Serializable]
    public class SendStickerMessageRequest
    {
        /// <summary>Selvoro.MessageTypes.Sticker (3).</summary>
        public int typeId;
        public int? stickerId;
        public string body;
        public long? replyToMessageId;
    }
}
