/*
 * Shows the end-of-game panel. It plays a win or lose sound based on the local player's team, then
 * fills the two winner and two loser name labels from the seats of the winning team. Finally it
 * opens the panel and releases the animator, which Awake held frozen.
 */
using RTLTMPro;
using UnityEngine;

public class ShelemUIFinishGame : MonoBehaviour
{
    [SerializeField]
    public GameObject panel;
    [SerializeField]
    public RectTransform board;
    [SerializeField, Space(10)]
    public Animator animator;

    [SerializeField, Space(10)]
    public ProfileImage firstWinnerProfile;
    [SerializeField]
    public ProfileImage secondWinnerProfile;
    [SerializeField, Space(10)]
    public ProfileImage firstLoserProfile;
    [SerializeField]
    public ProfileImage secondLoserProfile;

    [SerializeField, Space(10)]
    public RTLTextMeshPro firstWinnerName;
    [SerializeField]
    public RTLTextMeshPro secondWinnerName;
    [SerializeField, Space(10)]
    public RTLTextMeshPro firstLoserName;
    [SerializeField]
    public RTLTextMeshPro secondLoserName;

    public void Awake()
    {
        // Speed 0 holds the finish animation still until ShowFhinishGame sets the speed back to 1
        // after filling the names.
        animator.speed = 0;
    }
    public void ShowFhinishGame(ShelemLogic.State winState)
    {
        // The sound follows the local player's team: Team0Win is team 0, Team1Win team 1.
        if (ShelemUIManager.Instance.players[0].team == (byte)winState - (byte)ShelemLogic.State.Team0Win)
        {
            ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.winGameSound);
        }
        else
        {
            ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.loseGameSound);
        }
        SelvoroLog.Log("WIN");
        // Seats 0 and 2 are paired against seats 1 and 3, so the winner labels are filled by seat
        // id. A missing present or user leaves a label null. Any other winState leaves all four
        // labels as they were, but the panel still opens.
        if (winState == ShelemLogic.State.Team0Win)
        {
            firstWinnerName.text = ShelemUIManager.Instance.players.Find(p => p.id == 0).present?.user?.Name;
            secondWinnerName.text = ShelemUIManager.Instance.players.Find(p => p.id == 2).present?.user?.Name;
            firstLoserName.text = ShelemUIManager.Instance.players.Find(p => p.id == 1).present?.user?.Name;
            secondLoserName.text = ShelemUIManager.Instance.players.Find(p => p.id == 3).present?.user?.Name;
        }
        else if (winState == ShelemLogic.State.Team1Win)
        {
            firstWinnerName.text = ShelemUIManager.Instance.players.Find(p => p.id == 1).present?.user?.Name;
            secondWinnerName.text = ShelemUIManager.Instance.players.Find(p => p.id == 3).present?.user?.Name;
            firstLoserName.text = ShelemUIManager.Instance.players.Find(p => p.id == 0).present?.user?.Name;
            secondLoserName.text = ShelemUIManager.Instance.players.Find(p => p.id == 2).present?.user?.Name;
        }

        panel.SetActive(true);

        animator.speed = 1;
    }
}
