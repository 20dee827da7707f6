/*
 * Each feature is its own bit, so they combine; for example, EventTracking | Consent equals 1 | 16
 * = 17.
 */
using System;

namespace PelteRex.Domain.Attribution
{
    // 공급자가 지원하는 optional 기능 묶음이다.
    [Flags]
    public enum ProviderCapabilities
    {
        None = 0,
        EventTracking = 1 << 0,
        PurchaseTracking = 1 << 1,
        AdRevenue = 1 << 2,
        Identity = 1 << 3,
        Consent = 1 << 4,
        AttributionData = 1 << 5
    }
}
