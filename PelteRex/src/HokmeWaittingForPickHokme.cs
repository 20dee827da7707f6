/*
 * Runs the panel shown while a king picks the trump suit. It shows the four players, each team's
 * total rounds, the gain since it was last shown, and up to seven "dast" markers per team. OnHokme
 * refreshes all of this and is called from HokmeTurnPanel. OpenPanel and ExitPanel switch the
 * trump-selection view on and off, and also move the OK button between full and half alpha along
 * with its clickable state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

public class HokmeWaittingForPickHokme : MonoBehaviour
{
    public Image backImage;

    [HeaderAttribute("TopTeam - 0")]
    public ProfileImage Player_0_Profile;
    public ProfileImage Player_2_Profile;
    public RTLTextMeshPro Player_0_Name;
    public RTLTextMeshPro Player_2_Name;
    public RTLTextMeshPro Team_0_AllScore;
    public RTLTextMeshPro Team_0_NewScore;
    public GameObject Team_0_NewScore_Parent;
    public List<Image> Team_0_Dasts = new List<Image>();
    /// <summary>
    /// The team-1 round total as of the last update; LoadScores compares it with the current total
    /// to work out the gain.
    /// </summary>
    public int Team_0_passScore;
    public int Team_0_DastNumber;


    [HeaderAttribute("TopTeam - 1")]
    public ProfileImage Player_1_Profile;
    public ProfileImage Player_3_Profile;
    public RTLTextMeshPro Player_1_Name;
    public RTLTextMeshPro Player_3_Name;
    public RTLTextMeshPro Team_1_AllScore;
    public RTLTextMeshPro Team_1_NewScore;
    public List<Image> Team_1_Dasts = new List<Image>();
    public GameObject Team_1_NewScore_Parent;
    public int Team_1_passScore;
    public int Team_1_DastNumber;

    [HeaderAttribute("Public Methodes")]
    public bool OnWithBtn;


    [HeaderAttribute("Panels For OpenAndClose")]
    public GameObject SetHokmPanel;
    public GameObject BackBtn;
    public GameObject TopText;
    public GameObject WattingForHokme;
    public GameObject Hokms;


    public Button OK_Btn;
    public RTLTextMeshPro OK_Btn_text;

    public void Start()
    {
        // The button starts at half alpha and ignores clicks until OpenPanel turns it on.
        OK_Btn.image.color = new Color(OK_Btn.image.color.r, OK_Btn.image.color.g, OK_Btn.image.color.b, 0.5f);
        OK_Btn_text.color = OK_Btn.image.color;
        OK_Btn.image.raycastTarget = false;
        OK_Btn.interactable = false;
    }
    public void OnEnable()
    {
        // The back image is hidden while this panel is enabled and shown again in OnDisable.
        backImage.enabled = false;
    }
    public void OnHokme()
    {
        OnWithBtn = false;

        LoadProfilesAndNames();
        LoadScores();
        SetDastsenable();

    }
    public void OnDisable()
    {
        OnWithBtn = false;
        backImage.enabled = true;
    }


    /// <summary>
    /// The gain is newvalue - passvalue; for example, a previous total of 3 and a new total of 5
    /// shows "+2". Seats 0 and 2 display the gain under team 0, and seats 1 and 3 under team 1.
    /// Both stored totals are then updated to the table's current values.
    /// </summary>
    public void GetNewValue(int winner, int passvalue, int newvalue)
    {
        int newValue = newvalue - passvalue;
        if (winner == 0 || winner == 2)
        {
            Team_0_NewScore_Parent.SetActive(true);
            Team_1_NewScore_Parent.SetActive(false);
            Team_0_NewScore.text = "+" + newValue;
        }
        else if (winner == 1 || winner == 3)
        {
            Team_0_NewScore_Parent.SetActive(false);
            Team_1_NewScore_Parent.SetActive(true);
            Team_1_NewScore.text = "+" + newValue;
        }
        Team_0_passScore = HokmeManager._head.table.team_1_round;
        Team_1_passScore = HokmeManager._head.table.team_2_round;
    }
    public void OpenPanel()
    {
        OnWithBtn = true;
        SetHokmPanel.SetActive(true);
        BackBtn.SetActive(true);
        TopText.SetActive(false);
        WattingForHokme.SetActive(true);
        Hokms.SetActive(false);
        OK_Btn.interactable = true;
        OK_Btn.image.raycastTarget = true;
        OK_Btn.image.color = new Color(OK_Btn.image.color.r, OK_Btn.image.color.g, OK_Btn.image.color.b, 1f);
        OK_Btn_text.color = OK_Btn.image.color;

    }
    public void ExitPanel()
    {
        SetHokmPanel.SetActive(false);
        BackBtn.SetActive(false);
        TopText.SetActive(true);
        WattingForHokme.SetActive(false);
        Hokms.SetActive(false);
        OK_Btn.interactable = false;
        OK_Btn.image.raycastTarget = false;
        OK_Btn.image.color = new Color(OK_Btn.image.color.r, OK_Btn.image.color.g, OK_Btn.image.color.b, 0.5f);
        OK_Btn_text.color = OK_Btn.image.color;

    }


    /// <summary>
    /// The player at PlayerList position k supplies the index into the room's Presents for portrait
    /// and name slot k.
    /// </summary>
    private void LoadProfilesAndNames()
    {
        Player_0_Profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[0].index].user);
        Player_1_Profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[1].index].user);
        Player_2_Profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[2].index].user);
        Player_3_Profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[3].index].user);

        Player_0_Name.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[0].index].user.Name;
        Player_1_Name.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[1].index].user.Name;
        Player_2_Name.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[2].index].user.Name;
        Player_3_Name.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.PlayerList[3].index].user.Name;
    }
    private void LoadScores()
    {
        Team_0_AllScore.text = HokmeManager._head.table.team_1_round.ToString();
        Team_1_AllScore.text = HokmeManager._head.table.team_2_round.ToString();
        // Team 0 is checked first, so if both totals rose only team 0's gain is shown. If neither
        // rose, the gain labels keep their previous visibility and the stored totals are not
        // updated.
        int winner = -1;
        if (Team_0_passScore < HokmeManager._head.table.team_1_round)
        {
            winner = 0;
            GetNewValue(winner, Team_0_passScore, HokmeManager._head.table.team_1_round);

        }
        else if (Team_1_passScore < HokmeManager._head.table.team_2_round)
        {
            winner = 1;
            GetNewValue(winner, Team_1_passScore, HokmeManager._head.table.team_2_round);
        }


    }
    /// <summary>
    /// Walks seven marker slots, so both lists need at least seven images. For example, a
    /// DastNumber of 2 turns on images 0 and 1 and turns off images 2 through 6.
    /// </summary>
    private void SetDastsenable()
    {
        for (int i = 0; i < 7; i++)
        {
            if (i < Team_0_DastNumber)
            {
                Team_0_Dasts[i].enabled = true;
            }
            else
            {
                Team_0_Dasts[i].enabled = false;
            }
            if (i < Team_1_DastNumber)
            {
                Team_1_Dasts[i].enabled = true;
            }
            else
            {
                Team_1_Dasts[i].enabled = false;
            }
        }
    }

}
