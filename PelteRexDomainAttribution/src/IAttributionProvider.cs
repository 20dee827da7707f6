using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 외부 분석 SDK가 구현하는 최소 공통 공급자 계약이다.
    public interface IAttributionProvider
    {
        /// <summary>
        /// Provider name, used as the per-provider key in delivery records.
        /// </summary>
        string Name { get; }

        Task InitializeAsync(CancellationToken cancellationToken);
    }
}
