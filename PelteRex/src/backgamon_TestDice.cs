/*
 * Offline test controls. One method copies two typed dice values into the manager. The other
 * cycles the second player's bot difficulty and animates the new label text and the button colour.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class backgamon_TestDice : MonoBehaviour
{
    public TMP_InputField Dice_0;
    public TMP_InputField Dice_1;
    public float duration = 0.5f; // مدت انیمیشن
    public Color colorDifficulty_Easy;
    public Color colorDifficulty_Normal;
    public Color colorDifficulty_Hard;
    public Button buttonBotDifficulty;    
    public Text textBotDifficulty;

    public void SetDicesValues() //Func for button in Master;
    {
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            // Both fields must parse, and && skips the second field when the first fails. On
            // failure the manager's dice keep their old values and only a warning is logged.
            int firstDice, secondDice;

            // تبدیل ورودی‌های متنی به عدد
            if (int.TryParse(Dice_0.text, out firstDice) && int.TryParse(Dice_1.text, out secondDice))
            {
                backgamon_manager.head.dice_0 = firstDice;
                backgamon_manager.head.dice_1 = secondDice;
            }
            else
            {
                Debug.LogWarning("مقدار تاس باید عدد صحیح باشد.");
            }
        }
    }
    public void SetBotDifficulty()
    {
        // Only works in offline games and while turn is 0.
        if (backgamon_manager.head.GameMode != backgamon_manager.Mode.Offline || backgamon_manager.head.turn != 0) return;
        // This value survives only if the current difficulty matches none of the three cases. It
        // is then written back, and the default branch below returns before the UI changes.
        int int_difficulty = 50;
        BackgamonLogicBot.Difficulty newDifficulty;
        newDifficulty = (BackgamonLogicBot.Difficulty)int_difficulty;
        newDifficulty = (BackgamonLogicBot.Difficulty)int_difficulty;

        // Cycle: easy to Normal, Normal to Hard, Hard back to easy.
        switch (backgamon_manager.head.server.players[1]._AiBot._difficulty)
        {
            case BackgamonLogicBot.Difficulty.easy:
                newDifficulty = BackgamonLogicBot.Difficulty.Normal;
                break;
            case BackgamonLogicBot.Difficulty.Normal:
                newDifficulty = BackgamonLogicBot.Difficulty.Hard;
                break;
            case BackgamonLogicBot.Difficulty.Hard:
                newDifficulty = BackgamonLogicBot.Difficulty.easy;
                break;
        }
        backgamon_manager.head.server.players[1]._AiBot._difficulty = newDifficulty;
        string diifText;
        Color color;
        switch (newDifficulty)
        {
            case BackgamonLogicBot.Difficulty.easy:
                diifText = "Easy";
                color = colorDifficulty_Easy;
                break;
            case BackgamonLogicBot.Difficulty.Normal:
                diifText = "Normal";
                color = colorDifficulty_Normal;
                break;
            case BackgamonLogicBot.Difficulty.Hard:
                diifText = "Hard";
                color = colorDifficulty_Hard;
                break;
            default:
                Debug.LogWarning($"درجه سختی ناشناخته: {newDifficulty}");
                return;
        }
        // حذف توئین‌های قبلی
        textBotDifficulty.DOKill(false);
        // DOKill(false) stops running tweens without completing them, so repeated taps do not
        // stack text or colour animations.
        buttonBotDifficulty.image.DOKill(false);

        // Clearing first makes DOText type the new label from empty over duration seconds, while
        // the button colour fades in parallel.
        textBotDifficulty.text = "";
        // انیمیشن تغییر متن و رنگ با DOTween
        textBotDifficulty.DOText(diifText, duration);
        buttonBotDifficulty.image.DOColor(color, duration);
      
    }
}
