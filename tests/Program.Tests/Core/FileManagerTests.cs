/*
 * Checks the on-disk save path and the offline load. Each test points
 * Application.persistentDataPath at its own temporary directory and builds an inactive
 * SelvoroManager session. It then writes through FileManagerController's fileManager and reads
 * back through LoadAllDataFromDevice. The first test replays an online run's save order followed
 * by later saves, and expects the offline start to apply the newest user and local data, share the
 * loaded bots and games with the hub and keep the in-memory token. The second test covers empty,
 * partial and truncated saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Program.Tests.Core
{
    // S2: an offline start reads back what an earlier online run saved under Application.persistentDataPath.
    [Collection("Engine")]
    public sealed class FileManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets its own
        /// temporary directory and host object, and Dispose removes both.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("t2-files-").FullName;
        readonly GameObject host = new GameObject("SelvoroManager");

        /// <summary>
        /// Redirects the persistent data path before any save so every file lands in the temporary
        /// directory; UserData.selvoro, read directly in the first test, is one of them.
        /// </summary>
        public FileManagerTests() { Application.SetPaths(dir, null, null); }

        // A fresh session's hub, as the start leaves it before the files are read.
        SelvoroManager NewSession()
        {
            // The host is deactivated before the component is added, so Unity defers the new
            // manager's Awake and OnEnable and the session stays as this method sets it up.
            host.SetActive(false);
            // A second call in one test reuses the existing component, so the second session
            // replaces the first one's data instead of adding another manager.
            var sm = host.GetComponent<SelvoroManager>() ?? host.AddComponent<SelvoroManager>();
            SelvoroManager.instance = sm;
            sm.userData = new UserData();
            // BotList starts null and gamesManager starts fresh, so the Assert.Same checks later
            // see only what the load itself wired in.
            sm.BotList = null;
            sm.gamesManager = new GamesManager(sm);
            return sm;
        }

        public void Dispose()
        {
            // The static instance is cleared first so no later test reaches this test's destroyed
            // manager; the directory is then deleted with all its files.
            SelvoroManager.instance = null;
            UnityEngine.Object.DestroyImmediate(host);
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task S2_WhatAnOnlineRunSavedIsWhatTheOfflineStartLoads_LaterUserAndLocalDataWinAndTheCatalogNeverCarriesTheToken()
        {
            var online = NewSession().userData;
            var expires = new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var token = new Token { UserId = 42, AccessToken = "jwt-access", RefreshToken = "jwt-refresh", AccessTokenExpiration = expires, RefreshTokenExpiration = expires.AddDays(30) };
            online.token = token;
            online.user = new User { Id = 42, Username = "ali", UserCoin = 10 };
            online.localData.timeSpan = TimeSpan.FromSeconds(5);
            online.reportBugCategory = new List<ReportBugCategory> { new ReportBugCategory { Id = 3, Description = "lag" } };
            var bots = new List<Bot> { new Bot { Id = 7, DifficultyGrade = 200, BotType = 2, user = new User { Id = 900, typeUser = TypeUser.Bot } } };
            var games = new List<Game> { new Game { Id = 1, Name = "Dooz", PlayerNumber = 4 } };
            var fm = new FileManagerController().fileManager;
            // The saves of the online boot, in its order, then later changes saved during play.
            fm.SaveSecureKey(token);
            await fm.SaveLocalDataOnFileAsync(online.localData);
            await fm.SaveBotOnFileAsync(bots);
            await fm.SaveUserOnFileAsync(online.user);
            await fm.SaveGameOnFileAsync(games);
            // The catalog is saved from a clone; the two asserts below show that the live token
            // object stays in place and that no access token is written into UserData.selvoro.
            await fm.SaveAllDataOnFileAsync(online.CloneForCatalogSave());
            // These saves come after the catalog, so the offline load must take coin 20 and rateUs
            // true from them, not 10 and false from the catalog.
            online.user.UserCoin = 20; fm.SaveUserOnFile(online.user);
            online.localData.rateUs = true; fm.SaveLocalDataOnFile(online.localData);
            Assert.Same(token, online.token);
            Assert.DoesNotContain("jwt-access", File.ReadAllText(Path.Combine(dir, "UserData.selvoro")));

            var offline = NewSession();
            var sessionToken = new Token { UserId = 42, AccessToken = "current" };
            // A token set on the offline session before the load must survive it, so the load must
            // not replace the in-memory token with the saved one.
            offline.userData.token = sessionToken;
            Assert.True(await new FileManagerController().LoadAllDataFromDevice());

            var d = offline.userData;
            Assert.Same(sessionToken, d.token);
            Assert.Equal((42, "ali", 20L), (d.user.Id, d.user.Username, d.user.UserCoin.Value));
            Assert.True(d.localData.rateUs);
            Assert.Equal(TimeSpan.FromSeconds(5), d.localData.timeSpan);
            Assert.Equal("lag", Assert.Single(d.reportBugCategory).Description);
            var bot = Assert.Single(d.serverBot);
            // Assert.Same shows that the loaded lists are shared with BotList and
            // gamesManager.ServerGames rather than copied.
            Assert.Same(d.serverBot, offline.BotList);
            Assert.Equal((7, (byte)200, (byte?)2, 900, TypeUser.Bot), (bot.Id, bot.DifficultyGrade, bot.BotType, bot.user.Id, bot.user.typeUser));
            Assert.Same(d.ServerGames, offline.gamesManager.ServerGames);
            Assert.Equal((1, "Dooz", (int?)4), (d.ServerGames[0].Id, d.ServerGames[0].Name, d.ServerGames[0].PlayerNumber));
            var read = fm.LoadTokenFromFile();
            Assert.Equal((42, "jwt-access", "jwt-refresh", expires, expires.AddDays(30)),
                (read.UserId, read.AccessToken, read.RefreshToken, read.AccessTokenExpiration, read.RefreshTokenExpiration));
        }

        [Fact]
        public async Task S2_NothingSavedLoadsNull_AndAMissingOrBrokenCatalogFailsTheOfflineStartWithoutThrowing()
        {
            var sm = NewSession();
            var fmc = new FileManagerController();
            var fm = fmc.fileManager;
            // On an empty directory every loader, synchronous or async, returns null instead of
            // throwing.
            Assert.All(new object[] { fm.LoadTokenFromFile(), fm.LoadUserFromFile(), fm.LoadLocalDataFromFile(), fm.LoadAllDataFromFile(),
                fm.LoadBotFromFile(), fm.LoadGameFromFile(), await fm.LoadUserFromFileAsync(), await fm.LoadAllDataFromFileAsync() }, Assert.Null);
            Assert.False(await fmc.LoadAllDataFromDevice());

            // Only the pieces saved before the catalog: they are applied, the start still fails.
            var user = new User { Id = 5, Username = "half" };
            fm.SaveUserOnFile(user);
            fm.SaveLocalDataOnFile(new LocalData { rateUsLaterCounter = 3 });
            Assert.False(await fmc.LoadAllDataFromDevice());
            Assert.Equal(("half", 3), (sm.userData.user.Username, sm.userData.localData.rateUsLaterCounter));

            // A truncated JSON catalog must make both the async device load and the synchronous
            // GetAllDataFromFile return false, without an exception.
            File.WriteAllText(Path.Combine(dir, "UserData.selvoro"), "{\"user\":");
            Assert.False(await fmc.LoadAllDataFromDevice());
            Assert.False(fmc.GetAllDataFromFile());
        }
    }
}
