/*
 * Declares an asynchronous store for attribution records and their per-provider delivery state.
 * Records enter through SaveAsync, which reports Saved, Duplicate or CapacityExceeded as values.
 * Pending records come back in batches capped by a caller-given limit. Delivery updates are keyed
 * by event id and provider name, and suppression works by consent purpose or by provider.
 * CommitAsync is a separate call, and expiry and pruning take the current time from the caller in
 * Unix milliseconds.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 이벤트와 공급자 전송 상태를 커밋 경계로 저장하는 계약이다.
    public interface IAttributionEventStore
    {
        Task<EventStoreSaveResult> SaveAsync(
            AttributionRecord record,
            CancellationToken cancellationToken);

        Task<IReadOnlyList<AttributionRecord>> GetPendingAsync(
            int limit,
            CancellationToken cancellationToken);

        Task<bool> UpdateDeliveryAsync(
            string eventId,
            string providerName,
            ProviderDeliveryRecord delivery,
            CancellationToken cancellationToken);

        Task CommitAsync(CancellationToken cancellationToken);

        Task<int> RemoveExpiredAsync(long nowUnixMilliseconds, CancellationToken cancellationToken);

        Task<int> SuppressForPurposeAsync(
            ConsentPurpose purpose,
            CancellationToken cancellationToken);

        Task<int> SuppressForProviderAsync(string providerName, CancellationToken cancellationToken);

        Task<bool> ContainsAsync(
            string eventId,
            string idempotencyKey,
            CancellationToken cancellationToken);

        Task<int> CountPendingAsync(CancellationToken cancellationToken);

        Task<AttributionStoreStats> GetStatsAsync(CancellationToken cancellationToken);

        Task<int> PruneAsync(long nowUnixMilliseconds, CancellationToken cancellationToken);
    }
}
