using System;
using System.Collections.Generic;
using System.Threading;

namespace Network
{
    /// <summary>
    /// Central registry for socket message and lifecycle delivery.
    ///
    /// Core client code holds no reference to this registry.
    /// Game code registers ISocketObserver instances and/or TodoEnum-specific callbacks.
    /// </summary>
    public class SocketObserverRegistry
    {
        /// <summary>
        /// Copy-on-write array. Writers build a new array and swap the reference while holding the
        /// write lock. A reader copies the field into a local and then iterates a list that cannot
        /// change under it, even if Register or Unregister runs mid-dispatch.
        /// </summary>
        private ISocketObserver[] _observers = Array.Empty<ISocketObserver>();
        /// <summary>
        /// Unlike the arrays, this dictionary is mutated in place through its indexer, so
        /// DispatchMessage reads it under the read lock. The arrays stored as its values follow the
        /// same copy-on-write rule as the fields.
        /// </summary>
        private readonly Dictionary<ObjectForSend.TodoEnum, Action<ObjectForSend>[]> _todoHandlers = new();
        private Action<ObjectForSend>[] _globalHandlers = Array.Empty<Action<ObjectForSend>>();
        /// <summary>
        /// No lock is held while callbacks run, so a handler may register or unregister during
        /// dispatch without hitting the NoRecursion check.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Volatile, so a Pause or Resume on one thread is seen by a dispatch running on another.
        /// </summary>
        private volatile bool _isPaused;
        public bool IsPaused => _isPaused;

        // Lifecycle delivery policy while paused. Events that fire during the
        // pause (auth completing late, a disconnect, a reconnect attempt) are
        // captured and replayed on Resume.
        // The Actions deliberately do NOT track pause — the game owns policy;
        // the registry only does the bookkeeping. Set false to drop lifecycle
        // events raised while paused.
        public bool ReplayPausedLifecycleEvents { get; set; } = true;
        /// <summary>
        /// BufferLifecycle treats values below 1 as 1 and evicts the oldest notices first. For
        /// example, with capacity 2, pausing through Connected, Authenticated and Disconnected
        /// leaves Authenticated and Disconnected to replay.
        /// </summary>
        public int PausedLifecycleEventCapacity { get; set; } = 32;

        private enum LifecycleKind { Connected, Authenticated, Disconnected, Reconnecting, Error }

        /// <summary>
        /// Only the fields for the notice's Kind are set. Text holds the disconnect reason or the
        /// error message, Attempt holds the reconnect attempt number, and the rest stay at their
        /// defaults.
        /// </summary>
        private struct LifecycleNotice
        {
            public LifecycleKind Kind;
            public string Text;
            public int Attempt;
        }

        /// <summary>
        /// Filled by BufferLifecycle, drained first-in first-out by Resume, and emptied by Clear.
        /// </summary>
        private readonly Queue<LifecycleNotice> _pausedLifecycle = new();

        public int Count => _observers.Length;
        /// <summary>
        /// Null is ignored, and an observer already present by reference is not added again, so no
        /// observer is notified twice per event.
        /// </summary>
        public void Register(ISocketObserver observer)
        {
            if (observer == null)
            {
                return;
            }

            _lock.EnterWriteLock();

            try
            {
                ISocketObserver[] copy = _observers;

                for (int i = 0; i < copy.Length; i++)
                {
                    if (
                        ReferenceEquals(copy[i], observer)
                    )
                    {
                        return;
                    }
                }

                // Appends at the end. Dispatch walks the array backwards, so the most recently
                // registered observer is called first.
                ISocketObserver[] next = new ISocketObserver[copy.Length + 1];
                Array.Copy(copy, next, copy.Length);
                next[copy.Length] = observer;
                _observers = next;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Unregister(ISocketObserver observer)
        {
            if (observer == null)
            {
                return;
            }

            _lock.EnterWriteLock();

            try
            {
                ISocketObserver[] copy = _observers;
                int index = Array.IndexOf(copy, observer);

                if (index < 0)
                {
                    return;
                }

                // Removing the last entry switches to the shared empty array instead of allocating
                // a zero-length one.
                if (copy.Length == 1)
                {
                    _observers = Array.Empty<ISocketObserver>();
                    return;
                }

                // Copies the entries before the index, then the ones after it shifted down by one.
                // For example, removing B at index 1 from [A,B,C] copies A to slot 0 and C to slot
                // 1, giving [A,C].
                ISocketObserver[] next =
                    new ISocketObserver[copy.Length - 1];
                if (index > 0)
                {
                    Array.Copy(copy, 0, next, 0, index);
                }

                if (index < copy.Length - 1)
                {
                    Array.Copy(
                        copy,
                        index + 1,
                        next,
                        index,
                        copy.Length - index - 1
                    );
                }

                _observers = next;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void RegisterTodoHandler(
            ObjectForSend.TodoEnum todo,
            Action<ObjectForSend> handler
        )
        {
            if (handler == null)
            {
                return;
            }

            _lock.EnterWriteLock();

            try
            {
                if (!_todoHandlers.TryGetValue(todo, out Action<ObjectForSend>[] copy))
                {
                    copy = Array.Empty<Action<ObjectForSend>>();
                }

                for (int i = 0; i < copy.Length; i++)
                {
                    if (
                        copy[i] == handler
                    )
                    {
                        return;
                    }
                }

                Action<ObjectForSend>[] next =
                    new Action<ObjectForSend>[copy.Length + 1];
                Array.Copy(copy, next, copy.Length);
                next[copy.Length] = handler;
                _todoHandlers[todo] = next;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void UnregisterTodoHandler(
            ObjectForSend.TodoEnum todo,
            Action<ObjectForSend> handler
        )
        {
            if (handler == null)
            {
                return;
            }

            _lock.EnterWriteLock();

            try
            {
                if (
                    !_todoHandlers.TryGetValue(
                        todo,
                        out Action<ObjectForSend>[] copy
                    )
                )
                {
                    return;
                }

                int index = Array.IndexOf(copy, handler);

                if (index < 0)
                {
                    return;
                }

                if (copy.Length == 1)
                {
                    // Leaves the key mapped to an empty array rather than removing it.
                    // DispatchMessage then finds the array and loops zero times.
                    _todoHandlers[todo] =
                        Array.Empty<Action<ObjectForSend>>();
                    return;
                }

                Action<ObjectForSend>[] next =
                    new Action<ObjectForSend>[copy.Length - 1];
                if (index > 0)
                {
                    Array.Copy(copy, 0, next, 0, index);
                }

                if (index < copy.Length - 1)
                {
                    Array.Copy(
                        copy,
                        index + 1,
                        next,
                        index,
                        copy.Length - index - 1
                    );
                }

                _todoHandlers[todo] = next;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void RegisterGlobalHandler(Action<ObjectForSend> handler)
        {
            if (handler == null)
            {
                return;
            }

            _lock.EnterWriteLock();

            try
            {
                Action<ObjectForSend>[] copy = _globalHandlers;

                for (int i = 0; i < copy.Length; i++)
                {
                    if (
                        copy[i] == handler
                    )
                    {
                        return;
                    }
                }

                Action<ObjectForSend>[] next =
                    new Action<ObjectForSend>[copy.Length + 1];
                Array.Copy(copy, next, copy.Length);
                next[copy.Length] = handler;
                _globalHandlers = next;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void UnregisterGlobalHandler(Action<ObjectForSend> handler)
        {
            if (handler == null)
            {
                return;
            }

            _lock.EnterWriteLock();

            try
            {
                Action<ObjectForSend>[] copy = _globalHandlers;
                int index = Array.IndexOf(copy, handler);

                if (index < 0)
                {
                    return;
                }

                if (copy.Length == 1)
                {
                    _globalHandlers = Array.Empty<Action<ObjectForSend>>();
                    return;
                }

                Action<ObjectForSend>[] next =
                    new Action<ObjectForSend>[copy.Length - 1];
                if (index > 0)
                {
                    Array.Copy(copy, 0, next, 0, index);
                }

                if (index < copy.Length - 1)
                {
                    Array.Copy(
                        copy,
                        index + 1,
                        next,
                        index,
                        copy.Length - index - 1
                    );
                }

                _globalHandlers = next;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// A paused registry discards the message outright. Only lifecycle notices are buffered
        /// during a pause, not messages.
        /// </summary>
        public void DispatchMessage(ObjectForSend message)
        {
            if (_isPaused)
            {
                return;
            }

            // --- 1. Global handlers ---
            Action<ObjectForSend>[] globals = _globalHandlers;
            // Iterates a local snapshot in reverse, so the newest handler runs first and
            // concurrent registration changes do not affect this pass.
            for (int i = globals.Length - 1; i >= 0; i--)
            {
                try
                {
                    globals[i]?.Invoke(message);
                }
                catch (Exception ex)
                {
                    SelvoroLog.Error(
                        $"[SocketObserverRegistry] GlobalHandler error: {ex.Message}"
                    );
                }
            }

            // --- 2. ISocketObserver instances ---
            ISocketObserver[] observers = _observers;
            for (int i = observers.Length - 1; i >= 0; i--)
            {
                // Skips entries whose Unity object has been destroyed but that were never
                // unregistered; they stay in the array until Unregister or Clear.
                if (!IsAlive(observers[i]))
                {
                    continue; // Unity-destroyed — skip
                }

                try
                {
                    observers[i].OnMessageReceived(message);
                }
                catch (Exception ex)
                {
                    SelvoroLog.Error(
                        $"[SocketObserverRegistry] DispatchMessage error in {observers[i]?.GetType().Name}: {ex.Message}"
                    );
                }
            }

            // --- 3. TodoEnum-specific handlers ---
            Action<ObjectForSend>[] todoCallbacks = null;

            _lock.EnterReadLock();

            try
            {
                _todoHandlers.TryGetValue(
                    message.todoEnum,
                    out todoCallbacks
                );
            }
            finally
            {
                _lock.ExitReadLock();
            }

            if (todoCallbacks != null)
            {
                for (int i = todoCallbacks.Length - 1; i >= 0; i--)
                {
                    try
                    {
                        todoCallbacks[i]?.Invoke(message);
                    }
                    catch (Exception ex)
                    {
                        SelvoroLog.Error(
                            $"[SocketObserverRegistry] TodoHandler error [{message.todoEnum}]: {ex.Message}"
                        );
                    }
                }
            }
        }

        public void NotifyConnected()
        {
            // Every Notify method first offers its notice to BufferLifecycle. When that returns
            // true the event was queued or dropped, and observers are not called now.
            if (BufferLifecycle(new LifecycleNotice { Kind = LifecycleKind.Connected })) return;
            ForEachObserver(static observer => observer.OnConnected(), "OnConnected");
        }

        public void NotifyDisconnected(string reason)
        {
            if (BufferLifecycle(new LifecycleNotice { Kind = LifecycleKind.Disconnected, Text = reason })) return;
            // Not static, because the lambda captures the reason argument. The same applies to the
            // Reconnecting and Error variants.
            ForEachObserver(observer => observer.OnDisconnected(reason), "OnDisconnected");
        }

        public void NotifyAuthenticated()
        {
            if (BufferLifecycle(new LifecycleNotice { Kind = LifecycleKind.Authenticated })) return;
            ForEachObserver(static observer => observer.OnAuthenticated(), "OnAuthenticated");
        }

        public void NotifyReconnecting(int attempt)
        {
            if (BufferLifecycle(new LifecycleNotice { Kind = LifecycleKind.Reconnecting, Attempt = attempt })) return;
            ForEachObserver(
                observer => observer.OnReconnecting(attempt),
                "OnReconnecting"
            );
        }

        public void NotifyError(string error)
        {
            if (BufferLifecycle(new LifecycleNotice { Kind = LifecycleKind.Error, Text = error })) return;
            ForEachObserver(observer => observer.OnError(error), "OnError");
        }

        /// <summary>
        /// Only sets the flag. Notices already queued stay until Resume or Clear.
        /// </summary>
        public void Pause()
        {
            _isPaused = true;
        }

        public void Resume()
        {
            // The flag is cleared before replay, so a Notify call made by an observer during
            // replay is delivered at once and can interleave with the queued notices.
            _isPaused = false;
            // If replay was switched off after notices were queued, they are discarded here
            // instead of delivered.
            if (ReplayPausedLifecycleEvents)
            {
                while (_pausedLifecycle.Count > 0)
                {
                    DispatchLifecycle(_pausedLifecycle.Dequeue());
                }
            }
            else
            {
                _pausedLifecycle.Clear();
            }
        }

        // Returns true when the event was swallowed by the pause (after optional
        // capture); false when the caller should dispatch it normally.
        private bool BufferLifecycle(LifecycleNotice notice)
        {
            if (!_isPaused)
            {
                return false;
            }
            if (!ReplayPausedLifecycleEvents)
            {
                return true; // dropped
            }
            int capacity =
                PausedLifecycleEventCapacity < 1
                    ? 1
                    : PausedLifecycleEventCapacity;
            // A loop rather than a single dequeue, so lowering the capacity during a pause trims
            // the queue on the next event. For example, with 32 queued and the capacity set to 4,
            // it dequeues 29 and then enqueues, leaving 4.
            while (_pausedLifecycle.Count >= capacity)
            {
                _pausedLifecycle.Dequeue(); // keep only the most recent burst
            }
            _pausedLifecycle.Enqueue(notice);
            return true;
        }

        /// <summary>
        /// Replays through ForEachObserver directly, bypassing BufferLifecycle, so replayed notices
        /// are never queued a second time.
        /// </summary>
        private void DispatchLifecycle(LifecycleNotice notice)
        {
            switch (notice.Kind)
            {
                case LifecycleKind.Connected:
                    ForEachObserver(static observer => observer.OnConnected(), "OnConnected");
                    break;
                case LifecycleKind.Authenticated:
                    ForEachObserver(static observer => observer.OnAuthenticated(), "OnAuthenticated");
                    break;
                case LifecycleKind.Disconnected:
                    ForEachObserver(observer => observer.OnDisconnected(notice.Text), "OnDisconnected");
                    break;
                case LifecycleKind.Reconnecting:
                    ForEachObserver(observer => observer.OnReconnecting(notice.Attempt), "OnReconnecting");
                    break;
                case LifecycleKind.Error:
                    ForEachObserver(observer => observer.OnError(notice.Text), "OnError");
                    break;
            }
        }

        /// <summary>
        /// Shared by all lifecycle delivery: it takes a snapshot, walks it in reverse, skips dead
        /// observers, and logs each exception with the callback name so the remaining observers are
        /// still notified.
        /// </summary>
        private void ForEachObserver(
            Action<ISocketObserver> invoke,
            string name
        )
        {
            ISocketObserver[] observers = _observers;
            for (int i = observers.Length - 1; i >= 0; i--)
            {
                if (!IsAlive(observers[i]))
                {
                    continue;
                }

                try
                {
                    invoke(observers[i]);
                }
                catch (Exception ex)
                {
                    SelvoroLog.Error(
                        $"[SocketObserverRegistry] {name} error in {observers[i].GetType().Name}: {ex.Message}"
                    );
                }
            }
        }

        // Unity's overloaded ==(Object, null) covers both destroyed native objects and C# nulls.
        // Non-Unity observers keep normal null-check semantics.
        private static bool IsAlive(ISocketObserver observer)
        {
            if (observer == null) return false;
            // The pattern match is needed because the null check above, made through the interface
            // type, uses reference equality and does not invoke Unity's overloaded operator.
            if (observer is UnityEngine.Object uo && uo == null) return false;
            return true;
        }

        /// <summary>
        /// Removes all subscribers and queued lifecycle notices. The pause flag and the replay
        /// settings are left as they are.
        /// </summary>
        public void Clear()
        {
            _lock.EnterWriteLock();

            try
            {
                _observers = Array.Empty<ISocketObserver>();
                _todoHandlers.Clear();
                _globalHandlers = Array.Empty<Action<ObjectForSend>>();
                _pausedLifecycle.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Dispose()
        {
            _lock?.Dispose();
        }
    }
}
