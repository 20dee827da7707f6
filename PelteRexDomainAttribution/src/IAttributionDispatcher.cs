using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    // 외부 provider 호출을 지정된 호출 스레드로 전달하는 계약이다.
    public interface IAttributionDispatcher
    {
        /// <summary>
        /// Runs the action on the dispatcher's call thread. The returned task finishes only after
        /// the action's own task finishes.
        /// </summary>
        Task InvokeAsync(Func<Task> action, CancellationToken cancellationToken);

        /// <summary>
        /// Generic form of InvokeAsync that hands the action's result back to the caller, so
        /// provider queries also run on the dispatcher's thread.
        /// </summary>
        Task<T> InvokeAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken);
    }
}
