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
