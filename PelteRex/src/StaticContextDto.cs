/*
 * Groups the static context sent with analytics events into user, session, app, device and source
 * sections. Each section is a separate object holding nullable strings, and the device fields sit
 * one level deeper inside DeviceContextDto. The same fields appear flattened on
 * AnalyticsRequestFlatDto.
 */
using System;

public class StaticContextDto
{
    public UserContextDto UserContext { get; set; }
        public SessionContextDto SessionContext { get; set; }
        public AppContextDto AppContext { get; set; }
        public DeviceContextDto DeviceContext { get; set; }
        public EventSourceDto EventSource { get; set; }
}

public class UserContextDto
{
    public string? DeviceGuid { get; set; }
        /// <summary>
        /// This is a string here, while the flat request carries the account id as an int, so
        /// mapping between the two needs a conversion.
        /// </summary>
        public string? AccountId { get; set; }
        public string? Country { get; set; }
        public string? Language { get; set; }
        public string? Timezone { get; set; } // IANA
}

public class SessionContextDto
{
    /// <summary>
    /// Unlike most of the fields in these context classes, this one is declared non-nullable.
    /// </summary>
    public string AppSessionId { get; set; } // UUID
}

public class AppContextDto
{
    public string AppId { get; set; }
        public string? BundleId { get; set; }
        public string? AppVersion { get; set; }        // 1.4.2
        public string? AppBuild { get; set; }          // 10403
        public string? InstallStore { get; set; }      // bazaar | myket | cafebazaar
        public string? Environment { get; set; }       // dev | prod
}

public class DeviceContextDto
{
    /// <summary>
    /// An extra wrapper level: code reading device fields must go through Device, which may be
    /// null.
    /// </summary>
    public DeviceDto Device { get; set; }
}

public class DeviceDto
{
    public string? Platform { get; set; }         // android | ios
        public string? OsVersion { get; set; }        // 14 | 15.4
        public string? Manufacturer { get; set; }     // Samsung | OnePlus | Xiaomi
        public string? Model { get; set; }            // SM-G981
        public string? ConnectionType { get; set; }   // "",wifi | mobile | offline
        public string? Carrier { get; set; }          // MCI | Irancell
        public string? ScreenSize { get; set; }       // w_xh_d
}

public class EventSourceDto
{
    public string? EventSource { get; set; }      // client | server | auth | payment
        public string? EventOrigin { get; set; }      // unity_mobile | web | admin_cms | backend_service
}
