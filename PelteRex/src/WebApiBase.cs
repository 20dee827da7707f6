/*
 * Shared HTTP plumbing for the API clients, built on UnityWebRequest. The verb helpers all go
 * through ExecuteAsyncCore, which runs these steps in order: build the URL from an overridable
 * base address, read the user's access token when auth is required, serialize the body to JSON,
 * create the request and merge the headers. SendAndHandle and HandleResponseAsync then sort the
 * outcome into an ApiResult tagged with an ApiErrorKind. The legacy shims reduce that result to
 * value-or-null or a bool. Header overrides staged through an AsyncLocal are merged in
 * BuildHeaders, and image downloads take a separate path against the asset URL.
 */
using System;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class WebApiBase
{
    /// <summary>
    /// Captured once in the constructor. It is null when no manager is given, and then every API
    /// call returns a Configuration failure from BuildApiUrl.
    /// </summary>
    protected readonly NetworkConfigAsset netConfig;
    /// <summary>
    /// Kept so ResolveAuthToken reads the current token on each call instead of a copy taken at
    /// construction.
    /// </summary>
    protected readonly SelvoroManager selvoroManager;
    /// <summary>
    /// Unit is seconds, because it is assigned straight to UnityWebRequest.timeout.
    /// </summary>
    public const int DefaultTimeoutSeconds = 5;
    /// <summary>
    /// Used only by DownloadImageAsync, which does not take a timeout argument.
    /// </summary>
    public const int DefaultDownloadTimeoutSeconds = 10;

    protected WebApiBase(SelvoroManager selvoroManager)
    {
        this.selvoroManager = selvoroManager;
        netConfig = selvoroManager != null ? selvoroManager.networkConfig : null;
    }

    #region Public async verb-based helpers (primary API)

    /// <summary>
    /// Only GET exposes deserializeInBackground; the other verbs always deserialize on the calling
    /// thread.
    /// </summary>
    protected Task<ApiResult<T>> GetAsync<T>(string query, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default, string authOverride = null, bool deserializeInBackground = false)
        => ExecuteAsyncCore<T>(HttpVerbs.Get, query, null, requireAuth, timeout, ct, authOverride, deserializeInBackground);

    /// <summary>
    /// A non-null body goes through SerializeBody into UTF-8 JSON. A null body sends no upload at
    /// all.
    /// </summary>
    protected Task<ApiResult<T>> PostAsync<T>(string query, object body, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default, string authOverride = null)
        => ExecuteAsyncCore<T>(HttpVerbs.Post, query, body, requireAuth, timeout, ct, authOverride);

    protected Task<ApiResult<T>> PutAsync<T>(string query, object body, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default, string authOverride = null)
        => ExecuteAsyncCore<T>(HttpVerbs.Put, query, body, requireAuth, timeout, ct, authOverride);

    /// <summary>
    /// Passes no body, and CreateRequest never attaches an upload handler to DELETE anyway.
    /// </summary>
    protected Task<ApiResult<T>> DeleteAsync<T>(string query, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default, string authOverride = null)
        => ExecuteAsyncCore<T>(HttpVerbs.Delete, query, null, requireAuth, timeout, ct, authOverride);

    #endregion

    #region Legacy shims (preserved bool/null contract)

    /// <summary>
    /// Legacy-compatible GET. Returns the deserialized body, or <c>null</c> when the call failed
    /// (for any reason: network, auth, 4xx/5xx, deserialize). Callers that need the failure reason
    /// should migrate to <see cref="GetAsync{T}"/>.
    /// </summary>
    protected async Task<T> Get<T>(string query, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default) where T : class
    {
        // Every failure kind collapses to null here, so the caller cannot tell a timeout from a
        // 404.
        var result = await GetAsync<T>(query, requireAuth, timeout, ct);
        return result.IsSuccess ? result.Value : null;
    }

    /// <summary>
    /// Like <see cref="Get{T}"/> but performs JSON deserialization on a background thread via
    /// <see cref="System.Threading.Tasks.Task.Run{TResult}(System.Func{TResult})"/>. Use only for
    /// large payloads (MB+); the ceremony is not worth it for small responses.
    /// </summary>
    protected async Task<T> GetOffThread<T>(string query, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default) where T : class
    {
        // The result is the same as Get; only the thread that runs Serializer.Deserialize differs.
        var result = await GetAsync<T>(query, requireAuth, timeout, ct, deserializeInBackground: true);
        return result.IsSuccess ? result.Value : null;
    }

    protected async Task<T> Post<T>(string query, object body, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default) where T : class
    {
        var result = await PostAsync<T>(query, body, requireAuth, timeout, ct);
        return result.IsSuccess ? result.Value : null;
    }

    protected async Task<T> Put<T>(string query, object body, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default) where T : class
    {
        var result = await PutAsync<T>(query, body, requireAuth, timeout, ct);
        return result.IsSuccess ? result.Value : null;
    }

    /// <summary>
    /// Uses object as the type, so an empty 2xx body still counts as success in
    /// DeserializeSuccessAsync.
    /// </summary>
    protected async Task<bool> GetOk(string query, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default)
    {
        var result = await GetAsync<object>(query, requireAuth, timeout, ct);
        return result.IsSuccess;
    }

    /// <summary>
    /// Reports only success or failure; any response body is ignored.
    /// </summary>
    protected async Task<bool> Delete(string query, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default)
    {
        var result = await DeleteAsync<object>(query, requireAuth, timeout, ct);
        return result.IsSuccess;
    }

    #endregion

    #region Multipart (file upload) support

    /// <summary>
    /// Sends a multipart/form-data POST.
    /// </summary>
    protected async Task<ApiResult<T>> PostMultipartAsync<T>(string query, List<IMultipartFormSection> form, bool requireAuth = true, int timeout = DefaultTimeoutSeconds, CancellationToken ct = default, string authOverride = null)
    {
        // A null form throws instead of returning a Fail result, unlike every other bad input in
        // this class.
        if (form == null) throw new ArgumentNullException(nameof(form));

        // Same URL and token checks as ExecuteAsyncCore, so a missing config or token returns
        // before anything is sent.
        if (!TryBuildApiUrl(query, out var url, out var urlError))
            return ApiResult<T>.Fail(ApiErrorKind.Configuration, urlError);

        string authToken = null;
        if (requireAuth)
        {
            try
            {
                authToken = ResolveAuthToken();
                if (string.IsNullOrEmpty(authToken))
                    return ApiResult<T>.Fail(ApiErrorKind.Configuration, "Authentication required but no token is available");
            }
            catch (Exception ex)
            {
                return ApiResult<T>.Fail(ApiErrorKind.Configuration, ex.Message);
            }
        }

        // UnityWebRequest.Post with form sections builds the multipart body and its boundary
        // Content-Type itself, so no JSON upload handler is set.
        using var request = UnityWebRequest.Post(url, form);
        request.timeout = timeout;
        // Needed so HandleResponseAsync can read downloadHandler.text for both success and error
        // bodies.
        request.downloadHandler = new DownloadHandlerBuffer();

        // Staged headers and authOverride apply here in the same way as for JSON calls.
        var headers = BuildHeaders(requireAuth, authToken, authOverride);
        ApplyHeadersToRequest(request, headers);

        return await SendAndHandle<T>(request, HttpVerbs.Post, url, ct);
    }

    #endregion

    #region Core execution

    /// <summary>
    /// Each step before sending returns ApiErrorKind.Configuration without touching the network:
    /// bad URL, missing token, or a body that cannot be serialized.
    /// </summary>
    private async Task<ApiResult<T>> ExecuteAsyncCore<T>(HttpVerbs method, string query, object body, bool requireAuth, int timeout, CancellationToken ct, string authOverride = null, bool deserializeInBackground = false)
    {
        if (!TryBuildApiUrl(query, out var url, out var urlError))
            return ApiResult<T>.Fail(ApiErrorKind.Configuration, urlError);

        string authToken = null;
        if (requireAuth)
        {
            try
            {
                authToken = ResolveAuthToken();
                // With no token (null manager, user data or token object, or an empty string), the
                // request is never sent.
                if (string.IsNullOrEmpty(authToken))
                    return ApiResult<T>.Fail(ApiErrorKind.Configuration, "Authentication required but no token is available");
            }
            catch (Exception ex)
            {
                return ApiResult<T>.Fail(ApiErrorKind.Configuration, ex.Message);
            }
        }

        byte[] bodyData = null;
        if (body != null)
        {
            // A serializer exception becomes a Configuration failure instead of propagating to the
            // caller.
            try { bodyData = SerializeBody(body); }
            catch (Exception ex) { return ApiResult<T>.Fail(ApiErrorKind.Configuration, $"Failed to serialize request body: {ex.Message}"); }
        }

        // The using declaration disposes the request when this method returns, after the response
        // has been fully read.
        using var request = CreateRequest(method, url, bodyData, timeout);
        var headers = BuildHeaders(requireAuth, authToken, authOverride);
        ApplyHeadersToRequest(request, headers);

        return await SendAndHandle<T>(request, method, url, ct, deserializeInBackground);
    }

    /// <summary>
    /// Resolves the API base URL that <see cref="GetAsync{T}"/>, <see cref="PostAsync{T}"/>, etc. send requests to.
    /// Override in API-family subclasses to route to a different backend (e.g. the analytics host).
    /// </summary>
    protected virtual string GetApiBaseUrl()
    {
        // The default target. AnalyticsApi overrides this to send its requests to a different
        // host.
        return netConfig?.FullWebApiUrl;
    }

    /// <summary>
    /// Turns BuildApiUrl's exceptions into an out message so that callers can return a Fail result.
    /// </summary>
    private bool TryBuildApiUrl(string query, out string url, out string error)
    {
        try
        {
            url = BuildApiUrl(query);
            error = null;
            return true;
        }
        catch (Exception ex)
        {
            url = null;
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// For example, base "root/" and query "/api/v2/bots" give "root/api/v2/bots", while a null
    /// query gives "root/".
    /// </summary>
    private string BuildApiUrl(string query)
    {
        if (netConfig == null)
            throw new ApiConfigurationException("NetworkConfig is not assigned");

        string baseAddress = GetApiBaseUrl() ?? string.Empty;
        string normalizedQuery = query ?? string.Empty;

        // A null base has already become empty on the line above, so both null and blank end here.
        if (string.IsNullOrWhiteSpace(baseAddress))
            throw new ApiConfigurationException("API base address is not configured");

        // Trimming both sides gives exactly one slash at the join, whatever slashes each side
        // carries.
        string baseTrimmed = baseAddress.TrimEnd('/');
        string queryTrimmed = normalizedQuery.TrimStart('/');

        return $"{baseTrimmed}/{queryTrimmed}";
    }

    private string ResolveAuthToken()
    {
        // Any missing link in the chain yields null, which the callers treat as "no token
        // available".
        return selvoroManager?.userData?.token?.AccessToken;
    }

    /// <summary>
    /// Authorization precedence: authOverride beats a staged header, which beats the user token.
    /// With staged A, user token B and override C, C is sent; without C, A is sent; with neither, B
    /// is sent.
    /// </summary>
    private Dictionary<string, string> BuildHeaders(bool requireAuth, string explicitAuthToken, string authOverride = null)
    {
        // Case-insensitive, so a staged "authorization" key still blocks the default token in the
        // ContainsKey check below.
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Accept", "application/json" }
        };

        // Pick up any per-flow header overrides for this logical API call. They are
        // typically set right before awaiting the request inside an *Async method
        // (e.g. UseBearerToken(token)) and consumed here -- one attempt only. Null the
        // async-local after consumption so nothing leaks into later calls on the same flow.
        var pending = _pendingHeaders.Value;
        if (pending != null)
        {
            foreach (var kv in pending) headers[kv.Key] = kv.Value;
            // Cleared in the current async context after copying, so a later BuildHeaders call in
            // this same context does not apply the entries again.
            _pendingHeaders.Value = null;
        }

        // Only inject the default user token when the caller did not already override Authorization.
        if (requireAuth && !headers.ContainsKey("Authorization") && !string.IsNullOrEmpty(explicitAuthToken))
        {
            // Only added when requireAuth is true. Unauthenticated calls carry no user token
            // unless one was staged or given as an override.
            headers["Authorization"] = $"Bearer {explicitAuthToken}";
        }

        // Explicit per-call override wins over everything else.
        if (!string.IsNullOrEmpty(authOverride))
        {
            headers["Authorization"] = $"Bearer {authOverride}";
        }

        return headers;
    }

    private void ApplyHeadersToRequest(UnityWebRequest request, Dictionary<string, string> headers)
    {
        foreach (var kv in headers)
            request.SetRequestHeader(kv.Key, kv.Value);
    }

    /// <summary>
    /// Only Get, Post, Put, Delete and Patch are handled; any other HttpVerbs value throws
    /// ApiConfigurationException.
    /// </summary>
    private UnityWebRequest CreateRequest(HttpVerbs method, string url, byte[] bodyData, int timeout)
    {
        UnityWebRequest request;

        switch (method)
        {
            case HttpVerbs.Get:
                request = UnityWebRequest.Get(url);
                break;
            case HttpVerbs.Post:
            case HttpVerbs.Put:
            case HttpVerbs.Delete:
            case HttpVerbs.Patch:
                // Non-GET requests are built by hand so that the upload handler can be attached
                // below with a JSON content type.
                request = new UnityWebRequest { url = url, method = method switch
                {
                    HttpVerbs.Post => "POST",
                    HttpVerbs.Put => "PUT",
                    HttpVerbs.Delete => "DELETE",
                    HttpVerbs.Patch => "PATCH",
                    _ => "GET"
                } };
                break;
            default:
                throw new ApiConfigurationException($"Unsupported HTTP method: {method}");
        }

        request.timeout = timeout;
        request.downloadHandler = new DownloadHandlerBuffer();

        // DELETE never gets a body, even if bodyData is non-null.
        if (bodyData != null && (method == HttpVerbs.Post || method == HttpVerbs.Put || method == HttpVerbs.Patch))
        {
            var uploadHandler = new UploadHandlerRaw(bodyData);
            uploadHandler.contentType = "application/json";
            request.uploadHandler = uploadHandler;
        }

        return request;
    }

    /// <summary>
    /// Serializer chooses the JSON format, and the string is then encoded as UTF-8 bytes for
    /// UploadHandlerRaw.
    /// </summary>
    private byte[] SerializeBody(object body)
    {
        string json = Serializer.Serialize(body);
        return System.Text.Encoding.UTF8.GetBytes(json);
    }

    private async Task<ApiResult<T>> SendAndHandle<T>(UnityWebRequest request, HttpVerbs method, string url, CancellationToken ct, bool deserializeInBackground = false)
    {
        // A token that is already cancelled short-circuits with HTTP status 0, before the request
        // is sent.
        if (ct.IsCancellationRequested)
            return ApiResult<T>.Fail(ApiErrorKind.Cancelled, "Request cancelled by caller", 0, null);

        // On cancellation the request is aborted. Disposing the registration when the method exits
        // stops a late Abort on a finished request.
        using var ctr = ct.CanBeCanceled ? ct.Register(static state => ((UnityWebRequest)state).Abort(), request) : default;

        try
        {
            // Exceptions thrown while sending or awaiting go to MapExceptionToResult instead of
            // reaching the caller.
            await request.SendWebRequest();
        }
        catch (Exception ex)
        {
            // The request is disposed here and again by the caller's using declaration.
            request.Dispose();
            return MapExceptionToResult<T>(ex, ct);
        }

        // A completed send, even one with a 4xx or 5xx status, is classified by
        // HandleResponseAsync.
        return await HandleResponseAsync<T>(request, method, url, ct, deserializeInBackground);
    }

    private async Task<ApiResult<T>> HandleResponseAsync<T>(UnityWebRequest request, HttpVerbs method, string url, CancellationToken ct, bool deserializeInBackground)
    {
        // Status and body are read before the cancellation check, so a cancelled result still
        // carries whatever the server returned.
        long status = request.responseCode;
        string responseText = request.downloadHandler != null ? request.downloadHandler.text : null;

        // Cancellation wins over any status, so an aborted request is reported as Cancelled and
        // not as a network error.
        if (ct.IsCancellationRequested)
            return ApiResult<T>.Fail(ApiErrorKind.Cancelled, "Request cancelled by caller", status, responseText);

        // 2xx: accept when Unity reports success, or for an empty 204.
        if (status >= 200 && status < 300)
        {
            // For example, a 204 with an empty body is accepted even if Unity's result is not
            // Success. A 200 whose result is not Success is classified as a transport failure.
            bool success = request.result == UnityWebRequest.Result.Success || (status == 204 && string.IsNullOrEmpty(responseText));
            if (!success)
            {
                return ApiResult<T>.Fail(ClassifyTransportFailure(request, status), request.error ?? "(no error message)", status, responseText);
            }

            return await DeserializeSuccessAsync<T>(method, url, status, responseText, deserializeInBackground);
        }

        // Non-2xx: build an informative error with the server body token (server-specific JSON).
        if (status == 401 || status == 403)
        {
            // 401 and 403 map to ApiErrorKind.Auth. Only the error code is logged, and the message
            // comes from the server body when one is present.
            TryReadV2Error(responseText, out var authCode, out var authMessage, out var authTraceId);
            SelvoroLog.Warning($"[WebApi] {method} {SafeUrl(url)} auth failed (HTTP {status}) code={authCode}");
            return ApiResult<T>.Fail(ApiErrorKind.Auth, authMessage ?? "Authentication failed", status, responseText, authCode, authTraceId);
        }

        if (status >= 400)
        {
            // Every other status of 400 or above maps to ApiErrorKind.Http and carries any
            // Retry-After delay, so the caller can back off.
            TryReadV2Error(responseText, out var errorCode, out var errorMessage, out var traceId);
            SelvoroLog.Warning($"[WebApi] {method} {SafeUrl(url)} HTTP {status} code={errorCode}");
            return ApiResult<T>.Fail(ApiErrorKind.Http, errorMessage ?? $"HTTP {status}", status, responseText, errorCode, traceId, TryParseRetryAfterSeconds(request));
        }

        // 3xx or other unusual: fall through as a transport/hard failure so the caller sees the
        // actual signal from Unity.
        if (request.result != UnityWebRequest.Result.Success)
        {
            // Reached only for statuses below 200 or from 300 to 399. Unity's own failure result
            // decides between this and deserializing.
            return ApiResult<T>.Fail(ClassifyTransportFailure(request, status), request.error ?? "(no error message)", status, responseText);
        }

        return await DeserializeSuccessAsync<T>(method, url, status, responseText, deserializeInBackground);
    }

    private async Task<ApiResult<T>> DeserializeSuccessAsync<T>(HttpVerbs method, string url, long status, string text, bool deserializeInBackground)
    {
        // String results skip JSON entirely. The raw text is returned, and a null body becomes "".
        if (typeof(T) == typeof(string))
            return ApiResult<T>.Ok((T)(object)(text ?? string.Empty), status, text);

        // An empty body with object as the type, or with status 204, returns default(T) as a
        // success. Any other typed call fails with Deserialization.
        if (string.IsNullOrEmpty(text))
        {
            // An empty body is accepted for untyped calls and for 204; typed responses
            // with an empty body are reported as a deserialization failure.
            if (typeof(T) == typeof(object) || status == 204)
                return ApiResult<T>.Ok(default(T), status, text);

            return ApiResult<T>.Fail(ApiErrorKind.Deserialization, "Empty response body", status, text);
        }

        try
        {
            T deserialized;

            if (deserializeInBackground)
            {
                // Deserialization is handed off to the thread pool so the main thread is not blocked.
                deserialized = await Task.Run(() => Serializer.Deserialize<T>(text));
            }
            else
            {
                // Without the background flag, deserialization blocks the awaiting thread for the
                // whole payload.
                deserialized = Serializer.Deserialize<T>(text);
            }

            return ApiResult<T>.Ok(deserialized, status, text);
        }
        catch (Exception ex)
        {
            // Only the URL without its query string is logged, never the body.
            SelvoroLog.Error($"[WebApi] {method} {SafeUrl(url)} deserialize failed: {ex.Message}");
            return ApiResult<T>.Fail(ApiErrorKind.Deserialization, $"Failed to deserialize response: {ex.Message}", status, text);
        }
    }

    /// <summary>
    /// Reads the server's error JSON. Returns true only when at least one of code, msg or status is
    /// non-zero or non-empty, and leaves 0 and null when nothing could be read.
    /// </summary>
    private static bool TryReadV2Error(string text, out int code, out string msg, out string traceId)
    {
        code = 0;
        msg = null;
        traceId = null;
        if (string.IsNullOrEmpty(text)) return false;

        try
        {
            var errorBody = Serializer.Deserialize<ApiV2ErrorBody>(text);
            if (errorBody == null) return false;

            code = errorBody.code;
            // An empty msg falls back to title, so either field can carry the human-readable
            // message.
            msg = string.IsNullOrEmpty(errorBody.msg) ? errorBody.title : errorBody.msg;
            traceId = errorBody.traceId;
            return code != 0 || !string.IsNullOrEmpty(msg) || errorBody.status != 0;
        }
        catch
        {
            // A non-JSON error body, such as an HTML error page, is ignored, and the callers fall
            // back to their default messages.
            return false;
        }
    }

    /// <summary>
    /// A cancelled caller token or any OperationCanceledException maps to Cancelled; anything else
    /// maps to Unknown. Neither carries an HTTP status.
    /// </summary>
    private static ApiResult<T> MapExceptionToResult<T>(Exception ex, CancellationToken ct)
    {
        if (ct.IsCancellationRequested)
            return ApiResult<T>.Fail(ApiErrorKind.Cancelled, ex.Message);
        if (ex is OperationCanceledException)
            return ApiResult<T>.Fail(ApiErrorKind.Cancelled, ex.Message);

        return ApiResult<T>.Fail(ApiErrorKind.Unknown, ex.Message);
    }

    private static ApiErrorKind ClassifyTransportFailure(UnityWebRequest request, long status)
    {
        // UnityWebRequest exposes no dedicated timeout result, so the error string is matched;
        // everything else is reported as a generic network failure.
        if (request.result == UnityWebRequest.Result.ConnectionError)
        {
            // For example, a ConnectionError whose message contains "Timeout" in any letter case
            // maps to ApiErrorKind.Timeout.
            if (!string.IsNullOrEmpty(request.error) && request.error.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0)
                return ApiErrorKind.Timeout;
            return ApiErrorKind.Network;
        }

        // Protocol and data-processing errors also land here as Network, whatever the status.
        return ApiErrorKind.Network;
    }

    #endregion

    #region Asset (image) download — returns byte[]

    /// <summary>
    /// Marked as an error, so any call site fails to compile; the body only guards reflection or
    /// late-bound calls.
    /// </summary>
    [Obsolete("Use DownloadImageAsync instead. The synchronous version causes main-thread deadlock.", true)]
    public byte[] DownloadImage(string imagePath)
    {
        throw new NotSupportedException("DownloadImage causes a main-thread deadlock. Use DownloadImageAsync instead. See the method documentation for details.");
    }

    /// <summary>
    /// Unlike the ApiResult helpers, this returns null on failure and a cancelled task on
    /// cancellation, and it never requires auth.
    /// </summary>
    public Task<byte[]> DownloadImageAsync(string imagePath, CancellationToken ct = default)
    {
        string url = BuildAssetUrl(imagePath);

        var request = UnityWebRequest.Get(url);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.timeout = DefaultDownloadTimeoutSeconds;

        // Continuations of awaiting code are queued instead of running inline inside Unity's
        // completed callback.
        var tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Unlike SendAndHandle there is no using declaration here; the registration is disposed in
        // the completion callback.
        var ctr = ct.CanBeCanceled ? ct.Register(static state => ((UnityWebRequest)state).Abort(), request) : default;

        // The request and the registration stay alive until this callback runs, and the callback
        // disposes both.
        request.SendWebRequest().completed += _ =>
        {
            try
            {
                // Checked first, so a request aborted by the token ends as Canceled even though
                // its result is an error.
                if (ct.IsCancellationRequested) { tcs.TrySetCanceled(); return; }

                if (request != null && request.result == UnityWebRequest.Result.Success)
                {
                    var data = request.downloadHandler?.data;
                    // The result can be null if the download handler is missing; an empty response
                    // gives an empty array.
                    tcs.TrySetResult(data);
                }
                else
                {
                    if (request != null)
                        SelvoroLog.Warning($"[WebApi] DownloadImageAsync failed: {request.error} (Code: {request.responseCode}) url={SafeUrl(url)}");
                    else
                        SelvoroLog.Warning($"[WebApi] DownloadImageAsync: Request disposed before completion. url={SafeUrl(url)}");
                    // Failures resolve to null instead of faulting, so callers must check for null
                    // instead of catching.
                    tcs.TrySetResult(null);
                }
            }
            finally
            {
                request?.Dispose();
                ctr.Dispose();
            }
        };

        return tcs.Task;
    }

    private string BuildAssetUrl(string imagePath)
    {
        // Without a config, the path is used as it is, and a null path becomes "".
        if (netConfig == null) return imagePath ?? string.Empty;
        string baseAddress = netConfig.FullAssetUrl ?? string.Empty;
        // A null or empty path returns the bare asset base address.
        if (string.IsNullOrEmpty(imagePath)) return baseAddress;
        if (imagePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || imagePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return imagePath;

        return baseAddress.TrimEnd('/') + "/" + imagePath.TrimStart('/');
    }

    #endregion

    #region Utility

    /// <summary>
    /// Strips the query string from a URL before logging to prevent accidental leakage of
    /// credentials and tokens in debug output. Query strings carrying secrets are the single
    /// most common way tokens end up in shared logs.
    /// </summary>
    private static string SafeUrl(string url)
    {
        // For example, "a/b?token=x" is logged as "a/b", and a URL without '?' is returned
        // unchanged.
        if (string.IsNullOrEmpty(url)) return url;
        int q = url.IndexOf('?');
        return q >= 0 ? url.Substring(0, q) : url;
    }

    /// <summary>
    /// AsyncLocal carrier for per-flow header overrides (Authorization, Content-Type, etc.).
    /// Set by public helpers like <see cref="UseBearerToken"/> within an async method right
    /// before awaiting an API call; consumed once inside <see cref="BuildHeaders"/>.
    /// </summary>
    private static readonly AsyncLocal<Dictionary<string, string>> _pendingHeaders = new AsyncLocal<Dictionary<string, string>>();

    /// <summary>
    /// Stage a Bearer token for the next outgoing request on this logical async flow only.
    /// The header is consumed by the very next API call dispatched from the same AsyncLocal
    /// context, and does NOT leak into concurrent or subsequent requests.
    /// </summary>
    protected void UseBearerToken(string token)
    {
        // A null or empty token stages nothing, and any earlier staged header is left in place.
        if (string.IsNullOrEmpty(token)) return;
        SetPendingHeader("Authorization", $"Bearer {token}");
    }

    /// <summary>
    /// Stages a JSON Content-Type header for the next outgoing request on the current async flow.
    /// </summary>
    [Obsolete("Headers are now built per request. Set the Authorization header through the auth flow on the base class instead, or refactor to use the new HttpMethod-typed helpers.")]
    protected void AddHeaderContentType()
    {
        // JSON requests already get a content type from the upload handler in CreateRequest. This
        // pending value is added as a separate request header.
        SetPendingHeader("Content-Type", "application/json");
    }

    /// <summary>
    /// Alias of <see cref="UseBearerToken"/>.
    /// </summary>
    [Obsolete("Use UseBearerToken(string) instead. Alias kept for backward compatibility.")]
    protected void AddHeaderAuthorization(string token)
    {
        UseBearerToken(token);
    }

    [Obsolete("Headers are now built per request. This call is a no-op apart from clearing any pending header overrides for the current flow.")]
    protected void ClearHeaders()
    {
        // Drops every staged header for the current async context, not only the Authorization
        // header.
        _pendingHeaders.Value = null;
    }

    /// <summary>
    /// The first call in a context creates the dictionary. Later calls add to that same instance,
    /// and a repeated key, in any letter case, replaces the earlier value.
    /// </summary>
    private static void SetPendingHeader(string key, string value)
    {
        var current = _pendingHeaders.Value;
        if (current == null)
        {
            current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _pendingHeaders.Value = current;
        }
        current[key] = value;
    }

    #endregion

    #region Retry helpers

    /// <summary>
    /// Accepts both forms of Retry-After: a number of seconds or an HTTP date. Returns null when
    /// the header is absent or cannot be parsed.
    /// </summary>
    private static int? TryParseRetryAfterSeconds(UnityWebRequest request)
    {
        try
        {
            var header = request.GetResponseHeader("Retry-After");
            if (string.IsNullOrWhiteSpace(header)) return null;
            // For example, "120" gives 120, and a negative value such as "-5" is clamped to 0.
            if (int.TryParse(header.Trim(), out var seconds))
                return seconds < 0 ? 0 : seconds;
            // A date 30.2 seconds in the future gives 31 after rounding up, and a date in the past
            // gives 0.
            if (DateTimeOffset.TryParse(header, out var date))
            {
                var delta = (date - DateTimeOffset.UtcNow).TotalSeconds;
                if (delta < 0) return 0;
                return (int)Math.Ceiling(delta);
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    #endregion
}
