/*
 * Races a store operation against Task.Delay, returning a Timeout failure or throwing
 * TimeoutException.
 */
using System;
using System.Threading.Tasks;

namespace PelteRex.Domain.StoreCore
{
  public static class StoreTask
  {
    public static async Task<StoreOperationResult<T>> WithTimeout<T>(
      Task<StoreOperationResult<T>> operation,
      TimeSpan timeout,
      string message)
    {
      Task delay = Task.Delay(timeout);
      Task first = await Task.WhenAny(operation, delay);
      // Timing out does not cancel the operation; it keeps running unobserved.
      if (first != operation)
        return StoreOperationResult<T>.Fail(StoreError.From(StoreErrorCode.Timeout, message));

      // Awaiting again unwraps the finished task's result or rethrows its exception.
      return await operation;
    }

    public static async Task<T> WaitWithTimeout<T>(Task<T> operation, TimeSpan timeout, string message)
    {
      Task delay = Task.Delay(timeout);
      Task first = await Task.WhenAny(operation, delay);
      if (first != operation)
        throw new TimeoutException(message);

      return await operation;
    }
  }
}
