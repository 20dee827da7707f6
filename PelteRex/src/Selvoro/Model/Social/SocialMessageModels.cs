/*
 * Message shapes for conversations and rooms: request bodies for sending and editing, the
 * MessageDto for each message, a list wrapper and a generic operation result. MessageDto nests the
 * full replied-to MessageDto and, for sticker messages, a StickerMessagePayload from the sticker
 * namespace.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selvoro.Model.Sticker;

namespace Selvoro.Model.Social
{
    [Serializable]
    public class SendMessageRequest
    {
        public string body;
        public int typeId;
        public long? replyToMessageId;
    }

    [Serializable]
    public class SendRoomMessageRequest
    {
        public long RoomId;
        public int? SenderUserId;
        public MessageSenderType SenderType;
        public string Body;
        public long? ReplyToMessageId;
        public byte MessageType = 1;
    }

    [Serializable]
    public class MessageDto
    {
        public long Id;
        public int SenderId;
        public string SenderName;
        public string SenderAvatar;
        public long ConversationId;
        public long? RoomId;
        public long? ReplyToMessageId;
        /// <summary>
        /// Recursive reference: a reply carries its target as another MessageDto, which can itself
        /// have a ReplyToMessage.
        /// </summary>
        public MessageDto ReplyToMessage;

        /// <summary>
        /// Mapped to the JSON name typeId, while the other members keep their field names.
        /// </summary>
        [JsonProperty("typeId")]
        public byte TypeId;

        public string Body;

        /// <summary>Present when <see cref="TypeId"/> is <see cref="MessageTypes.Sticker"/>.</summary>
        [JsonProperty("sticker")]
        public StickerMessagePayload Sticker;

        public string SentAt;
        public string ModifiedAt;
        public bool IsDeleted;

        public string MessageType = "Text";
    }

    [Serializable]
    public class EditMessageRequest
    {
        public string newBody;
    }

    [Serializable]
    public class MessageListResponse
    {
        /// <summary>
        /// Starts as an empty list, so a new instance can be iterated without a null check.
        /// </summary>
        public List<MessageDto> Messages = new List<MessageDto>();
        public long? NextBeforeId;
        public bool HasMore;
    }

    [Serializable]
    public class OperationResult
    {
        public bool Success;
        public string Message;
        public string DataRawJson;
    }
}
