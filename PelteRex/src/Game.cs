/*
 * Serializable game definition: market platform, app version range, mode, difficulty, player
 * count, lengths, images, state and priority, plus the live room and player list. The constructor
 * starts with an empty player list. The two async methods fetch game level records through
 * SelvoroManager.Instance.userApi, either for a given user or for the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
# pragma warning disable

[Serializable]
public class Game
{
   
    public int Id;
    public string Name;
    public byte? MarketPlatform;
    public int? MinAppVersionToRun;
    public int? MaxAppVersionToRun;
    public byte? GameMode ;
    public byte? DifficultyGrade;
    public int? PlayerNumber;
    /// <summary>
    /// Starts as an empty list, so entries can be added without a null check.
    /// </summary>
    public List<GameLength> gameLengths = new List<GameLength>();
    public short? GameType;
    public int? GameRound;
    public string Icon;
    public string Background;
    public string Banner;
    public byte? State;
    public int? Priority;
    public int? Chest;
    public Room room;
    public List<int> Round;

    public List<User> players;
    private readonly User user;

    public Game()
    {
        user = new User();
        players = new List<User>();
    }

    /// <summary>
    /// A null user throws before the API is called.
    /// </summary>
    public async Task<List<UserGameLevel>> GetUserGameLevels(User user)
    {
        var userGameLevels = await SelvoroManager.Instance.userApi.GetUserGameLevels(user.Id);
        return userGameLevels;
    }

    public async Task<List<UserGameLevel>> GetUserGames()
    {
        var userGames = await SelvoroManager.Instance.userApi.GetUserGameLevels(SelvoroManager.Instance.userData.user.Id);
        return userGames;
    }



   
}
