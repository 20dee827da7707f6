/*
 * Wraps the authenticated user endpoints on top of WebApiBase's GetAsync, PutAsync, PostAsync and
 * PostMultipartAsync, which return an ApiResult carrying success, value, error kind and HTTP
 * status. Most methods turn that result into a plain value: null or false on failure, after
 * LogIfUnexpected has warned about anything but a cancellation. User lookups tag returned users as
 * TypeUser.LoginedUser, and lookups of the player's own id are redirected to the /me route.
 * Profile and settings updates change local state only after the server accepts them, replacing
 * userData.user and saving it to file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Selvoro.Model.Friend;

/// <summary>
/// Profile, settings, picture and session calls for the signed-in player; every request is
/// authenticated.
/// </summary>
public class UserApi : WebApiBase
{
    /// <summary>
    /// selvoroManager is passed to the base and later read for the current user's id, token and
    /// file manager.
    /// </summary>
    public UserApi(SelvoroManager selvoroManager) : base(selvoroManager) { }

    public async Task<User> GetMeAsync(CancellationToken ct = default)
    {
        var result = await GetAsync<User>("/api/v2/users/me", requireAuth: true, ct: ct);
        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return null;
        }

        var user = result.Value;
        if (user != null)
        {
            // Marks the user as logged in before returning; a null Value on success is returned as
            // null.
            user.typeUser = TypeUser.LoginedUser;
        }
        return user;
    }

    public async Task<User> GetUserById(int userId, CancellationToken ct = default)
    {
        // Both ids default to 0 when any link in the chain is null; the userId != 0 guard below
        // keeps an unknown id from matching them.
        int myId = selvoroManager?.userData?.user?.Id ?? 0;
        int myTokenId = selvoroManager?.userData?.token?.UserId ?? 0;

        // For example, with no cached user but a token UserId of 42, asking for 42 goes to
        // GetMeAsync and the /me route instead of the by-id route.
        if (userId != 0 && (userId == myId || userId == myTokenId))
        {
            return await GetMeAsync(ct);
        }

        var result = await GetAsync<User>(ApiRoutes.UsersV2ById(userId), requireAuth: true, ct: ct);
        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return null;
        }

        var user = result.Value;
        if (user != null)
        {
            user.typeUser = TypeUser.LoginedUser;
        }
        return user;
    }

    public Task<List<UserGameLevel>> GetUserGameLevels(int userId, CancellationToken ct = default)
        => GetUserGameLevelsInternal(userId, ct, deserializeInBackground: false);

    /// <summary>
    /// Shared by the two public entry points; deserializeInBackground is passed through to GetAsync
    /// unchanged.
    /// </summary>
    private async Task<List<UserGameLevel>> GetUserGameLevelsInternal(int userId, CancellationToken ct, bool deserializeInBackground)
    {
        var result = await GetAsync<List<UserGameLevel>>(
            ApiRoutes.UsersV2GameLevels(userId),
            requireAuth: true,
            ct: ct,
            deserializeInBackground: deserializeInBackground);

        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return null;
        }

        return result.Value;
    }

    public Task<List<UserGameLevel>> GetCurrentUserGameLevels(CancellationToken ct = default)
    {
        // The token's UserId is used only when the user object chain is null; if neither is known,
        // the request goes out for id 0.
        int userId = selvoroManager?.userData?.user?.Id
                  ?? selvoroManager?.userData?.token?.UserId
                  ?? 0;
        return GetUserGameLevelsInternal(userId, ct, deserializeInBackground: true);
    }

    public async Task<bool> UpdateUser(User user, CancellationToken ct = default)
    {
        // Only these six profile fields are sent; a null user sends all of them as null.
        var updateMeRequest = new UpdateMeRequest
        {
            username = user?.Username,
            name = user?.Name,
            birthDate = user?.BirthDate,
            gender = user?.Gender,
            avatar = user?.Avatar,
            description = user?.Description
        };

        var result = await PutAsync<object>("/api/v2/users/me", updateMeRequest, requireAuth: true, ct: ct);
        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return false;
        }

        // The cached user and the saved file are replaced only after the server accepts, so a
        // failed request leaves both untouched.
        selvoroManager.userData.user = user;
        selvoroManager.fileManagerController.fileManager.SaveUserOnFile(user);
        return true;
    }

    public async Task<bool> UpdateSetting(User user, CancellationToken ct = default)
    {
        // Sends only the sound and music settings, yet the whole user object becomes the cached
        // and saved copy.
        var req = new { soundEffect = user.SoundEffect, music = user.Music };
        var result = await PutAsync<object>("/api/v2/users/me/settings", req, requireAuth: true, ct: ct);
        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return false;
        }

        selvoroManager.userData.user = user;
        selvoroManager.fileManagerController.fileManager.SaveUserOnFile(user);
        return true;
    }

    public async Task<User> UpdateUserPhoneNumber(User user, CancellationToken ct = default)
    {
        // Sends the full user object and returns the User from the response, or null on failure;
        // no local state is updated.
        var result = await PutAsync<User>("/api/v2/auth/otp/send/phone", user, requireAuth: true, ct: ct);
        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return null;
        }
        return result.Value;
    }

    public async Task<User> UpdateUserEmail(User user, CancellationToken ct = default)
    {
        // Same flow as the phone variant, against the email route.
        var result = await PutAsync<User>("/api/v2/auth/otp/send/email", user, requireAuth: true, ct: ct);
        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return null;
        }
        return result.Value;
    }

    public async Task<bool> AddSession(int? bundleVersionCode = null, string deviceGuid = null, CancellationToken ct = default)
    {
        // Only the bundle version code goes into the request body.
        var request = new AddSessionV2Request
        {
            bundleVersionCode = bundleVersionCode,
        };

        var result = await PostAsync<object>("/api/v2/users/me/sessions", request, requireAuth: true, ct: ct);
        // Returns true on success; on failure the warning is logged and the passed false is
        // returned.
        return LogIfUnexpectedAndReturn(result, false);
    }

    public async Task<bool> UpdateProfileImage(Texture2D texture, CancellationToken ct = default)
    {
        if (texture == null)
        {
            SelvoroLog.Error("[UserApi] UpdateProfileImage called with null texture");
            return false;
        }

        // The PNG goes in a form field named "file", with a file name built from the cached user's
        // id, e.g. 42.png.
        var form = new List<IMultipartFormSection>
        {
            new MultipartFormFileSection("file", texture.EncodeToPNG(), $"{selvoroManager.userData.user.Id}.png", "image/png"),
        };

        var result = await PostMultipartAsync<object>("/api/User/ProfileImageUpload", form, requireAuth: true, ct: ct);
        return LogIfUnexpectedAndReturn(result, false);
    }

    public User[] SearchUsers(User user)
    {
        throw new NotImplementedException(
            "UserApi.SearchUsers is not implemented yet. " +
            "Wire it through PostAsync<List<User>>(ApiRoutes.SearchUsers, user, ...) " +
            "and update PanelAddFriend to await the result.");
    }

    private static void LogIfUnexpected<T>(ApiResult<T> r)
    {
        // Cancelled requests stay silent; every other failure is logged with its kind, HTTP status
        // and message.
        if (r.ErrorKind == ApiErrorKind.Cancelled) return;
        SelvoroLog.Warning($"[UserApi] {r.ErrorKind} (HTTP {r.HttpStatus}): {r.Error}");
    }

    private static bool LogIfUnexpectedAndReturn<T>(ApiResult<T> r, bool successValue)
    {
        // Success always returns true; successValue is what comes back on failure.
        if (r.IsSuccess) return true;
        LogIfUnexpected(r);
        return successValue;
    }
}
