/*
 * Defines the values that pass between providers and callers: StoreError describes a failure,
 * PurchaseResult describes a single purchase, and StoreOperationResult wraps any provider call
 * with a success flag, data and an error. Error fields are never left null by the factory methods,
 * because null inputs are replaced with an Unknown error. PurchasePayload builds the small JSON
 * string passed to a purchase.
 */
using System;

namespace PelteRex.Domain.StoreCore
{
    [Serializable]
    public sealed class StoreError
    {
        public StoreErrorCode Code;
        public string Message;
        public string RawMessage;

        /// <summary>
        /// A success is encoded as the None code, so an error object also represents "no error".
        /// </summary>
        public bool IsSuccess => Code == StoreErrorCode.None;
        public bool IsCancelled => Code == StoreErrorCode.Cancelled;

        public static StoreError None() => new StoreError
        {
            Code = StoreErrorCode.None,
            Message = string.Empty
        };

        public static StoreError From(StoreErrorCode code, string message, string raw = null)
        {
            return new StoreError
            {
                Code = code,
                Message = string.IsNullOrEmpty(message) ? code.ToString() : message,
                RawMessage = raw
            };
        }

        public override string ToString()
        {
            // Gives "Unsupported: msg", or "Unsupported: msg (raw)" when a raw message is present.
            return string.IsNullOrEmpty(RawMessage)
                ? $"{Code}: {Message}"
                : $"{Code}: {Message} ({RawMessage})";
        }
    }

    [Serializable]
    public sealed class PurchaseResult
    {
        public bool Success;
        public bool IsRestored;
        public string UnifiedProductId;
        public string Sku;
        public string OrderId;
        public string PurchaseToken;
        public string Payload;
        public string Receipt;
        public string Signature;
        public long PurchasedAtUnixMs;
        public StoreError Error;
        public string RawMessage;

        public static PurchaseResult Failed(string unifiedProductId, StoreError error)
        {
            return new PurchaseResult
            {
                Success = false,
                UnifiedProductId = unifiedProductId,
                Error = error ?? StoreError.From(StoreErrorCode.Unknown, "Unknown store error")
            };
        }
    }

    public sealed class StoreOperationResult<T>
    {
        public bool Success;
        public T Data;
        public StoreError Error;

        /// <summary>
        /// On success Error is still set, to a None error, so callers can read Error.Code without a
        /// null check.
        /// </summary>
        public static StoreOperationResult<T> Ok(T data) => new StoreOperationResult<T>
        {
            Success = true,
            Data = data,
            Error = StoreError.None()
        };

        /// <summary>
        /// Data keeps its default value on failure.
        /// </summary>
        public static StoreOperationResult<T> Fail(StoreError error) => new StoreOperationResult<T>
        {
            Success = false,
            Error = error ?? StoreError.From(StoreErrorCode.Unknown, "Unknown store error")
        };
    }

    public static class PurchasePayload
    {
        /// <summary>
        /// Builds the JSON by concatenation, e.g. userId "u1" and no session give
        /// {"userId":"u1","sessionId":"","timestamp":&lt;now in ms&gt;}; missing values become
        /// empty strings, never omitted keys.
        /// </summary>
        public static string Create(string userId, string sessionId)
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            return "{"
                   + (string.IsNullOrEmpty(userId)
                       ? "\"userId\":\"\","
                       : "\"userId\":\"" + Escape(userId) + "\",")
                   + (string.IsNullOrEmpty(sessionId)
                       ? "\"sessionId\":\"\","
                       : "\"sessionId\":\"" + Escape(sessionId) + "\",")
                   + "\"timestamp\":" + timestamp
                   + "}";
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Backslashes are doubled first; doing it after the other replacements would double
            // the backslashes those replacements add.
            return value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n")
                .Replace("\t", "\\t");
        }
    }
}
