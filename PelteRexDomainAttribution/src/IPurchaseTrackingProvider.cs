/*
 * Declares the single call a provider implements to send a purchase and return a
 * ProviderDispatchResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 구매 전송을 지원하는 공급자 계약이다.
    public interface IPurchaseTrackingProvider
    {
        Task<ProviderDispatchResult> TrackPurchaseAsync(
            TrackingEvent purchase,
            CancellationToken cancellationToken);
    }
}
