using System;
using Newtonsoft.Json;
using Selvoro.Model;
using Selvoro.Model.Sticker;

/// <summary>
/// Chat message. Default strings keep SenderName and Body non-null when they are not set.
/// </summary>
public class Message
{
  public long Id { get; set; }
  public int SenderId { get; set; }
  public string SenderName { get; set; } = string.Empty;
  public string SenderAvatar { get; set; }

  public long ConversationId { get; set; }
  public long? RoomId { get; set; }

  public long? ReplyToMessageId { get; set; }
  /// <summary>
  /// A nested copy of the replied message. It may be null even when ReplyToMessageId is set.
  /// </summary>
  public Message ReplyToMessage { get; set; }

  /// <summary>1: Simple Text — 3: Sticker (see MessageTypeId)</summary>
  [JsonProperty("typeId")]
  public byte TypeId { get; set; }

  /// <summary>When <see cref="TypeId"/> is 3, contains packId / stickerId (and optional label).</summary>
  [JsonProperty("sticker")]
  public StickerMessagePayload Sticker { get; set; }

  /// <summary>
  /// String wire value expected by <c>PUT /Message/SendMessage</c>: Text | Sticker | Image | Audio | Video.
  /// (<see cref="TypeId"/> is read from history responses; this stays client-sent.)
  /// </summary>
  public string MessageType { get; set; } = "Text";

  /// <summary>
  /// Starts empty rather than null, so length checks and display need no null guard.
  /// </summary>
  public string Body { get; set; } = string.Empty;
  /// <summary>
  /// Not nullable, so a missing value defaults to DateTime.MinValue.
  /// </summary>
  public DateTime SentAt { get; set; }
  public DateTime? ModifiedAt { get; set; }
  public bool IsDeleted { get; set; }
}
