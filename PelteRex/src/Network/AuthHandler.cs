/*
 * Holds either user credentials (token, refresh token, user id) or a guest id, and builds the
 * socket connection URL that carries one of them inside a serialized Authenticate message as a
 * query parameter. BuildCurrentAuthUrl picks the URL form by the mode set by whichever Set method
 * ran last, so one of them must run first. When the server replies to authentication,
 * HandleAuthResponse records the result in the shared SocketState and raises OnAuthSuccess or
 * OnAuthFailed with a redacted reason.
 */
using System;
using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// Handles WebSocket authentication.
    /// </summary>
    public class AuthHandler
    {
        private readonly SocketState _state;
        private readonly JsonMessageSerializer _serializer;

        private string _token;
        private string _refreshToken;
        private int _userId;
        private string _guestId;
        /// <summary>
        /// Starts as None, the enum's first member, so BuildCurrentAuthUrl throws
        /// InvalidOperationException until a Set method has run.
        /// </summary>
        private AuthMode _authMode;

        public event Action OnAuthSuccess;
        public event Action<string> OnAuthFailed;

        /// <summary>
        /// Current authentication token.
        /// </summary>
        public string Token => _token;

        /// <summary>
        /// Current refresh token.
        /// </summary>
        public string RefreshToken => _refreshToken;

        /// <summary>
        /// Current user ID.
        /// </summary>
        public int UserId => _userId;

        public AuthHandler(SocketState state, JsonMessageSerializer serializer)
        {
            _state = state;
            _serializer = serializer;
        }

        /// <summary>
        /// Sets the authentication credentials.
        /// </summary>
        public void SetCredentials(string token, string refreshToken, int userId)
        {
            _token = token;
            _refreshToken = refreshToken;
            _userId = userId;
            // Each Set method clears the other mode's fields, so after either call only one kind
            // of credential is held.
            _guestId = null;
            _authMode = AuthMode.User;
        }

        /// <summary>
        /// Sets anonymous credentials for guest socket authentication.
        /// </summary>
        public void SetGuestCredentials(string guestId)
        {
            _guestId = guestId;
            _token = null;
            _refreshToken = null;
            _userId = 0;
            _authMode = AuthMode.Guest;
        }
        
        /// <summary>
        /// Builds the authentication URL with the serialized ObjectForSend.
        /// </summary>
        public string BuildAuthUrl(string baseUrl)
        {
            var authObj = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Authenticate,
                stateEnum = new[] { ObjectForSend.StateEnum.Authenticate },
                objectDataType = new List<string> { typeof(string).ToString() },
                objectData = new List<string> { _token }
            };

            // The message is serialized and then percent-escaped with Uri.EscapeDataString so
            // characters such as & and = in the JSON cannot end the query value early.
            var serialized = _serializer.Serialize(authObj);
            // Using Uri.EscapeDataString for URL encoding (safe approach)
            return $"{baseUrl}?objectForSend={Uri.EscapeDataString(serialized)}";
        }

        /// <summary>
        /// Same message as BuildAuthUrl, but with the given guest id as the single data item
        /// instead of the stored token.
        /// </summary>
        public string BuildGuestAuthUrl(string baseUrl, string guestId)
        {
            var authObj = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Authenticate,
                stateEnum = new[] { ObjectForSend.StateEnum.Authenticate },
                objectDataType = new List<string> { typeof(string).ToString() },
                objectData = new List<string> { guestId }
            };

            var serialized = _serializer.Serialize(authObj);
            return $"{baseUrl}?objectForSend={Uri.EscapeDataString(serialized)}";
        }

        public string BuildCurrentAuthUrl(string baseUrl)
        {
            // Guest mode passes the guest id stored by SetGuestCredentials, not one supplied by
            // the caller.
            switch (_authMode)
            {
                case AuthMode.User:
                    return BuildAuthUrl(baseUrl);
                case AuthMode.Guest:
                    return BuildGuestAuthUrl(baseUrl, _guestId);
                default:
                    throw new InvalidOperationException("Authentication context is not initialized.");
            }
        }

        /// <summary>
        /// Checks if a received message is an auth response.
        /// </summary>
        public bool IsAuthResponse(ObjectForSend message)
        {
            return message.todoEnum == ObjectForSend.TodoEnum.Authenticate;
        }

        /// <summary>
        /// Handles the server's authentication response.
        /// </summary>
        public void HandleAuthResponse(ObjectForSend objectForSend)
        {
            // Every reply here has todo 1; its response tells the outcome, as in the other socket
            // replies: none or id 200 is success, any other id a rejection.
            if (objectForSend.response == null || objectForSend.response.id == 200)
            {
                SelvoroLog.Log("[AuthHandler] Authentication successful");
                _state.SetAuthenticated(true);
                OnAuthSuccess?.Invoke();
            }
            else
            {
                // A rejection's reason is the first data item when there is one, otherwise a
                // generic message, and it is redacted before being passed to listeners; the log
                // line leaves it out.
                var reason = objectForSend.objectData?.Count > 0 ? objectForSend.objectData[0] : "Authentication failed";
                reason = RedactAuthFailure(reason);
                SelvoroLog.Error($"[AuthHandler] Authentication failed.");
                _state.SetAuthenticated(false);
                OnAuthFailed?.Invoke(reason);
            }
        }

        /// <summary>
        /// Returns the reason unchanged unless it is null, empty, contains "eyJ" or exceeds 180
        /// characters; each of those yields "Authentication failed".
        /// </summary>
        private static string RedactAuthFailure(string reason)
        {
            if (string.IsNullOrEmpty(reason))
            {
                return "Authentication failed";
            }

            if (reason.IndexOf("eyJ", StringComparison.Ordinal) >= 0 || reason.Length > 180)
            {
                return "Authentication failed";
            }

            return reason;
        }

        private enum AuthMode
        {
            None,
            User,
            Guest
        }
    }
}
