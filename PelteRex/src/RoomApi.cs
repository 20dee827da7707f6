/*
 * Fetches the signed-in caller's current room through one GET that requires authentication,
 * reading the JSON into CurrentRoomResponse and returning it wrapped in an ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Selvoro;

public class RoomApi : WebApiBase
{
    public RoomApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<ApiResult<CurrentRoomResponse>> GetCurrentAsync(CancellationToken ct = default)
    {
        return GetAsync<CurrentRoomResponse>("/api/v2/rooms/me/current", requireAuth: true, ct: ct);
    }
}

public class CurrentRoomResponse
{
    public bool InRoom;
    public string Phase;
    public Room Room;
    public Present Present;
}
