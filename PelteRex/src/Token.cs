/*
 * Serializable token pair with both expirations, the user id and a new-user flag. Both refresh
 * methods are marked Obsolete.
 */
using System;
using System.Threading.Tasks;
using Network;

[Serializable]
public class Token
{
    public int UserId;

    public string AccessToken;

    public string RefreshToken;

    public DateTime AccessTokenExpiration;

    public DateTime RefreshTokenExpiration;

    public bool isNewUser;

    [Obsolete("Startup no longer validates Token.selvoro. Do not call.")]
    public async Task<bool> ValidationToken()
    {
        // Refreshes when the access token has 86400 seconds (one day) or less left, or has already
        // expired. For example, 3 hours left goes to UpdateToken, while two days left returns true
        // with no request.
        if ((AccessTokenExpiration - DateTime.UtcNow).TotalSeconds <= 86400)
        {
            return await UpdateToken(RefreshTokenExpiration);
        }

        return true;
    }

    [Obsolete("Startup no longer refreshes from Token.selvoro. Do not call.")]
    public async Task<bool> UpdateToken(DateTime refreshTokenExpiration)
    {
        // The && short-circuits, so GetNewToken is requested only when the refresh token has more
        // than a day left.
        if ((refreshTokenExpiration - DateTime.UtcNow).TotalSeconds > 86400 &&
            await SelvoroManager.Instance.tokenApi.GetNewToken(RefreshToken))
        {
            return true;
        }

        return false;
    }
}
