using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // SDK 제품 내부 귀속 데이터를 읽는 공급자 계약이다.
    public interface IAttributionDataProvider
    {
        /// <summary>
        /// Reads attribution data held inside the SDK itself. A cancellation token is passed
        /// because the SDK may answer late.
        /// </summary>
        Task<AttributionData> GetAttributionAsync(CancellationToken cancellationToken);
    }
}
