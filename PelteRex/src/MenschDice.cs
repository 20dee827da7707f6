/*
 * Drives the dice for the Mensch game. Offline, ClickeDice takes a value from the local logic;
 * online, it sends a request and GetDiceRequest later receives the value. Both paths set DiceValue
 * and call StartDiceAnimation. StopDiceAnimation shows the final face and tells the current turn's
 * player to Play. RestartDice prepares the die for the next turn, and Sprites[0], shown while
 * DiceValue is 0, marks an unrolled die.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MenschDice : MonoBehaviour
{
    public int DiceValue;
    public GameObject DiceBlocker;
    public GameObject Black_Background_Panel;
    public GameObject AnimationObject;
    public Image image;
    public Image Glow;
    public Image Dice_image;
    public Sprite[] Sprites = new Sprite[7];
    public Animator anim;

    [Header("Choose Dice Value")] 
    public bool SetDice;

    public bool DiceEnded;
    public int DicePublicValue;


    public void Start()
    {
        anim.speed = 0;
        Glow.enabled = false;
    }

    public void ClickeDice() {
        if (MenschManager.head.Mode == MenschManager.GameMode.Offline) {
            // DiceValue 0 means the die has not been rolled yet. Only RestartDice sets it back to
            // 0, so repeated clicks within one turn do nothing.
            if (DiceValue == 0) {
                Glow.enabled = false;
                DiceValue = MenschManager.head.logic.TakeDice(MenschManager.head.Turn);
                if (DiceValue == 6) {
                    MenschManager.head.PlaySound(MenschManager.head.DiceGet6, 0.1f);
                } else
                    MenschManager.head.PlaySound(MenschManager.head.DiceClick, 0.1f);

                StartDiceAnimation();
            }
        } else if (MenschManager.head.Mode == MenschManager.GameMode.Online) {
            // The sprite test blocks a second request once StartDiceAnimation has shown a rolled
            // face.
            if (MenschManager.head.MyPresent.ChairNumber == MenschManager.head.network.Turn && image.sprite == Sprites[0]) {
                MenschManager.head.network.SendDiceRequest();
            }
        }
    }

    public void StartDiceAnimation() {
        Dice_image.enabled = false;
        DiceBlocker.SetActive(true);
        // Random.Range with ints excludes the maximum, so the z rotation is 0 to 359 degrees.
        AnimationObject.GetComponent<RectTransform>().rotation = Quaternion.Euler(0f, 0f, Random.Range(0, 360));
        AnimationObject.SetActive(true);
        anim.speed = 1f;
        image.sprite = Sprites[DiceValue];
    }

    public void StopDiceAnimation() {
        DiceEnded = true;
        image.sprite = Sprites[DiceValue];
        anim.speed = 0f;
        AnimationObject.SetActive(false);

        // Online play uses the network turn; offline play uses the local Turn.
        if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
            MenschManager.head.players[MenschManager.head.Turn].Play();
        else if (MenschManager.head.Mode == MenschManager.GameMode.Online)
            MenschManager.head.players[MenschManager.head.network.Turn].Play();

        if (MenschManager.head.Turn == MenschManager.head.MyPresent.ChairNumber.Value) {
            Black_Background_Panel.SetActive(false);
        }
        Glow.enabled = false;
    }

    public void GetDiceRequest(int Dice) {
        MenschManager.head.Dice.DiceBlocker.SetActive(true);
        Black_Background_Panel.SetActive(false);
        DiceValue = Dice;
        StartDiceAnimation();

        if (DiceValue == 6) {
            MenschManager.head.PlaySound(MenschManager.head.DiceGet6, 0.1f);
        } else
            MenschManager.head.PlaySound(MenschManager.head.DiceClick, 0.1f);
        Glow.enabled = false;
    }

    /// <summary>
    /// Coroutine that pauses a fixed 0.5 s, plus WaitTime only online, then lights the glow for
    /// whoever's turn it is. Online that means the local chair when it holds the turn; offline only
    /// seat 0 gets the glow.
    /// </summary>
    public IEnumerator RestartDice(float WaitTime = 0f) {
        MenschManager.head.BlockPanel.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        if (MenschManager.head.Mode == MenschManager.GameMode.Online && WaitTime > 0) {
            yield return new WaitForSeconds(WaitTime);
        }


        if (MenschManager.head.Mode == MenschManager.GameMode.Online && MenschManager.head.MyPresent.ChairNumber == (byte)MenschManager.head.network.Turn) {
            Glow.enabled = true;
            Black_Background_Panel.SetActive(true);
        } else if (MenschManager.head.Mode == MenschManager.GameMode.Offline && MenschManager.head.Turn == 0) {
            Glow.enabled = true;
        }

        MenschManager.head.players[MenschManager.head.Turn].ActiveTurn();
        MenschManager.head.StartTimer(MenschManager.head.players[MenschManager.head.Turn].Timer);
        // DiceValue is cleared only while the animation is stopped, so a roll that is still
        // animating keeps its value.
        if (anim.speed == 0) {
            DiceValue = 0;
            image.sprite = Sprites[DiceValue];
        }
    }
}
