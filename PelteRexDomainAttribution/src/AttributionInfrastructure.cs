/*
 * Supplies the logging and thread-marshalling pieces that attribution code is written against.
 * UnityAttributionLogger writes to the Unity console with a fixed prefix and a severity gate,
 * while NullAttributionLogger drops everything. The SynchronizationContext dispatcher runs a
 * callback directly when the caller is already on the captured context. Otherwise it posts the
 * callback there and bridges the outcome back through a TaskCompletionSource. The inline
 * dispatcher always runs on the caller's thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace PelteRex.Domain.Attribution
{
    public sealed class UnityAttributionLogger : IAttributionLogger
    {
        private readonly bool debugEnabled;

        public UnityAttributionLogger(bool debugEnabled = false)
        {
            this.debugEnabled = debugEnabled;
        }

        public bool IsEnabled(AttributionLogLevel level)
        {
            // Levels ordered at or above Warning always pass, lower levels only when debugEnabled;
            // for example, Warning is logged even with debug off. This depends on the enum's
            // member order.
            return level >= AttributionLogLevel.Warning || debugEnabled;
        }

        public void Log(AttributionLogLevel level, string message)
        {
            if (!IsEnabled(level)) return;
            string line = "[SelvoroAttribution] " + message;
            // Error and Warning get their own Debug calls so the console shows their severity;
            // every other level goes through Debug.Log.
            switch (level)
            {
                case AttributionLogLevel.Error: Debug.LogError(line); break;
                case AttributionLogLevel.Warning: Debug.LogWarning(line); break;
                default: Debug.Log(line); break;
            }
        }
    }

    public sealed class NullAttributionLogger : IAttributionLogger
    {
        /// <summary>
        /// Stateless, so one shared instance serves every caller.
        /// </summary>
        public static readonly NullAttributionLogger Instance = new NullAttributionLogger();
        public bool IsEnabled(AttributionLogLevel level) { return false; }
        public void Log(AttributionLogLevel level, string message) { }
    }

    // Marshals work onto the Unity main thread. Work that is already on the
    // main thread runs inline to avoid needless latency.
    public sealed class SynchronizationContextAttributionDispatcher : IAttributionDispatcher
    {
        private readonly SynchronizationContext context;

        public SynchronizationContextAttributionDispatcher(SynchronizationContext context)
        {
            // Rejecting null here lets the later Post calls run without further checks;
            // SynchronizationContext.Current is usually null off Unity's main thread.
            this.context = context ?? throw new ArgumentNullException("context", "Initialize the attribution hub from Unity's main thread (for example in a MonoBehaviour Awake) or pass an IAttributionDispatcher explicitly.");
        }

        public bool IsMainThread
        {
            // Reference comparison with the captured context, so a different context on the same
            // thread still counts as off-thread.
            get { return SynchronizationContext.Current == context; }
        }

        public Task InvokeAsync(Func<Task> action, CancellationToken cancellationToken)
        {
            if (action == null) throw new ArgumentNullException("action");
            // Inline path: the action's task is returned as is and the token is not consulted. An
            // exception thrown before the action's first await reaches the caller directly instead
            // of faulting a task.
            if (SynchronizationContext.Current == context) return action();
            return InvokePostedAsync(action, cancellationToken);
        }

        public Task<T> InvokeAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken)
        {
            if (action == null) throw new ArgumentNullException("action");
            if (SynchronizationContext.Current == context) return action();
            return InvokePostedAsync(action, cancellationToken);
        }

        private Task InvokePostedAsync(Func<Task> action, CancellationToken cancellationToken)
        {
            // Continuations run asynchronously so the caller's await does not resume inside the
            // posted callback or the cancellation callback.
            TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Already cancelled: return a cancelled task without posting anything.
            if (cancellationToken.IsCancellationRequested)
            {
                completion.TrySetCanceled();
                return completion.Task;
            }

            // Cancelling after posting finishes the returned task as cancelled at once, even while
            // the action is queued or running; a later TrySetResult or TrySetException then has no
            // effect.
            CancellationTokenRegistration registration = cancellationToken.Register(delegate(object state) { ((TaskCompletionSource<bool>)state).TrySetCanceled(); }, completion);
            // Post takes a void callback, so the async lambda runs fire-and-forget; every outcome
            // is caught and routed into completion so no exception escapes onto the context.
            context.Post(async delegate(object _)
            {
                try
                {
                    // Skips the action when cancellation arrived while the callback waited in the
                    // queue.
                    cancellationToken.ThrowIfCancellationRequested();
                    await action();
                    completion.TrySetResult(true);
                }
                catch (OperationCanceledException)
                {
                    completion.TrySetCanceled();
                }
                catch (Exception exception)
                {
                    completion.TrySetException(exception);
                }
                finally
                {
                    // Released on every path so the token no longer references completion.
                    registration.Dispose();
                }
            }, null);
            return completion.Task;
        }

        private Task<T> InvokePostedAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken)
        {
            TaskCompletionSource<T> completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (cancellationToken.IsCancellationRequested)
            {
                completion.TrySetCanceled();
                return completion.Task;
            }

            // Same sequence as the non-generic version, with the action's result passed through
            // TrySetResult.
            CancellationTokenRegistration registration = cancellationToken.Register(delegate(object state) { ((TaskCompletionSource<T>)state).TrySetCanceled(); }, completion);
            context.Post(async delegate(object _)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    T value = await action();
                    completion.TrySetResult(value);
                }
                catch (OperationCanceledException)
                {
                    completion.TrySetCanceled();
                }
                catch (Exception exception)
                {
                    completion.TrySetException(exception);
                }
                finally
                {
                    registration.Dispose();
                }
            }, null);
            return completion.Task;
        }
    }

    // Runs work inline.
    public sealed class InlineAttributionDispatcher : IAttributionDispatcher
    {
        public Task InvokeAsync(Func<Task> action, CancellationToken cancellationToken)
        {
            // A cancelled token throws synchronously instead of yielding a cancelled task; the
            // action then runs on the caller's thread with no marshalling.
            cancellationToken.ThrowIfCancellationRequested();
            return action();
        }

        public Task<T> InvokeAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return action();
        }
    }
}
