using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Profile;

/// <summary>
/// Profile-picture gallery, purchase and equip.
/// </summary>
public class ProfilePicturesApi : WebApiBase
{
    public ProfilePicturesApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    /// <summary>Requests the caller's profile-picture gallery.</summary>
    public Task<ApiResult<List<ProfilePictureItem>>> GetGalleryAsync(CancellationToken ct = default)
    {
        return GetAsync<List<ProfilePictureItem>>("/api/v2/users/me/profile-pictures", true, 5, ct);
    }

    /// <summary>Purchases a profile picture from the content shop.</summary>
    public Task<ApiResult<ContentPurchaseResponse>> PurchaseAsync(int contentShopItemId, string offerCode = null, CancellationToken ct = default)
    {
        // The offer code is optional; null is sent as is when no offer applies.
        return PostAsync<ContentPurchaseResponse>("/api/v2/market/content/purchase", new ContentPurchaseRequest { contentShopItemId = contentShopItemId, offerCode = offerCode }, true, 5, ct);
    }

    /// <summary>Sets an owned profile picture on the user (PUT /api/v2/users/me).</summary>
    public Task<ApiResult<object>> EquipAsync(int profilePictureId, CancellationToken ct = default)
    {
        // Equipping updates the user record with only the picture id set; ownership is checked by
        // the server.
        return PutAsync<object>("/api/v2/users/me", new UpdateMeRequest { profilePictureId = profilePictureId }, true, 5, ct);
    }
}
