/*
 * Declares the shared enumerations for attribution: the lifecycle states the system can report,
 * log severities from Debug to Error, and deployment environments.
 */
namespace PelteRex.Domain.Attribution
{
    public enum AttributionSystemState
    {
        Uninitialized,
        WaitingForConsent,
        Initializing,
        Ready,
        PartiallyReady,
        Disabled,
        Faulted,
        ShuttingDown
    }

    public enum AttributionLogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public enum AttributionEnvironment
    {
        Development,
        Staging,
        Production
    }
}
