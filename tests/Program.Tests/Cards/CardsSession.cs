using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Program.Tests.Start;
using ProgramStart;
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
            GameStart.Tap(OpenGameCard(game).offlineButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelRoomConfig102), Frames));
            EngineHost.Step();
            GameStart.Tap(((RoomConfigPanel)UiManager.Instance.ActivePanel).confirmButton.gameObject);
            EngineHost.FixedStep = 0.05f;
        }

        // Online as a player through the quick match, or as a viewer of another user's running game (with bots).
        protected void PlayOnline(string game)
        {
            Boot(Serve());
            PlayToMainMenu();
            QuickMatch(game);
        }

        protected void Watch(string game)
        {
            Boot(Serve());
            PlayToMainMenu();
            WatchRunning(game, 4);
        }

        // A tap on a card or a button of the table: the Button the scene gives it (a child named so, where named).
        protected static void Press(Component target, string child = null) =>
            (child == null ? target.transform : target.transform.Find(child)).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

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
