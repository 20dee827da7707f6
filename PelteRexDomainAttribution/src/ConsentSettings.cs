/*
 * Keeps one consent state per purpose and maps the ConsentPurpose enum onto those four fields,
 * with Snapshot giving a detached copy and ToString a one-line summary.
 */
using System;

namespace PelteRex.Domain.Attribution
{
    [Serializable]
    public sealed class ConsentSettings
    {
        public ConsentState analytics;
        public ConsentState attribution;
        public ConsentState advertising;
        public ConsentState personalization;

        public ConsentState Get(ConsentPurpose purpose)
        {
            // A purpose outside the four handled reads as Unknown, so IsUnknown returns true for
            // it and IsGranted false.
            switch (purpose)
            {
                case ConsentPurpose.Analytics: return analytics;
                case ConsentPurpose.Attribution: return attribution;
                case ConsentPurpose.Advertising: return advertising;
                case ConsentPurpose.Personalization: return personalization;
                default: return ConsentState.Unknown;
            }
        }

        public void Set(ConsentPurpose purpose, ConsentState state)
        {
            // Unhandled purposes are ignored silently, with nothing stored.
            switch (purpose)
            {
                case ConsentPurpose.Analytics: analytics = state; break;
                case ConsentPurpose.Attribution: attribution = state; break;
                case ConsentPurpose.Advertising: advertising = state; break;
                case ConsentPurpose.Personalization: personalization = state; break;
            }
        }

        public bool IsGranted(ConsentPurpose purpose) { return Get(purpose) == ConsentState.Granted; }
        public bool IsDenied(ConsentPurpose purpose) { return Get(purpose) == ConsentState.Denied; }
        public bool IsUnknown(ConsentPurpose purpose) { return Get(purpose) == ConsentState.Unknown; }

        public ConsentSettings Snapshot()
        {
            return new ConsentSettings {
                analytics = analytics, attribution = attribution,
                advertising = advertising, personalization = personalization
            };
        }

        public override string ToString()
        {
            // Enum member names are used as is, for example
            // "analytics=Granted,attribution=Denied,…".
            return "analytics=" + analytics + ",attribution=" + attribution + ",advertising=" + advertising + ",personalization=" + personalization;
        }
    }
}
