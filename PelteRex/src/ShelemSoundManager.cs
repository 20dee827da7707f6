/*
 * Plays game sounds, using one AudioSource for short effects and another for the background clip
 * started in Start.
 */
using UnityEngine;

public class ShelemSoundManager : MonoBehaviour
{
    public AudioSource audioSource;

    public AudioSource  audioSourceBackground;

    [Space(10)]
    public AudioClip showHokmeSound;
    public AudioClip playCardSound;
    public AudioClip playHokmeCardSound;
    public AudioClip selectCardSound;
    public AudioClip unSelectCardSound;
    public AudioClip collectingTableCardsSound;
    public AudioClip startTurnSound;
    public AudioClip backGroundSound;
    public AudioClip finishRoundSound;
    public AudioClip winGameSound;
    public AudioClip loseGameSound;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        audioSourceBackground.PlayOneShot(backGroundSound);
    }

    public void PlaySound(AudioClip clip)
    {
        // PlayOneShot lets clips overlap on the one source instead of cutting off the one already
        // playing.
        audioSource.PlayOneShot(clip);
    }
}
