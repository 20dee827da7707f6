using System.Collections.Generic;

public class DynamicPayloadDto
{
   public List<EventDto> Events { get; set; }
}

public class EventDto
{
    public EventIdentityDto EventIdentity { get; set; }
        public TimestampDto Timestamp { get; set; }
        public EventPropertiesGeneralDto EventPropertiesGeneral { get; set; }
        public EventPropertiesSpecificDto EventPropertiesSpecific { get; set; }
}

public class EventIdentityDto
{
    public int SchemaVersion { get; set; }
        public string EventUuid { get; set; }        // UUID
        public string EventCategory { get; set; }
        public string EventType { get; set; }
        public string EventAction { get; set; }      // start | success | fail | none
}

public class TimestampDto
{
    /// <summary>
    /// Client time as milliseconds since the Unix epoch.
    /// </summary>
    public long ClientTsMs { get; set; }         // epoch ms
        public string? ServerTs { get; set; }         // ISO8601 (set backend)
         /// <summary>
         /// This is the device's offset from UTC in minutes, for example 210 for UTC+3:30.
         /// </summary>
         public int TimezoneOffsetMin { get; set; }    // offset at device time (minutes)
}

public class EventPropertiesGeneralDto
{
    public string? GameId { get; set; }           // GM000040
        public string? RoomId { get; set; }           // string/uuid
        public string? PresentId { get; set; }        // string/uuid
}

/// <summary>
/// All event-specific parameters are merged into one string.
/// </summary>
public class EventPropertiesSpecificDto
{
    // تمام پارامترهای اختصاصی ایونت را رشته‌ای ادغام کرده؛ انواع دامنه/شیما باید این‌هایی باشند
    public string EventString { get; set; }
}
