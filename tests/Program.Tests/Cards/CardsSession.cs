using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Program.Tests.Start;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // The card games from the start: the main menu's game icon, the game's info card, then the room config
    // (offline, against bots) or the quick match (online); the game's scene then loads.
    public abstract class CardsSession : StartSession
    {
        public override void Dispose()
        {
            EngineHost.FixedStep = 0;
            base.Dispose();
        }

        // The player opens the game's card from the main menu (its icon's button) and presses Offline, then Confirm
        // on the room config; game time then runs in fixed steps so that the bots' delays pass quickly.
        protected void PlayOffline(string game)
        {
            Boot(Serve());
            PlayToMainMenu();
            OpenGameCard(game).offlineButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelRoomConfig102), Frames));
            EngineHost.Step();
            ((RoomConfigPanel)UiManager.Instance.ActivePanel).confirmButton.onClick.Invoke();
            EngineHost.FixedStep = 0.05f;
        }

        // Online as a player: the game card's Online button starts a quick match, which the server fills with bots.
        protected void PlayOnline(string game)
        {
            Boot(Serve());
            PlayToMainMenu();
            UiManager.Instance.Panels.OfType<PanelQuickMatch>().First().WaitTimeToFillFullBot = 1f;
            Assert.True(EngineHost.RunUntil(() => NetworkConnectionCheck.Instance.IsOnline, Frames));
            OpenGameCard(game).onlineButton.onClick.Invoke();
        }

        // Online as a viewer: another user's running game (with bots) from the room list's running games, then Enter.
        protected void Watch(string game)
        {
            Boot(Serve());
            PlayToMainMenu();
            Game online = SelvoroManager.Instance.userData.ServerGames.First(g => g.Name == game && g.GameMode == 32);
            int other = (int)server.State.NewUser("device-other")["Id"];
            var room = new GameServer.Room { Id = (int)server.State.NextId(), GameId = online.Id, OwnerId = other, Started = true, StartedAt = DateTime.UtcNow,
                Info = new JsonObject { ["MaxPlayerNumber"] = 4, ["IsPrivate"] = false, ["IsQuickMatch"] = false, ["RoomLevel"] = 1, ["StarterUserId"] = other, ["StarterChairNum"] = 0 } };
            foreach (int m in new[] { other, 901, 902, 903 })
            {
                room.Members.Add(m); room.Chairs[m] = room.Members.Count - 1; room.Seated.Add(m); room.Ready.Add(m); room.Entered[m] = DateTime.UtcNow;
            }
            lock (server.State.Gate) server.State.Rooms[room.Id] = room;
            OpenRooms(game).runningGameButton.onClick.Invoke();
            RoomItem item = null;
            Assert.True(EngineHost.RunUntil(() => (item = UnityEngine.Object.FindObjectsByType<RoomItem>(FindObjectsSortMode.None)
                .FirstOrDefault(i => i.gameObject.activeInHierarchy && i.name == "Room: " + room.Id)) != null, Frames));
            EngineHost.Step();
            item.roomItemButton.onClick.Invoke();
            var enter = UiManager.Instance.Panels.OfType<PanelEnterRunningGame>().First();
            EngineHost.Step();
            enter.runningGameEnterConfirmButton.onClick.Invoke();
        }

        protected int Me => SelvoroManager.Instance.userData.user.Id;
        protected long RoomId => SelvoroManager.Instance.gamesManager.ActiveRoom.Id;

        // The game server's side (the stand-in only relays): a message to the player, sent from off the loop's thread.
        protected void ServerSends(ObjectForSend.TodoEnum todo, ObjectForSend.StateEnum state, params object[] data)
        {
            var msg = new ObjectForSend { todoEnum = todo, stateEnum = new[] { state }, objectDataType = data.Select(d => d.GetType().Name).ToList(),
                objectData = data.Select(d => Serializer.Serialize(d)).ToList() };
            Task.Run(() => server.SendAsync(Me, Serializer.Serialize(msg))).Wait();
        }

        // The client's messages with this code.
        protected List<ObjectForSend> ClientSent(ObjectForSend.TodoEnum todo) =>
            server.Received(Me).Select(Serializer.Deserialize<ObjectForSend>).Where(o => o.todoEnum == todo).ToList();
    }
}
