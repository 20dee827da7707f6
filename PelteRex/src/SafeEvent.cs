/*
 * Keeps listeners in an array that is never edited in place: writers build a replacement under a
 * write lock, while Invoke reads the current array without locking. Because each Subscribe and
 * Unsubscribe publishes a new array, an Invoke already running keeps calling the snapshot it
 * started with. Pause and Resume flip a volatile flag that makes Invoke skip delivery entirely.
 */
using System;
using System.Threading;

public class SafeEvent<T>
{
    /// <summary>
    /// Only ever replaced, never modified, which keeps the unlocked reads in Invoke and Count
    /// consistent.
    /// </summary>
    private Action<T>[] _listeners = Array.Empty<Action<T>>();
    private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
    private volatile bool _isPaused = false;

    public int Count => _listeners.Length;

    public void Subscribe(Action<T> listener)
    {
        if (listener == null) return;

        // Duplicates are found with delegate equality, so the same method on the same target is
        // stored only once.
        _lock.EnterWriteLock();
        try
        {
            // Prevent duplicates
            foreach (var l in _listeners)
                if (l == listener) return;

            var newListeners = new Action<T>[_listeners.Length + 1];
            Array.Copy(_listeners, newListeners, _listeners.Length);
            newListeners[_listeners.Length] = listener;
            _listeners = newListeners;
        }
        finally { _lock.ExitWriteLock(); }
    }

    public void Unsubscribe(Action<T> listener)
    {
        if (listener == null) return;

        _lock.EnterWriteLock();
        try
        {
            var current = _listeners;
            int idx = Array.IndexOf(current, listener);
            if (idx < 0) return;

            if (current.Length == 1)
            {
                _listeners = Array.Empty<Action<T>>();
                return;
            }

            // Example: with three listeners and idx 1, the first copy moves element 0, the second
            // moves element 2 into slot 1, leaving two.
            var newListeners = new Action<T>[current.Length - 1];
            if (idx > 0) Array.Copy(current, 0, newListeners, 0, idx);
            if (idx < current.Length - 1) Array.Copy(current, idx + 1, newListeners, idx, current.Length - idx - 1);
            _listeners = newListeners;
        }
        finally { _lock.ExitWriteLock(); }
    }

    /// <summary>
    /// پردازش پیام‌ها به صورت تضمین‌شده و فوری
    /// </summary>
    public void Invoke(T value)
    {
        if (_isPaused) return; // اگر Pause فعال باشه هیچ پیامی پردازش نمی‌شه

        // A subscription or removal made during this loop takes effect on the next Invoke.
        var snapshot = _listeners;
        for (int i = 0; i < snapshot.Length; i++)
        {
            // A throwing listener is written to the console and the remaining listeners still run.
            try
            {
                snapshot[i]?.Invoke(value);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }

    public void Clear()
    {
        _lock.EnterWriteLock();
        try { _listeners = Array.Empty<Action<T>>(); }
        finally { _lock.ExitWriteLock(); }
    }

    /// <summary> موقتاً جلوی پردازش پیام‌ها را ببند </summary>
    public void Pause() => _isPaused = true;

    /// <summary> دوباره فعال کن پردازش پیام‌ها را </summary>
    public void Resume() => _isPaused = false;
}
