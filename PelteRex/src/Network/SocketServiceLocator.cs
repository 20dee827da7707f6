
/*
 * Holds one SocketService and one SocketObserverRegistry in static fields so any code can reach
 * them after a bootstrap step stores them through Register. Register must run before Service or
 * GetObserverRegistry is read; those getters log an error and still return null when their field
 * is empty, while TryGetObserverRegistry checks without logging. Clear empties both fields again.
 */
namespace Network
{
    /// <summary>
    /// Service locator for accessing SocketService.
    /// Use this instead of singleton pattern.
    /// 
    /// Setup: Call SocketServiceLocator.Register() in your bootstrap scene.
    /// </summary>
    public static class SocketServiceLocator
    {
        private static SocketService _service;
        private static SocketObserverRegistry _observerRegistry;
        
        /// <summary>
        /// True only when both references are stored; Register accepts nulls, so one can be set
        /// without the other.
        /// </summary>
        public static bool IsRegistered => _service != null && _observerRegistry != null;
        
        public static SocketService Service
        {
            get
            {
                if (_service == null)
                    SelvoroLog.Error($"SocketService not registered. Call Register() first.");
                return _service;
            }
        }
        
        public static SocketObserverRegistry GetObserverRegistry
        {
            get
            {
                if (_observerRegistry == null)
                    SelvoroLog.Error($"ObserverRegistry not registered.");
                return _observerRegistry;
            }
        }
        
        public static bool TryGetObserverRegistry(out SocketObserverRegistry registry)
        {
            registry = _observerRegistry;
            return registry != null;
        }
        
        /// <summary>
        /// Register service in bootstrap scene (DontDestroyOnLoad).
        /// </summary>
        public static void Register(SocketService service, SocketObserverRegistry observerRegistry)
        {
            // Overwrites any earlier registration without checks.
            _service = service;
            _observerRegistry = observerRegistry;
        }
        
        public static void Clear()
        {
            _service = null;
            _observerRegistry = null;
        }
    }
}
