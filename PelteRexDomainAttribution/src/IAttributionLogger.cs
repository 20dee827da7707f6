namespace PelteRex.Domain.Attribution
{
    // SDK 내부 진단 로그를 기록하는 계약이다.
    public interface IAttributionLogger
    {
        /// <summary>
        /// Callers can check IsEnabled first to avoid building messages that would not be logged.
        /// </summary>
        void Log(AttributionLogLevel level, string message);

        bool IsEnabled(AttributionLogLevel level);
    }
}
