/*
 * Defines a flattened analytics request. One object carries every user, session, app, device and
 * source field as a top-level string, plus a list of events. Each event holds identity, timing,
 * room context and a merged parameter string. Strings start empty and the event list starts empty,
 * so a freshly built request has no nulls in those members.
 */
using System;
using System.Collections.Generic;

public class AnalyticsRequestFlatDto
{
    public int AccountId { get; set; }
    public string DeviceGuid { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public string Timezone { get; set; } = string.Empty;

    public string AppSessionId { get; set; } = string.Empty;

    public string AppId { get; set; } = string.Empty;
    public string BundleId { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public string AppBuild { get; set; } = string.Empty;
    public string InstallStore { get; set; } = string.Empty;
    public string Environment { get; set; } = string.Empty;

    public string Platform { get; set; } = string.Empty;
    public string OsVersion { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string ConnectionType { get; set; } = string.Empty;
    public string Carrier { get; set; } = string.Empty;
    public string ScreenSize { get; set; } = string.Empty;

    public string EventSource { get; set; } = string.Empty;
    public string EventOrigin { get; set; } = string.Empty;

    public List<EventFlatDto> Events { get; set; } = new();
}

public class EventFlatDto
{
    public int SchemaVersion { get; set; } = 1;
    public string EventUuid { get; set; } = string.Empty;
    public string EventCategory { get; set; } = string.Empty;
    public string EventType { get; set; } = string.Empty;
    public string EventAction { get; set; } = string.Empty;

    /// <summary>
    /// Stored as a UTC DateTime, not as epoch milliseconds, and stamped when the object is
    /// constructed unless it is overwritten.
    /// </summary>
    public DateTime ClientTsMs { get; set; } = DateTime.UtcNow;
    public DateTime? ServerTs { get; set; }
    /// <summary>
    /// Defaults to 0 minutes, so null appears only when it is assigned explicitly.
    /// </summary>
    public int? TimezoneOffsetMin { get; set; } = 0;

    public short? GameId { get; set; }
    public long? RoomId { get; set; }
    public long? PresentId { get; set; }

    public string EventString { get; set; } = string.Empty;
}
