using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 일반 사용자 이벤트 전송을 지원하는 공급자 계약이다.
    public interface ITrackingProvider
    {
        /// <summary>
        /// Sends a general user event and reports how the SDK handled it.
        /// </summary>
        Task<ProviderDispatchResult> TrackEventAsync(
            TrackingEvent trackingEvent,
            CancellationToken cancellationToken);
    }
}
