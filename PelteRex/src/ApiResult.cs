/*
 * Carries the outcome of one API call as an immutable value: Ok stores the value and status with
 * IsSuccess true, while Fail leaves Value at default(T) and records the error kind, message,
 * status and server details. The constructor is private, so callers build results through these
 * two factories. ToString gives a short Ok or Fail form for logs. ApiConfigurationException is a
 * plain Exception subclass with message and inner-exception constructors.
 */
using System;

/// <summary>
/// Outcome of a typed API call: either a value or an error description
/// (kind, HTTP status, server error code, trace id, retry hint).
/// </summary>
public readonly struct ApiResult<T>
{
    public T Value { get; }
    public bool IsSuccess { get; }
    public ApiErrorKind ErrorKind { get; }
    /// <summary>
    /// Ok sets this to 200 unless a status is passed, and Fail sets it to 0, so 0 can stand for a
    /// failure that carried no HTTP status.
    /// </summary>
    public long HttpStatus { get; }
    public string Error { get; }
    public string RawResponse { get; }
    public int ErrorCode { get; }
    public string TraceId { get; }
    public int? RetryAfterSeconds { get; }

    private ApiResult(T value, bool ok, ApiErrorKind kind, long status, string error, string raw,
        int errorCode = 0, string traceId = null, int? retryAfterSeconds = null)
    {
        Value = value;
        IsSuccess = ok;
        ErrorKind = kind;
        HttpStatus = status;
        Error = error;
        RawResponse = raw;
        ErrorCode = errorCode;
        TraceId = traceId;
        RetryAfterSeconds = retryAfterSeconds;
    }

    /// <summary>
    /// A success still takes a retry hint, while ErrorCode stays 0 and Error and TraceId stay null.
    /// </summary>
    public static ApiResult<T> Ok(T value, long status = 200, string raw = null, int? retryAfterSeconds = null)
        => new ApiResult<T>(value, true, ApiErrorKind.None, status, null, raw, 0, null, retryAfterSeconds);

    public static ApiResult<T> Fail(ApiErrorKind kind, string error, long status = 0, string raw = null,
        int errorCode = 0, string traceId = null, int? retryAfterSeconds = null)
        => new ApiResult<T>(default, false, kind, status, error, raw, errorCode, traceId, retryAfterSeconds);

    public override string ToString()
    {
        // A default-initialized ApiResult also has IsSuccess false, so it prints in the Fail form.
        if (!IsSuccess)
            return $"ApiResult<{typeof(T).Name}>.Fail({ErrorKind}, status={HttpStatus}, error={Error})";
        return $"ApiResult<{typeof(T).Name}>.Ok(status={HttpStatus})";
    }
}

/// <summary>Thrown when the API client is not configured correctly.</summary>
public class ApiConfigurationException : Exception
{
    public ApiConfigurationException(string message)
        : base(message) { }

    public ApiConfigurationException(string message, Exception inner)
        : base(message, inner) { }
}
