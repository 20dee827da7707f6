// The start's part for the board games' scenes (Dooz, Mensch, Snakes and Ladders): what those scenes hold
// beyond their root objects and the references GameStart wires, made without art: the seats, cells, pieces
// and arrows the code indexes, blank sprites in the arrays it reads, the children it shows, and the values
// the scene sets in the inspector.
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
        }

        /// <summary>An animation clip's event: what the clip calls once it has played, length seconds after its
        /// object shows (the clips themselves are art the start does not hold).</summary>
        sealed class ClipEvent : MonoBehaviour
        {
            internal float length;
            internal System.Action atEnd;
            void OnEnable() => StartCoroutine(Play());
            System.Collections.IEnumerator Play() { yield return new WaitForSeconds(length); atEnd(); }
        }

        static void OnClipEnd(GameObject shown, float length, System.Action atEnd)
        {
            shown.SetActive(false);
            ClipEvent e = shown.AddComponent<ClipEvent>();
            e.length = length;
            e.atEnd = atEnd;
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
                    player.Nuts.Add(nut);
                }
                m.players.Add(player);
                for (int k = 0; k < 2; k++)
                {
                    profiles[p].Add(Make<ProfileImage>(m.transform, "Profile" + p + k));
                    names[p].Add(Make<RTLTMPro.RTLTextMeshPro>(m.transform, "UserName" + p + k));
                }
                m.PlayersUI_InGamePanel.Add(Make<RectTransform>(m.transform, "InGamePlayer" + p).gameObject);
                m.TurnPanel.Glows.Add(Make<Image>(m.TurnPanel.transform, "Glow" + p));
                m.TurnPanel.PlayersUI.Add(Make<RectTransform>(m.TurnPanel.transform, "TurnPlayer" + p).gameObject);
                m.VictoryPanel.ProfilesImage.Add(Make<ProfileImage>(m.VictoryPanel.transform, "Profile" + p));
                m.VictoryPanel.UserNames.Add(Make<RTLTMPro.RTLTextMeshPro>(m.VictoryPanel.transform, "UserName" + p));
                m.VictoryPanel.fill_PlayersPanel.Add(Make<RectTransform>(m.VictoryPanel.transform, "Place" + p).gameObject);
            }
            m.Dice.Sprites = Sprites(7);
            m.Dice.gameObject.SetActive(true);
            OnClipEnd(m.Dice.AnimationObject, 0.5f, m.Dice.StopDiceAnimation);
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
                m.cells.Add(cell);
            }
            for (int a = 0; a < 8; a++) m.Win_Arrows.Add((RectTransform)Make<RectTransform>(m.transform, "WinArrow" + a).transform);
            Set(m.vectory, "icons", Sprites(2));
            Set(m.vectory, "Backgrounds", Sprites(2));
        }

        static T Make<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static Sprite[] Sprites(int n) => Enumerable.Range(0, n).Select(_ => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero)).ToArray();

        static void Set(object target, string field, object value)
            => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
