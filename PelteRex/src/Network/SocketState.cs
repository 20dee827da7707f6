/*
 * Tracks one connection's lifecycle state together with a separate authenticated flag, raising
 * OnStateChanged with the previous and new state on each real transition. SetState keeps the flag
 * in line with the state, while SetAuthenticated drives the state from the flag, moving
 * Authenticated back to Connected when authentication is withdrawn.
 */
using System;

namespace Network
{
    public class SocketState
    {
        private bool _isAuthenticated;

        public ConnectionState CurrentState { get; private set; }
        public event Action<ConnectionState, ConnectionState> OnStateChanged;

        /// <summary>
        /// Authenticating counts as both connected and connecting.
        /// </summary>
        public bool IsConnected => CurrentState == ConnectionState.Connected 
                                || CurrentState == ConnectionState.Authenticating 
                                || CurrentState == ConnectionState.Authenticated;

        public bool IsAuthenticated => _isAuthenticated;

        public bool IsConnecting =>
            CurrentState == ConnectionState.Connecting
            || CurrentState == ConnectionState.Authenticating
            || CurrentState == ConnectionState.Reconnecting;

        public bool IsReconnecting => CurrentState == ConnectionState.Reconnecting;

        public void SetState(ConnectionState newState)
        {
            // Apply derived flags even when the state is unchanged, so that
            // moving the machine to the state it is already in still
            // maintains _isAuthenticated.
            ApplyDerivedFlags(newState);

            // Logging and OnStateChanged happen only on an actual change; setting the current
            // state again is silent.
            if (CurrentState == newState) return;

            ConnectionState prev = CurrentState;
            CurrentState = newState;
            SelvoroLog.Log($"[SocketState] {prev} -> {newState}");
            OnStateChanged?.Invoke(prev, newState);
        }

        public void SetAuthenticated(bool isAuthenticated)
        {
            _isAuthenticated = isAuthenticated;
            // Passing true always forces Authenticated; passing false outside Authenticated only
            // clears the flag and keeps the state, so false while Connecting stays Connecting.
            if (isAuthenticated)
            {
                SetState(ConnectionState.Authenticated);
            }
            else if (CurrentState == ConnectionState.Authenticated)
            {
                // Leaving the authenticated session: connected, not torn down.
                SetState(ConnectionState.Connected);
            }
        }

        public void Reset()
        {
            SetState(ConnectionState.Disconnected);
        }

        private void ApplyDerivedFlags(ConnectionState state)
        {
            // Each listed state other than Authenticated clears the flag; a value not listed here
            // leaves it unchanged.
            switch (state)
            {
                case ConnectionState.Authenticated:
                    _isAuthenticated = true;
                    break;

                case ConnectionState.Disconnected:
                case ConnectionState.Connecting:
                case ConnectionState.Connected:
                case ConnectionState.Authenticating:
                case ConnectionState.Reconnecting:
                    _isAuthenticated = false;
                    break;
            }
        }
    }
}
