using System;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

/// <summary>
/// Minimal awaiter to avoid external async libraries.
/// Supports awaiting UnityWebRequestAsyncOperation in try/catch/finally.
/// </summary>
public readonly struct UnityWebRequestAwaiter : ICriticalNotifyCompletion
{
    private readonly UnityWebRequestAsyncOperation _op;

    public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation op)
    {
        _op = op;
    }

    public bool IsCompleted => _op != null && _op.isDone;

    public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

    public void UnsafeOnCompleted(Action continuation)
    {
        // Finishing inline when done, or when there is no operation at all, keeps the continuation
        // from waiting on an event that has already fired or can never fire.
        if (_op == null || _op.isDone)
        {
            continuation?.Invoke();
            return;
        }

        // The continuation runs from Unity's completed callback, so the code after await resumes
        // on that callback's thread.
        _op.completed += _ => continuation?.Invoke();
    }

    /// <summary>
    /// Returns nothing and never throws; the awaited request's error state has to be checked on the
    /// request itself.
    /// </summary>
    public void GetResult()
    {
        // nothing to do (caller inspects webRequest results)
    }
}

public static class UnityWebRequestAwaiterExtensions
{
    public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation op)
        => new UnityWebRequestAwaiter(op);
}
