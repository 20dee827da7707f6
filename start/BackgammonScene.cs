// The start's part for the Backgammon scene: what the scene holds without art, made before its references are
// wired: the 24 points (index = list order), the bars and borne-off trays of both colours, the two seats and
// their glows, the eight dice with their icons, the two dice animations (a clip that ends with its
// OnAnimationEnd event), the checker prefab, and the buttons with the handlers the scene binds to them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProgramStart
{
    static class BackgammonScene
    {
        public static void Shape(List<GameObject> made)
        {
            T Of<T>() => made.Select(r => r.GetComponent<T>()).First(c => c != null);
            backgamon_manager m = Of<backgamon_manager>();
            backgamon_dicemanager dice = Of<backgamon_dicemanager>();
            backgamon_NutCreator factor = Of<backgamon_NutCreator>();
            m.DiceManager = dice;
            m.Factor = factor;
            for (int i = 0; i < 24; i++) m.lines.Add(Line(m.transform, "Line" + i, i, backgamon_manager.Nutmode.none, backgamon_manager.NutState.InBoard));
            m.Die_lines.Add(Line(m.transform, "DeadWhite", -1, backgamon_manager.Nutmode.white, backgamon_manager.NutState.Dead));
            m.Die_lines.Add(Line(m.transform, "DeadBlack", 24, backgamon_manager.Nutmode.black, backgamon_manager.NutState.Dead));
            m.Win_lines.Add(Line(m.transform, "WinWhite", 24, backgamon_manager.Nutmode.white, backgamon_manager.NutState.Win));
            m.Win_lines.Add(Line(m.transform, "WinBlack", -1, backgamon_manager.Nutmode.black, backgamon_manager.NutState.Win));
            for (int i = 0; i < 2; i++)
            {
                m.players.Add(Make<backgamon_player>(m.transform, "Player" + i));
                m.players[i].index = i;
                m.PlayersGlows.Add(Child(m.transform, "PlayerGlow" + i));
                m.PlayersGlows[i].SetActive(false);
            }

            GameObject wheel = Child(m.transform, "panel_turn");
            wheel.SetActive(false);
            m.panel_turn = wheel.AddComponent<backgamon_StartTurn>();
            m.panel_turn.Players_Glow = new[] { Make<Image>(wheel.transform, "Glow0"), Make<Image>(wheel.transform, "Glow1") };

            for (int i = 0; i < 8; i++)
            {
                var die = Make<backgamon_dice>(dice.transform, "Dice" + i);
                die.index = i;
                (i < 4 ? dice.Player_0_Dices : dice.Player_1_Dices)[i % 4] = die;
            }
            for (int i = 0; i < 2; i++)
            {
                GameObject clip = Child(dice.transform, "DiceAnimation" + i);
                clip.SetActive(false);
                var handler = clip.AddComponent<backgamon_DiceAnimationHandler>();
                clip.AddComponent<ClipEnd>().end = handler.OnAnimationEnd;
                dice.DicesAnimation.Add(handler);
            }
            for (int i = 0; i <= 6; i++) dice.Dice_Icons.Add(Blank());
            Press(dice.DiceButton.gameObject, dice.StartTakeDiceAnimation);
            Press(dice.ChangeDiceBtnPlayer, dice.Change_DiceSelect);
            Press(dice.Button_Undo, dice.Click_Undo).gameObject.AddComponent<Image>();
            Press(dice.Button_Done, dice.Click_Done);

            // What the scene shows only when the code shows it.
            backgamon_Douve douve = Of<backgamon_Douve>();
            foreach (GameObject hidden in new[] { dice.Button_Undo, dice.Button_Done, dice.panelCantMove, dice.ShowPanelDiceClick, m.Panel_game, douve.Panel_Applicant, douve.Panel_Answerer })
                hidden.SetActive(false);

            GameObject holder = Child(factor.transform, "[Prefab]");
            holder.SetActive(false);
            var nut = Make<backgamon_nut>(holder.transform, "Nut");
            nut.trans = (RectTransform)nut.transform;
            factor.Nut = nut.gameObject;
            factor.Nut_Icon = new[] { Blank(), Blank() };

            // The doubling panel's buttons; its answer panel's two are children it has no field for.
            Press(douve.Douve_btn, douve.ClickDouve);
            Press(douve.Panel_Applicant_btn_0, douve.SendDouve);
            Press(douve.Panel_Applicant_btn_1, douve.CancelDouve);
            Press(Child(douve.Panel_Answerer.transform, "AcceptButton"), douve.AcceptDouve);
            Press(Child(douve.Panel_Answerer.transform, "RejectButton"), douve.RejectDouve);

            // The developer panel's buttons: the next roll from its two fields, the computer's level.
            backgamon_TestDice test = Of<backgamon_TestDice>();
            Press(Child(test.transform, "SetDicesButton"), test.SetDicesValues);
            Press(test.buttonBotDifficulty.gameObject, test.SetBotDifficulty);
        }

        static backgamon_line Line(Transform parent, string name, int index, backgamon_manager.Nutmode mode, backgamon_manager.NutState state)
        {
            var line = Make<backgamon_line>(parent, name);
            line.index = index;
            line.line_Mode = mode;
            line.state = state;
            for (int i = 0; i < 16; i++) line.Nuts_Place.Add((RectTransform)Child(line.transform, "Place" + i).transform);
            // Its tap target shows only when the code makes the point playable.
            Press(line.Click_Button, line.RequestToClick).gameObject.SetActive(false);
            return line;
        }

        static Button Press(GameObject go, UnityEngine.Events.UnityAction action)
        {
            Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            button.onClick.AddListener(action);
            return button;
        }

        static T Make<T>(Transform parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        static Sprite Blank() => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);

        // The dice clip: it plays while its object is shown and fires its end event after its length.
        sealed class ClipEnd : MonoBehaviour
        {
            internal Action end;

            void OnEnable() => StartCoroutine(Play());

            IEnumerator Play()
            {
                yield return new WaitForSeconds(0.5f);
                end();
            }
        }
    }
}
