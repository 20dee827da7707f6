using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 동의 상태 반영을 지원하는 공급자 계약이다.
    public interface IConsentProvider
    {
        /// <summary>
        /// Passes the current consent settings to the SDK.
        /// </summary>
        Task ApplyConsentAsync(ConsentSettings settings, CancellationToken cancellationToken);
    }
}
