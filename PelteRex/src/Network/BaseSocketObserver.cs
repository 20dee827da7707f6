using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Network
{
    /// <summary>
    /// Base class for server event observers. Registers itself with the
    /// SocketObserverRegistry while enabled.
    /// 
    /// Two processing modes (controlled by useMessageQueue):
    /// - Direct (default): HandleMessage() is called immediately in OnMessageReceived().
    /// 
    /// - Queue: Messages are buffered and processed one per Update().
    /// </summary>
    public abstract class BaseSocketObserver : MonoBehaviour, ISocketObserver
    {
        [SerializeField] private bool useMessageQueue = false;
        /// <summary>
        /// Used only in queue mode. It is the initial queue size and the point at which the oldest
        /// message is evicted.
        /// </summary>
        [SerializeField] private int bufferCapacity = 100;

        private Queue<ObjectForSend> _messageBuffer;
        private Coroutine _registerRoutine;

        // ---- unity life-cycle ---------------------------------

        protected virtual void Awake()
        {
            if (useMessageQueue)
                _messageBuffer = new Queue<ObjectForSend>(bufferCapacity);
        }

        protected virtual void OnEnable()
        {
            // Drops messages left from a previous enabled period, so stale events are not handled
            // after re-enabling.
            _messageBuffer?.Clear();

            // If the registry is not available yet, retry every frame
            // until it is.
            if (!TryRegister() && isActiveAndEnabled)
                _registerRoutine = StartCoroutine(RegisterWhenLocatorReady());
        }

        protected virtual void OnDisable()
        {
            if (_registerRoutine != null)
            {
                StopCoroutine(_registerRoutine);
                _registerRoutine = null;
            }

            // Unregistering is attempted even if registration never succeeded, so the registry
            // must tolerate removing an unknown observer.
            if (SocketServiceLocator.TryGetObserverRegistry(out var registry))
                registry.Unregister(this);

            _messageBuffer?.Clear();
        }

        private bool TryRegister()
        {
            if (!SocketServiceLocator.TryGetObserverRegistry(out var registry) || registry == null)
                return false;

            registry.Register(this);
            return true;
        }

        private IEnumerator RegisterWhenLocatorReady()
        {
            while (!TryRegister())
            {
                if (!isActiveAndEnabled)
                    yield break;

                yield return null;
            }

            _registerRoutine = null;
        }

        // ---- system interface ------------------------------------------

        public virtual void OnMessageReceived(ObjectForSend message)
        {
            // Messages that arrive while disabled are discarded, not queued.
            if (!isActiveAndEnabled || message == null) return;

            if (!useMessageQueue)
            {
                HandleMessage(message);
                return;
            }

            // When full, the oldest message is dropped so that the newest always fits. For
            // example, at capacity 100, message 101 evicts message 1.
            if (_messageBuffer.Count >= bufferCapacity)
            {
                _messageBuffer.Dequeue();
                SelvoroLog.Warning($"[{gameObject.name}] Buffer full, oldest message dropped.");
            }
            _messageBuffer.Enqueue(message);
        }

        protected virtual void Update()
        {
            // A queue that keeps receiving more than one message per frame falls behind, and it
            // loses messages once it reaches capacity.
            if (!useMessageQueue || _messageBuffer == null || _messageBuffer.Count == 0)
                return;

            // One message per frame
            var message = _messageBuffer.Dequeue();
            HandleMessage(message);
        }

        // ---- lifecycle callbacks (default no-op, override in subclasses) ---

        /// <summary>Process a routed message. Override this to handle messages.</summary>
        protected virtual void HandleMessage(ObjectForSend message) { }

        /// <summary>Called when the socket connects. Override to react to connection.</summary>
        public virtual void OnConnected() { }

        /// <summary>Called when the socket disconnects. Override to react to disconnection.</summary>
        public virtual void OnDisconnected(string reason) { }

        /// <summary>Called when the socket authenticates (first time or reconnect).</summary>
        public virtual void OnAuthenticated() { }

        /// <summary>Called when reconnection starts.</summary>
        public virtual void OnReconnecting(int attempt) { }

        /// <summary>Called when a connection error occurs. Override to handle errors.</summary>
        public virtual void OnError(string error) { }
    }
}
