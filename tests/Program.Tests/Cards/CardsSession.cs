using System.Linq;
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

        // The game's info card as its main-menu icon opens it (MainMenuGameIconButton.ButtonClick) with the game's two
        // catalog entries (PanelGameIcons, which makes the icons, is not part of the first scene).
        protected static PanelGameInfo OpenGameCard(string game)
        {
            var games = SelvoroManager.Instance.userData.ServerGames.Where(g => g.Name == game).ToList();
            Game online = games.First(g => g.GameMode == 32);
            var show = new GameListForShow { Id = online.Id, Name = game, Icon = online.Icon, Banner = online.Banner, State = online.State,
                Priority = online.Priority, gameOnline = online, gameOffline = games.First(g => g.GameMode == 2) };
            PanelGameInfo info = UiManager.Instance.Panels.OfType<PanelGameInfo>().First();
            info.gameObject.SetActive(true);
            info.SetData(show);
            EngineHost.Step();
            return info;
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
    }
}
