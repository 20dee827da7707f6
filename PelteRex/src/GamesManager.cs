/*
 * Holds the player's current game and room selection plus lists of server, offline and online
 * games and rooms. ServerGames is filled from outside by FileManagerController from saved data, or
 * here by CreateManuallServerGame. GetListServerGame falls back to the game API only when that
 * list is empty. The socket manager is read from the SelvoroManager passed to the constructor, so
 * it must already be set there.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Networking;
using System;

[System.Serializable]
public class GamesManager
{
    public SocketManager socketManager;

    public Game ActiveGame;
    public Room ActiveRoom;
    public List<Game> ServerGames;
    public List<Game> offlineGames = new List<Game>();
    public List<Room> offlineRooms;
    public List<Room> onlineRooms;
    public UserGameLevel gameLevel;
    public TypeRunGame typeRunGame;

    public GamesManager(SelvoroManager selvoroManager)
    {
        // Copied once; a socketManager assigned on SelvoroManager later is not seen here.
        socketManager = selvoroManager.socketManager;
    }
    public Game GetActiveGame()
    {
        return ActiveGame;
    }
    public Room GetActiveRoom()
    {
        return ActiveRoom;
    }
    public async Task<List<Game>> GetListServerGame()
    {
        // An empty list counts as no cache, so it leads to an API request just like null.
        if (ServerGames != null && ServerGames.Count > 0)
        {
            return ServerGames;
        }
        // The API result is returned as is, null included. It is not stored in ServerGames, so the
        // next call with an empty list asks the API again.
        return await SelvoroManager.Instance.gameApi.GetAllGames() ?? null;
    }
    public void SaveGameData()
    {
        // Writes only userData.user through the shared FileManager.
        SelvoroManager.Instance.fileManagerController.fileManager.SaveUserOnFile(SelvoroManager.Instance.userData.user);
    }

    public void CreateManuallServerGame()
    {
        // Replaces any existing list, including one loaded from file, with five fixed entries;
        // userData.ServerGames is not updated. Entries 1 and 5 share a name and differ only in Id
        // and GameMode.
        ServerGames = new List<Game>();
        ServerGames.Add(new Game { Id = 1, MarketPlatform = 1,MinAppVersionToRun =0, MaxAppVersionToRun =  1001001, Name = "Dooz", GameMode = 2, GameRound = 168, DifficultyGrade = 28, GameType = 1, PlayerNumber = 4 });
        ServerGames.Add(new Game { Id = 2, MarketPlatform = 1, MinAppVersionToRun = 0, MaxAppVersionToRun = 1001001, Name = "Hokm", GameMode = 2, GameRound = 168, DifficultyGrade = 28, GameType = 1, PlayerNumber = 16 });
        ServerGames.Add(new Game { Id = 3, MarketPlatform = 1, MinAppVersionToRun = 0, MaxAppVersionToRun = 1001001, Name = "Mensch", GameMode = 2, GameRound = 0, DifficultyGrade = 28, GameType = 1, PlayerNumber = 28 });
        ServerGames.Add(new Game { Id = 4, MarketPlatform = 1, MinAppVersionToRun = 0, MaxAppVersionToRun = 1001001, Name = "SnakesAndLadders", GameMode = 2, GameRound = 0, DifficultyGrade = 28, GameType = 1, PlayerNumber = 124 });
        ServerGames.Add(new Game { Id = 5, MarketPlatform = 1, MinAppVersionToRun = 0, MaxAppVersionToRun = 1001001, Name = "Dooz", GameMode = 32, GameRound = 168, DifficultyGrade = 28, GameType = 1, PlayerNumber = 4 });
    }
}
