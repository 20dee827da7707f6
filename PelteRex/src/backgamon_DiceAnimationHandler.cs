/*
 * Starts the dice animation by playing the dice sound and showing this object. The end of the
 * animation hides it again and calls the dice manager's ClickDice.
 */
using UnityEngine;

public class backgamon_DiceAnimationHandler : MonoBehaviour
{
    public Animation DiceMove;
    public Animator animator;

    public void StartDiceAnimation()
    {
        backgamon_manager.head.PlaySound(backgamon_manager.head.dice_sound, 0.1f);
        this.gameObject.SetActive(true);
    }

    public void OnAnimationEnd()
    {
        this.gameObject.SetActive(false);
        backgamon_manager.head.DiceManager.ClickDice();
    }
}
