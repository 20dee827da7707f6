// The start's part for the board games' scenes (Dooz, Mensch, Snakes and Ladders): what those scenes hold
// beyond their root objects and the references GameStart wires, made without art: the seats, cells, pieces
// and arrows the code indexes, blank sprites in the arrays it reads, the children it shows, the values the
// scene sets in the inspector, and the buttons a tap presses (cells, pieces, dice, the result's exit) with the methods they call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ProgramStart
{
    static class BoardGameScenes
    {
        /// <summary>Shapes a just-built scene's objects before they wake.</summary>
        public static void Shape(string scene, List<GameObject> made)
        {
            if (scene == "Dooz") Dooz(made[0].GetComponent<TikTokToeManager>(), made[1].GetComponent<TikTokToeLoading>());
            if (scene == "Mensch") Mensch(made[0].GetComponent<MenschManager>());
            if (scene == "Mafia") Mafia(made[0].GetComponent<MafiaUIGameManager>());
            if (scene == "SnakesAndLadders") Snakes(made[0].GetComponent<SnakeAndLaddersManager>(), made[1].GetComponent<SnakeAndLaddersLoading>());
        }

        /// <summary>An animation clip's event (the clips themselves are art the start does not hold): while the
        /// object's Animator plays (speed above 0), the clip's end calls the method on the object or its parents
        /// (of several methods, one after another, one at each end).</summary>
        sealed class ClipEvent : MonoBehaviour
        {
            public string method;
            public float length;
            float played;
            int next;

            void Update()
            {
                if (GetComponent<Animator>().speed <= 0f) { played = 0f; return; }
                if ((played += Time.deltaTime) < length) return;
                played = 0f;
                string[] methods = method.Split(' ');
                CallUp(this, methods[next++ % methods.Length]);
            }
        }

        /// <summary>Calls the parameterless method of that name on the first of the object's components, or its parents',
        /// that has one (as a scene's event calls a method by its name), its exceptions unwrapped.</summary>
        internal static void CallUp(Component from, string method)
        {
            for (Transform t = from.transform; t; t = t.parent)
                foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
                    if (mb.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) is MethodInfo m)
                    { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null); return; }
        }

        internal static void OnClipEnd(Animator animator, string method, float length)
        {
            ClipEvent e = animator.gameObject.AddComponent<ClipEvent>();
            e.method = method;
            e.length = length;
        }

        /// <summary>An animator's controller (the controllers are art the start does not hold): its integer parameter takes it
        /// to the state of that number (states[n], "" none), whose clip lasts a second at the pace of its float parameter (the
        /// state's speed); at the clip's end a state goes on to the one next names after it. Rebind (no state) starts it over.</summary>
        internal sealed class Controller : MonoBehaviour
        {
            internal string parameter, pace;
            internal string[] states;
            internal Dictionary<string, string> next;
            string state;
            int entered;
            float played;

            void Update()
            {
                Animator animator = GetComponent<Animator>();
                if (state != null && !animator.GetCurrentAnimatorStateInfo(0).IsName(state)) (state, entered) = (null, 0);
                int n = animator.GetInteger(parameter);
                if (n != entered && n < states.Length && states[n] != "") Enter(animator, states[entered = n]);
                else if (state != null && (played += Time.deltaTime * animator.GetFloat(pace)) >= 1f && next.TryGetValue(state, out string then)) Enter(animator, then);
            }

            void Enter(Animator animator, string name)
            {
                animator.Play(state = name);
                played = 0f;
            }
        }

        // The board: 40 ring cells then each seat's 4 home-run cells (BoardPanel's children, indexed in order);
        // a seat's path starts at ring cell 10*seat, passes the ring but the other seats' start cells, and ends in
        // its home run (41 cells, as MenschLogic.FillPlayers_Nuts_Path); each nut waits on a start cell of its own,
        // numbered as the rules number the seat's start (MenschLogicPlayer.SetNutsStartCell).
        static void Mensch(MenschManager m)
        {
            var ring = Enumerable.Range(0, 40).Select(i => Make<MenschCell>(m.BoardPanel.transform, "Cell" + i)).ToList();
            var runs = Enumerable.Range(0, 16).Select(i => Make<MenschCell>(m.BoardPanel.transform, "Home" + i)).ToList();
            foreach (MenschCell cell in ring.Concat(runs)) cell.trans = (RectTransform)cell.transform;
            var profiles = new[] { m.Player_0_Profile, m.Player_1_Profile, m.Player_2_Profile, m.Player_3_Profile };
            var names = new[] { m.Player_0_UserName, m.Player_1_UserName, m.Player_2_UserName, m.Player_3_UserName };
            for (int p = 0; p < 4; p++)
            {
                MenschPlayer player = Make<MenschPlayer>(m.transform, "Player" + p);
                player.index = p;
                player.Nuts_Path.AddRange(Enumerable.Range(0, 40).Select(k => (10 * p + k) % 40).Where(c => c % 10 != 0 || c == 10 * p).Select(c => ring[c]));
                player.WinCell.AddRange(runs.Skip(4 * p).Take(4));
                player.Nuts_Path.AddRange(player.WinCell);
                for (int n = 0; n < 4; n++)
                {
                    MenschNut nut = Make<MenschNut>(player.transform, "Nut" + n);
                    nut.trans = (RectTransform)nut.transform;
                    nut.Myplayer = player;
                    nut.DefultCell = Make<MenschCell>(player.transform, "Start" + n);
                    nut.DefultCell.trans = (RectTransform)nut.DefultCell.transform;
                    nut.DefultCell.index = 10 * p - 1;
                    nut.transform.SetParent(nut.DefultCell.transform, false);
                    nut.gameObject.AddComponent<Button>().onClick.AddListener(nut.OnClick);
                    player.Nuts.Add(nut);
                }
                m.players.Add(player);
                for (int k = 0; k < 2; k++)
                {
                    profiles[p].Add(Make<ProfileImage>(m.transform, "Profile" + p + k));
                    names[p].Add(Make<RTLTMPro.RTLTextMeshPro>(m.transform, "UserName" + p + k));
                }
                // The seat's name is its first name text (the result's ranking reads it).
                player.Name = names[p][0];
                m.PlayersUI_InGamePanel.Add(Make<RectTransform>(m.transform, "InGamePlayer" + p).gameObject);
                m.TurnPanel.Glows.Add(Make<Image>(m.TurnPanel.transform, "Glow" + p));
                m.TurnPanel.PlayersUI.Add(Make<RectTransform>(m.TurnPanel.transform, "TurnPlayer" + p).gameObject);
                m.VictoryPanel.ProfilesImage.Add(Make<ProfileImage>(m.VictoryPanel.transform, "Profile" + p));
                m.VictoryPanel.UserNames.Add(Make<RTLTMPro.RTLTextMeshPro>(m.VictoryPanel.transform, "UserName" + p));
                m.VictoryPanel.fill_PlayersPanel.Add(Make<RectTransform>(m.VictoryPanel.transform, "Place" + p).gameObject);
            }
            m.Dice.Sprites = Sprites(7);
            m.Dice.gameObject.AddComponent<Button>().onClick.AddListener(m.Dice.ClickeDice);
            Make<Button>(m.VictoryPanel.transform, "ExitButton").onClick.AddListener(m.VictoryPanel.Back_To_Selvoro);
            m.Dice.gameObject.SetActive(true);
            m.Dice.AnimationObject.SetActive(false);
            OnClipEnd(m.Dice.anim, "StopDiceAnimation", 0.5f);
            m.network.gameObject.SetActive(true);
            m.BlockPanel.SetActive(false);
            m.GamePanel.SetActive(false);
        }

        static void Dooz(TikTokToeManager m, TikTokToeLoading loading)
        {
            // The network object is part of the scene (offline the manager destroys it); the turn panel is
            // what the loading screen shows when it ends.
            m.network.gameObject.SetActive(true);
            m.TableBlocker.SetActive(false);
            m.VectoryPanel.SetActive(false);
            // The result panel holds the result and its exit, which shows when the match ends.
            m.vectory.transform.SetParent(m.VectoryPanel.transform, false);
            m.vectory.gameObject.SetActive(true);
            m.vectory.ExitBTN.AddComponent<Button>().onClick.AddListener(m.vectory.BackToSelvoro);
            m.vectory.ExitBTN.SetActive(false);
            loading.TurnPanel = m.TurnPanel.gameObject;
            for (int p = 0; p < 2; p++)
            {
                TikTokToePlayer player = Make<TikTokToePlayer>(m.transform, "Player" + p);
                player.StartItemsParent = (RectTransform)player.transform;
                for (int i = 0; i < 3; i++)
                {
                    player.Down_Panel.Add(Make<Image>(player.transform, "Down" + i));
                    TikTakToeItem item = Make<TikTakToeItem>(player.transform, "Item" + i);
                    item.RectTrans = (RectTransform)item.transform;
                    item.player = player;
                    item.Icons = Sprites(2);
                    Set(item, "index", (byte)i);
                    player.items.Add(item);
                }
                m.Players.Add(player);
            }
            // The bot's seat plays from the first round.
            m.Players[1].BotPower = true;
            for (int c = 0; c < 9; c++)
            {
                TikTokToeCell cell = Make<TikTokToeCell>(m.transform, "Cell" + c);
                cell.RectTrans = (RectTransform)cell.transform;
                cell.index = (byte)c;
                cell.Icons = Sprites(2);
                cell.gameObject.AddComponent<Button>().onClick.AddListener(cell.OnClick);
                m.cells.Add(cell);
            }
            for (int a = 0; a < 8; a++) m.Win_Arrows.Add((RectTransform)Make<RectTransform>(m.transform, "WinArrow" + a).transform);
            Set(m.vectory, "icons", Sprites(2));
            Set(m.vectory, "Backgrounds", Sprites(2));
        }

        // The board's 100 cells with the snakes and ladders drawn on it (the links SnakeAndLaddersLogic holds), six
        // seats' start places, colours and glows, and the pawn prefab.
        static void Snakes(SnakeAndLaddersManager m, SnakeAndLaddersLoading loading)
        {
            var links = new SnakeAndLaddersLogic(1).cells;
            for (int c = 0; c < 100; c++)
            {
                SnakeAndLaddersCell cell = Make<SnakeAndLaddersCell>(m.Board, "Cell" + c);
                cell.MyTrans = (RectTransform)cell.transform;
                cell.MyTrans.localPosition = new Vector3(c % 10 * 10, c / 10 * 10, 0);
                m.cells.Add(cell);
            }
            foreach (SnakeAndLaddersLogicCell c in links.Where(c => c.nextcell != null))
            {
                m.cells[c.index].NextCellToMove = m.cells[c.nextcell.index];
                m.cells[c.index].IsLadder = c.nextcell.index > c.index;
                m.cells[c.index].IsSnake = c.nextcell.index < c.index;
            }
            for (int p = 0; p < 6; p++)
            {
                m.players_start_position.Add((RectTransform)Make<RectTransform>(m.transform, "Start" + p).transform);
                m.PlayersColor.Add(new Color(p / 5f, 1 - p / 5f, 0.5f));
                m.ProfilesGlow.Add(Make<Image>(m.transform, "ProfileGlow" + p));
                m.playersProf.Add(Make<RectTransform>(m.transform, "Profile" + p).gameObject);
                m.Cells_Positions.Add(new Vector3(p * 2, 0, 0));
                m.turn_panel.Glows.Add(Make<Image>(m.turn_panel.transform, "Glow" + p));
                m.turn_panel.profiles_obj.Add(Make<RectTransform>(m.turn_panel.transform, "Profile" + p).gameObject);
                m.Victory_panel.playersBoard.Add(Make<RectTransform>(m.Victory_panel.transform, "Board" + p).gameObject);
                m.Victory_panel.Profiles.Add(Make<ProfileImage>(m.Victory_panel.transform, "Profile" + p));
                m.Victory_panel.Grounds.Add(Make<Image>(m.Victory_panel.transform, "Ground" + p));
                m.Victory_panel.Names.Add(Make<RTLTMPro.RTLTextMeshPro>(m.Victory_panel.transform, "Name" + p));
                m.Victory_panel.Scores.Add(Make<RTLTMPro.RTLTextMeshPro>(m.Victory_panel.transform, "Score" + p));
            }
            // The pawn prefab (kept under an inactive holder, as an asset outside the scene): its dice clip ends in
            // ShowDiceAndMove.
            GameObject holder = Make<RectTransform>(m.transform, "Prefabs").gameObject;
            holder.SetActive(false);
            SnakeAndLaddersPlayer pawn = Make<SnakeAndLaddersPlayer>(holder.transform, "Player");
            pawn.trans = (RectTransform)pawn.transform;
            pawn.localscal = Vector3.one;
            OnClipEnd(pawn.DiceAnim, "ShowDiceAndMove", 2f);
            m.Player = pawn.gameObject;
            m.Dice.Icons = Sprites(7);
            m.Dice.gameObject.AddComponent<Button>().onClick.AddListener(m.Dice.ClickDice);
            Make<Button>(m.Victory_panel.transform, "ExitButton").onClick.AddListener(m.Victory_panel.BackToSelvoro);
            m.Dice.Glow.AddComponent<Image>();
            m.Dice.Blocker.SetActive(false);
            m.Dice.gameObject.SetActive(true);
            m.Dice.DiceAnimation.SetActive(false);
            OnClipEnd(m.Dice.anim, "StopDiceAnimation", 0.5f);
            m.network.gameObject.SetActive(true);
            loading.TurnPanel = m.turn_panel.gameObject;
            m.game_panel.gameObject.SetActive(false);
        }

        // Ten seats, each with its profile, night-effect marker and shot effect, one role card (MafiaRolesData) per
        // role with its team and night act's mode as the rules give them and the effect its act reports, the
        // narrator's seat numbers; the network and turn timer run.
        static void Mafia(MafiaUIGameManager m)
        {
            var rules = new MafiaLogic(null, true);
            for (int p = 0; p < 10; p++)
            {
                MafiaUIPlayer seat = Make<MafiaUIPlayer>(m.transform, "Seat" + p);
                seat.Profile = Make<ProfileImage>(seat.transform, "Profile");
                seat.mafiaUIGetPlayerEffect = Make<MafiaUIGetPlayerEffect>(seat.transform, "Effect");
                Set(seat.mafiaUIGetPlayerEffect, "MyPlayer", seat);
                // The marker's buttons: Done sends the previewed target, Cancel takes a sent one back.
                Get<Button>(seat.mafiaUIGetPlayerEffect, "Done").onClick.AddListener(seat.mafiaUIGetPlayerEffect.SendTarget);
                Get<Button>(seat.mafiaUIGetPlayerEffect, "Cancel").onClick.AddListener(seat.mafiaUIGetPlayerEffect.CancelTarget);
                seat.ProfileShotEffect = Make<MafiaUIKillByShotEffect>(seat.transform, "Shot");
                // The seat's tap at night picks it for the player's night act; the speaker accepts a challenger on its seat.
                seat.mafiaUIGetPlayerEffect.gameObject.AddComponent<Button>().onClick.AddListener(seat.mafiaUIGetPlayerEffect.ClickProfile);
                seat.Owner_challengeRequestImage.onClick.AddListener(seat.AcceptChallenge);
                m.players.Add(seat);
            }
            foreach (Mafia_Player.PlayerRole role in System.Enum.GetValues(typeof(Mafia_Player.PlayerRole)).Cast<Mafia_Player.PlayerRole>().Distinct())
            {
                if (role == Mafia_Player.PlayerRole.None) continue;
                var card = ScriptableObject.CreateInstance<MafiaRolesData>();
                card.role = role;
                card.team = rules.GetTeamForRole(role);
                var holder = new Mafia_Player();
                holder.SetRole(rules, role);
                card.ActionExecuteMode = holder.RoleAction.ActionExecuteMode;
                card.nightEffect = NightEffects.TryGetValue(role, out NightEffect effect) ? effect : NightEffect.None;
                card.displayName = role.ToString();
                card.name = role.ToString();
                m.RolesData.Add(card);
            }
            // The result's row prefab (kept under an inactive holder, as an asset outside the scene).
            GameObject prefabs = Make<RectTransform>(m.transform, "Prefabs").gameObject;
            prefabs.SetActive(false);
            MafiaVictoryPanelBoard row = Make<MafiaVictoryPanelBoard>(prefabs.transform, "Row");
            row.rect = (RectTransform)row.transform;
            Set(row, "profileImage", Make<ProfileImage>(row.transform, "Profile"));
            m.panelVictory.childBoard = row.gameObject;
            // The narrator's seat numbers, one clip per seat.
            Set(m.narrator, "numbers", Enumerable.Range(1, 10).Select(n => AudioClip.Create("number" + n, 4410, 1, 44100, false)).ToList());
            // The player's input panel, the notification and the dialog board are parts of the game panel (nothing shows them);
            // the input panel's own panels are hidden until the player's state shows one, each within the one that shows it.
            MafiaUIPlayerInputPanelManager input = m.panelMafiaUIPlayerInputPanelManager;
            foreach (Component part in new Component[] { input, m.panelNotification, m.panelDialogManager })
            {
                part.transform.SetParent(m.panelGame, false);
                part.gameObject.SetActive(true);
            }
            foreach (GameObject panel in new[] { input.Panel_YourTurnOptions, input.Panel_OthersTurnOptions, input.Panel_NoneAction_Parent, input.Panel_Night.gameObject })
                panel.SetActive(false);
            input.Panel_YourTurnOptions_DayTalkingMode.transform.SetParent(input.Panel_YourTurnOptions.transform, false);
            input.Panel_OthersTurnOptions_DayTalkingMode.transform.SetParent(input.Panel_OthersTurnOptions.transform, false);
            input.Panel_OthersTurnOptions_VoteMode.transform.SetParent(input.Panel_OthersTurnOptions.transform, false);
            input.ChallengeButton.transform.SetParent(input.Panel_OthersTurnOptions_DayTalkingMode.transform, false);
            input.MicrophoneButtonInNightPanel.transform.SetParent(input.Panel_Night, false);
            input.actBtn.transform.SetParent(input.Panel_Night, false);
            // The role card is part of the role panel; it names the role on the input panel too.
            MafiaUIOwnerCard ownerCard = Get<MafiaUIOwnerCard>(m.panelSetplayersRole, "OwnerCard");
            ownerCard.gameObject.SetActive(true);
            Set(ownerCard, "RoleName", input.Text_RoleName);
            // The buttons: the role card turns over; the talk prompt accepts or rejects; the speaker's microphone and end of turn,
            // the others' challenge, the vote (the inquiry's too), the mafia's microphone at night; the result's exit.
            Get<Button>(m.panelSetplayersRole, "tabCardButton").onClick.AddListener(ownerCard.TabCard);
            MafiaUIReadyToTalkPanel ready = m.panelTargetResult.readyToTalkPanel;
            Make<Button>(ready.Panel.transform, "AcceptButton").onClick.AddListener(ready.ClickAccept);
            Make<Button>(ready.Panel.transform, "RejectButton").onClick.AddListener(ready.ClickReject);
            Make<Button>(input.Panel_YourTurnOptions_DayTalkingMode.transform, "MicrophoneButton").onClick.AddListener(input.ChangeMicrophoneMode);
            Make<Button>(input.Panel_YourTurnOptions_DayTalkingMode.transform, "SkipButton").onClick.AddListener(input.SkipTurn);
            input.ChallengeButton.onClick.AddListener(input.ChallengeRequest);
            Make<Button>(input.Panel_OthersTurnOptions_VoteMode.transform, "VoteButton").onClick.AddListener(input.SendVoteRequest);
            input.MicrophoneButtonInNightPanel.AddComponent<Button>().onClick.AddListener(input.ChangeMicrophoneMode);
            m.panelVictory.exitButton.gameObject.AddComponent<Button>().onClick.AddListener(m.panelVictory.Exit);
            m.network.gameObject.SetActive(true);
            m.timerManager.gameObject.SetActive(true);
        }

        // The effect each role's night act reports (the Mafia_*Action results).
        static readonly Dictionary<Mafia_Player.PlayerRole, NightEffect> NightEffects = new()
        {
            [Mafia_Player.PlayerRole.Detective] = NightEffect.Investigated, [Mafia_Player.PlayerRole.Doctor] = NightEffect.Healed,
            [Mafia_Player.PlayerRole.Mafia] = NightEffect.Killed, [Mafia_Player.PlayerRole.Godfather] = NightEffect.Killed,
            [Mafia_Player.PlayerRole.Sniper] = NightEffect.KilledBySniper, [Mafia_Player.PlayerRole.Negotiator] = NightEffect.Negotiated,
            [Mafia_Player.PlayerRole.Reporter] = NightEffect.Reported
        };

        static T Make<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static Sprite[] Sprites(int n) => Enumerable.Range(0, n).Select(_ => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero)).ToArray();

        internal static T Get<T>(object target, string field)
            => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        internal static void Set(object target, string field, object value)
            => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
