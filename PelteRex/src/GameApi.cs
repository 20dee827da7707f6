/*
 * Reads game configuration from the server. One endpoint returns games, room config defaults and
 * quick match configs, and three accessors each call GetGameConfig anew and pick one list from it.
 * Each accessor yields null when the config is null. Game lengths come from a separate per-game
 * route.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvoro;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class GameApi : WebApiBase
{
    // GET /api/v2/game/config returns { games, roomConfigDefaults, quickMatchConfigs } in one shot;
    // the three accessors below share that single fetch.
    [System.Serializable]
    public class GameConfigResponse
    {
        public List<Game> Games;
        public List<RoomConfigDefault> RoomConfigDefaults;
        public List<QuickMatchConfig> QuickMatchConfigs;
    }
    
    public GameApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public async Task<List<Game>> GetAllGames()
    {
        var config = await GetGameConfig();
        // The null-conditional returns null instead of throwing when the config fetch yields null.
        return config?.Games;
    }

    public Task<GameConfigResponse> GetGameConfig()
    {
        return GetOffThread<GameConfigResponse>("/api/v2/game/config", false, 5);
    }

    public async Task<List<RoomConfigDefault>> GetRoomConfigDefault()
    {
        var config = await GetGameConfig();
        return config?.RoomConfigDefaults;
    }

    public async Task<List<QuickMatchConfig>> GetQuickMatchConfig()
    {
        var config = await GetGameConfig();
        return config?.QuickMatchConfigs;
    }

    public Task<List<GameLength>> GetGameLength(int gameId)
    {
        return Get<List<GameLength>>(ApiRoutes.GameLength(gameId), false, 5);
    }
}
