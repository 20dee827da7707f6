using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 광고 수익 전송을 지원하는 공급자 계약이다.
    public interface IAdRevenueProvider
    {
        /// <summary>
        /// Returns a ProviderDispatchResult so the caller can tell whether the SDK accepted the ad
        /// revenue event, and whether a failure can be retried.
        /// </summary>
        Task<ProviderDispatchResult> TrackAdRevenueAsync(
            TrackingEvent adRevenue,
            CancellationToken cancellationToken);
    }
}
