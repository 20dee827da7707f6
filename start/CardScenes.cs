// The start's part for the card games' scenes (Hokm, Shelem, Uno, Spades, Bedel): what each scene holds
// beyond its roots' own fields, as the scene file would: the seats with their own parts, the card prefab,
// the pre-placed rows and markers, and the objects a manager shows later (inactive until then).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ProgramStart
{
    public static partial class GameStart
    {
        static void ShapeHokm(List<GameObject> made)
        {
            HokmeManager manager = made[0].GetComponent<HokmeManager>();
            HokmeTable table = made.Select(m => m.GetComponent<HokmeTable>()).First(t => t);
            manager.HokmeMode = PassoreCard.CardMode.none;
            for (int i = 0; i < 4; i++)
            {
                HokmePlayer player = Part<HokmePlayer>(manager, "Player" + i, true);
                player.index = i;
                player.IsOwner = i == 0;
                player.table = table;
                player.HokmeImage.gameObject.AddComponent<Animator>();
                player.AIController = Part<Hokme_Bot>(player, "Bot", true);
                player.AIController.player = player;
                player.sortingcardssystem = Part<HokmeSortingCardsSystem>(player, "Hand", true);
                player.sortingcardssystem.MyPlayer = player;
                Fill(player, 7, "dast");
                manager.PlayerList.Add(player);
            }
            SeatStickers(made, manager.PlayerList.Select(p => p.MyMessage = Part<StickerMessage>(p, "Sticker", false)));
            table.CancelDragPlace.anchoredPosition = new Vector2(0, -800);
            table.team_1.AddRange(new[] { manager.PlayerList[0], manager.PlayerList[2] });
            table.team_2.AddRange(new[] { manager.PlayerList[1], manager.PlayerList[3] });
            // The trump choice is hidden until the king's deal shows it.
            manager.ChoiceHokmeOpition.transform.SetParent(manager.HokmePanel.transform, false);
            manager.ChoiceHokmeOpition.SetActive(false);
            manager.WaitingForHokme.transform.SetParent(manager.HokmePanel.transform, false);
            // The trump choice: a button a suit, each calling NormalHokm with the suit's number.
            foreach (PassoreCard.CardMode suit in new[] { PassoreCard.CardMode.Pik, PassoreCard.CardMode.Khesht, PassoreCard.CardMode.Ghishniz, PassoreCard.CardMode.Del })
                Part<UnityEngine.UI.Button>(manager.ChoiceHokmeOpition.transform, suit.ToString(), true).onClick.AddListener(() => manager.NormalHokm((int)suit));
            manager.creator = Part<PassorCardCreator>(manager, "Cards", true);
            manager.creator.Card = Prefab("Card", typeof(PassoreCard), typeof(HokmeCard_Draggable));
            Fill(manager.creator, 52, "Cardsprite");
            manager.menu = Part<HokmeMenu>(manager, "Menu", true);
            for (int i = 0; i < 13; i++) Fill(Part<HokmeMatch>(manager.menu, "Match" + i, true), 4, "Cards", "Cards_Win", "Raw_Image");
            manager.menu.historymatches.AddRange(manager.menu.GetComponentsInChildren<HokmeMatch>(true));
            manager.hokmewaittingforpickhokme = Part<HokmeWaittingForPickHokme>(manager, "WaitingForPick", true);
            Fill(manager.hokmewaittingforpickhokme, 7, "Team_0_Dasts", "Team_1_Dasts");
            manager.win_panel = Part<HokmeVectoryPanel>(manager, "Victory", false);
            Fill(manager.win_panel, 4, "PlayerName", "profiles");
            table.VectoryPanel = manager.win_panel.gameObject;
            Part<UnityEngine.UI.Button>(manager.win_panel, "ExitButton", true).onClick.AddListener(manager.win_panel.BackToSelvoro);
            // The table's history button (the result panel hides it as it wakes) opens the menu's trick history, hidden until then.
            manager.menu.HistoryPanel.SetActive(false);
            manager.win_panel.History_Btn_InGame.transform.SetParent(manager.transform, false);
            manager.win_panel.History_Btn_InGame.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() => manager.menu.HistoryPanelActivity(true));
            manager.turn_panel = Part<HokmeTurnPanel>(manager, "TurnPanel", false);
            made.Select(m => m.GetComponent<HokmeLoading>()).First(l => l).TurnPanel = manager.turn_panel.gameObject;
        }

        static void ShapeUno(List<GameObject> made)
        {
            uno_manager manager = made[0].GetComponent<uno_manager>();
            manager.table = made.Select(m => m.GetComponent<uno_table>()).First(t => t);
            manager.table.CancelDragPlace.anchoredPosition = new Vector2(0, -800);
            manager.table.ChangeColorPanel.gameObject.SetActive(false);
            // The deck's button draws for the player's seat (0); the colour board in the colour panel holds a button a colour.
            Part<UnityEngine.UI.Button>(manager.table, "TakeCard", true).onClick.AddListener(() => manager.table.PlayerTakeCard(0));
            manager.table.ChangeColorBoard.SetParent(manager.table.ChangeColorPanel, false);
            foreach (string color in new[] { "R", "Y", "G", "B" })
                Part<UnityEngine.UI.Button>(manager.table.ChangeColorBoard, color, true).onClick.AddListener(() => manager.table.ChangeTableColor(color));
            manager.startturn = Part<uno_startturn>(manager, "StartTurn", false);
            manager.startturn.StartTurn = manager.startturn.gameObject;
            made.Select(m => m.GetComponent<uno_loading>()).First(l => l).startTurn = manager.startturn.gameObject;
            Fill(manager.startturn, 8, "Profiles");
            for (int i = 0; i < 8; i++)
            {
                uno_player player = Part<uno_player>(manager, "Player" + i, true);
                player.index = i;
                player.IsOwner = i == 0;
                player.cardsCounttext = Part<TMPro.TextMeshProUGUI>(player, "cardsCounttext", true);
                player.sortingcardssystem = Part<UnoSortingCardsSystem>(player, "Hand", true);
                player.sortingcardssystem.MyPlayer = player;
                typeof(uno_startturn).GetField("SetTurn" + i + "_player").SetValue(manager.startturn, player);
                manager.players.Add(player);
            }
            SeatStickers(made, manager.players.Select(p => p.StickerMessage = Part<StickerMessage>(p, "Sticker", false)));
            manager.factory = Part<uno_factory>(manager, "Cards", true);
            manager.factory.Card = Prefab("Card", typeof(uno_card), typeof(uno_card_draggable));
            Fill(manager.factory, 54, "sprites");
            manager.victory = manager.table.victory = Part<uno_victory>(manager, "Victory", false);
            Fill(manager.victory, 8, "playersPanels");
            Part<UnityEngine.UI.Button>(manager.victory, "ExitButton", true).onClick.AddListener(manager.victory.BackToSelvoro);
        }

        static void ShapeBedel(List<GameObject> made)
        {
            BeDelManager manager = made[0].GetComponent<BeDelManager>();
            manager.table = made.Select(m => m.GetComponent<BedelTable>()).First(t => t);
            manager.rotation = made.Select(m => m.GetComponent<BedelRotationPlayersCard>()).First(r => r);
            manager.creator = Part<PassoreCardFactor>(manager, "Cards", true);
            Fill(manager.creator, 52, "Cardsprite");
            manager.CardPrefab = Clicked(Prefab("Card", typeof(BedelCard)), "OnClick");
            for (int i = 0; i < 4; i++)
            {
                BedelPlayer player = Part<BedelPlayer>(manager, "Player" + i, true);
                player.table = manager.table;
                player.AIController = Part<BedelBot>(player, "Bot", true);
                Fill(player, 13, "HandPoints", "dast");
                manager.PlayerList.Add(player);
            }
            // The result panel holds the players' scores, hidden until the game ends.
            foreach (UnityEngine.UI.Text score in new[] { manager.table.VictoryPlayer1Score, manager.table.VictoryPlayer2Score, manager.table.VictoryPlayer3Score, manager.table.VictoryPlayer4Score })
                score.transform.SetParent(manager.table.VectoryPanel.transform, false);
            manager.table.VectoryPanel.SetActive(false);
        }

        static void ShapeSpades(List<GameObject> made)
        {
            SpadesManager manager = made[0].GetComponent<SpadesManager>();
            SpadesTable table = manager.table = made.Select(m => m.GetComponent<SpadesTable>()).First(t => t);
            table.TableMode = SpadesCard.CardMode.none;
            manager.turn_panel = made.Select(m => m.GetComponent<SpadesStarterPlayer>()).First(t => t);
            manager.commitment = manager.turn_panel.Commitment = table.commitment = Part<SpadesCommitment>(manager, "Commitment", true);
            manager.commitment.table = table;
            manager.commitment.starter = manager.turn_panel;
            // The starter's spin: its clip's events call setPlayer1..4 in turn while it plays. The bid panel: a button a bid, 0 to 13.
            BoardGameScenes.OnClipEnd(manager.turn_panel.anim, "setPlayer1 setPlayer2 setPlayer3 setPlayer4", 0.2f);
            for (int n = 0; n <= 13; n++)
            {
                int bid = n;
                Part<UnityEngine.UI.Button>(manager.commitment.panel.transform, "Bid" + n, true).onClick.AddListener(() => manager.commitment.playerbid(bid));
            }
            for (int i = 0; i < 4; i++)
            {
                SpadesPlayers player = Part<SpadesPlayers>(manager, "Player" + i, true);
                player.index = i;
                player.table = table;
                player.Commitment = manager.commitment;
                player.AIController = Part<SpadesBot>(player, "Bot", true);
                player.AIController.player = player;
                Fill(player, 13, "HandPoints", "dast");
                foreach (GameObject d in player.dast.Append(player.sumdasts)) d.AddComponent<UnityEngine.UI.Text>();
                manager.PlayerList.Add(player);
            }
            table.team_1 = new List<SpadesPlayers> { manager.PlayerList[0], manager.PlayerList[2] };
            table.team_2 = new List<SpadesPlayers> { manager.PlayerList[1], manager.PlayerList[3] };
            SpadesCardCreator creator = Part<SpadesCardCreator>(manager, "Cards", true);
            creator.Card = Clicked(Prefab("Card", typeof(SpadesCard)), "OnClick");
            Fill(creator, 52, "Cardsprite");
            table.VectoryPanel.SetActive(false); // the result, hidden until the game ends
        }

        static void ShapeShelem(List<GameObject> made)
        {
            ShelemUIManager manager = made[0].GetComponent<ShelemUIManager>();
            manager.network = made.Select(m => m.GetComponent<ShelemNetwork>()).First(n => n);
            manager.loadingPanel = made.Select(m => m.GetComponent<ShelemUILoading>()).First(l => l);
            ShelemCardCreator creator = Part<ShelemCardCreator>(manager, "Cards", true);
            BoardGameScenes.Set(manager.loadingPanel, "shelemCardCreator", creator);
            creator.card = Prefab("Card", typeof(ShelemUICard));
            Fill(creator, 52, "cardsSprites");
            // The two jokers lie in the scene's card list (ids 52 and 53) before the creator adds the 52 others.
            for (int j = 0; j < 2; j++) manager.cards.Add(Part<ShelemUICard>(manager, "Joker" + j, true));
            manager.cards[0].id = 52;
            manager.cards[1].id = 53;
            for (int j = 0; j < 2; j++) { manager.cards[j].type = ShelemCard.CardType.Joker; manager.cards[j].basicRank = j == 0 ? ShelemCard.Rank.BlackJoker : ShelemCard.Rank.RedJoker; }
            // The bid panel opens at 100; its scroller's cells (100 to 200 by 5) lie on a scroll view whose content is the scroller's.
            manager.bidPanel = Part<ShelemUIBidManager>(manager, "Bid", true);
            manager.bidPanel.bid = 100;
            ShelemUIBidScroller scroller = manager.bidPanel.shelemUIBidScroller = Part<ShelemUIBidScroller>(manager.bidPanel.selectBidPanel, "Scroller", true);
            scroller.bidManager = manager.bidPanel;
            var content = BoardGameScenes.Get<RectTransform>(scroller, "content");
            content.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
            // The scroll view (its viewport too) is the scroller's own object, which the drags reach (its begin and end, and the
            // scroll view's drag).
            var view = scroller.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
            BoardGameScenes.Set(scroller, "scrollRect", view);
            BoardGameScenes.Set(scroller, "viewport", scroller.transform);
            view.content = content;
            BoardGameScenes.Set(scroller, "cells", Enumerable.Range(0, 21).Select(i => Part<ShelemUIBidCell>(content, "Bid" + i, true)).ToArray());
            // The king's six places for the extra cards, and the Done button under them; the trump icons by suit; the table.
            manager.removeExtraCards = Part<ShelemUIRemoveExtraCards>(manager, "RemoveExtraCards", false);
            Fill(manager.removeExtraCards, 6, "cardsPlaces");
            manager.removeExtraCards.doneButton.onClick.AddListener(manager.removeExtraCards.SendExtraToServer);
            manager.setHokme = Part<ShelemUISetHokme>(manager, "SetHokme", true);
            manager.table = Part<ShelemUITable>(manager, "Table", true);
            // The round score panel's row prefab; the finish panel lies in the scene, its board hidden until the game ends.
            manager.scorePanel = Part<ShelemScorePanel>(manager, "ScorePanel", false);
            BoardGameScenes.Set(manager.scorePanel, "cell", Prefab("ScoreCell", typeof(ShelemUIScoreDataCell)));
            manager.finishGamePanel = Part<ShelemUIFinishGame>(manager, "FinishGame", true);
            manager.finishGamePanel.panel.SetActive(false);
            Fill(manager.setHokme, 4, "hokmesSprites");
            manager.setTurnPanel = Part<ShelemUISetTurn>(manager, "SetTurn", true);
            for (int i = 0; i < 4; i++)
            {
                ShelemUIPlayer player = Part<ShelemUIPlayer>(manager, "Player" + i, true);
                player.sortingCardsSystem = Part<ShelemSortingCardsSystem>(player, "Hand", true);
                player.sortingCardsSystem.myPlayer = player;
                player.glow = Part<ShelemUIPlayerGlow>(player, "Glow", true);
                // The seat's turn timer lies in its own frame, which a turn shows and hides.
                player.timer.transform.SetParent(Part<RectTransform>(player, "TimerFrame", false), false);
                manager.players.Add(player);
            }
        }

        // A child object holding the component, active or not, as the scene places it.
        // Each seat's sticker bubble on its seat: the ones the room's stickers show on, by chair.
        static void SeatStickers(List<GameObject> made, IEnumerable<StickerMessage> seats) =>
            made.Select(m => m.GetComponent<Sticker_Manager>()).First(m => m).PlayersStickerMessage.AddRange(seats);

        static T Part<T>(Component owner, string name, bool active) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(active);
            go.transform.SetParent(owner.transform, false);
            return (T)Add(go, typeof(T));
        }

        // A prefab's button with its OnClick, the named method of a component on the object or its parents, which each copy
        // holds: Instantiate copies no listener added at run time, so each copy's PrefabClick binds its own as it wakes.
        static GameObject Clicked(GameObject prefab, string method)
        {
            Add(prefab, typeof(UnityEngine.UI.Button));
            ((PrefabClick)Add(prefab, typeof(PrefabClick))).method = method;
            return prefab;
        }

        sealed class PrefabClick : MonoBehaviour
        {
            public string method;

            void Awake() => GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => BoardGameScenes.CallUp(this, method));
        }

        // A prefab holding the components, its own RectTransform and components joined as the prefab holds them.
        static GameObject Prefab(string name, params Type[] types)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(prefabs.transform, false);
            var parts = types.Select(t => Add(go, t)).ToList();
            foreach (Component part in parts)
                foreach (FieldInfo f in part.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (f.FieldType == typeof(RectTransform) && (f.Name == "trans" || f.Name == "rectTransform")) f.SetValue(part, go.GetComponent<RectTransform>());
                    else if (f.GetValue(part) == null && parts.FirstOrDefault(f.FieldType.IsInstanceOfType) is { } other) f.SetValue(part, other);
            return go;
        }

        // Fills the named list or array fields with count entries: child objects holding the element's component, or blank assets.
        static void Fill(Component owner, int count, params string[] fields)
        {
            foreach (string name in fields)
            {
                FieldInfo f = owner.GetType().GetField(name);
                Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
                Array items = Array.CreateInstance(type, count);
                for (int i = 0; i < count; i++)
                {
                    var go = typeof(UnityEngine.Object).IsAssignableFrom(type) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                        ? new GameObject(name + i, typeof(RectTransform)) : null;
                    go?.transform.SetParent(owner.transform, false);
                    object item = go == null ? Activator.CreateInstance(type, true) : type == typeof(GameObject) ? go
                        : typeof(Transform).IsAssignableFrom(type) ? go.transform : Add(go, type);
                    if (item is UnityEngine.Object o && go == null) o.name = name + i;
                    items.SetValue(item, i);
                }
                f.SetValue(owner, f.FieldType.IsArray ? items : Activator.CreateInstance(f.FieldType, items));
            }
        }
    }
}
