using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 사용자 식별자 전달을 지원하는 공급자 계약이다.
    public interface IIdentityProvider
    {
        /// <summary>
        /// Sends the user identifier to the SDK; ClearUserIdAsync removes it again.
        /// </summary>
        Task SetUserIdAsync(string userId, CancellationToken cancellationToken);

        Task ClearUserIdAsync(CancellationToken cancellationToken);
    }
}
