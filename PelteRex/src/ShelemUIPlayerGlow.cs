/*
 * Drives the turn glow. StartAnimation shows the glow and runs the animator. stopAnimation only
 * clears the run flag, so hiding the object and zeroing the speed are left to SetanimSpeedZero.
 */
using UnityEngine;

public class ShelemUIPlayerGlow : MonoBehaviour
{
    public Animator animator;

    void Start()
    {
        animator.SetBool("run", false);
        animator.speed = 0;
        this.gameObject.SetActive(false);
    }
    public void StartAnimation()
    {
        animator.SetBool("run", true);
        animator.speed = 1;
        this.gameObject.SetActive(true);
    }

    public void stopAnimation()
    {
        animator.SetBool("run", false);
    }

    public void SetanimSpeedZero()
    {
        animator.speed = 0;
        this.gameObject.SetActive(false);
    }
}
