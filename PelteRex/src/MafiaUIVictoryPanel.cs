/*
 * Builds and animates the end-of-game results panel. StartVictory creates one entry per player,
 * parents it under the mafia or citizen board by role team, sizes each board parent to its row
 * count, places the winning team's parent on top with the other directly below, then shows the
 * panel and runs a staggered scale-in sequence. The intro tweens grow items from zero scale, which
 * reset restores for the decorations and titles. Team value 0 means citizens and 1 means mafia.
 */
using System.Collections.Generic;
using DG.Tweening;
using static MafiaLogic;
using UnityEngine;
using UnityEngine.UI;

public class MafiaUIVictoryPanel : MonoBehaviour
{
    [Header("--- For Set Objects on Board ---")]
    public RectTransform citizenParent;

    public RectTransform mafiaParent;
    public RectTransform citizenBoard;
    public RectTransform mafiaBoard;
    public GameObject childBoard;
    /// <summary>
    /// Every entry created by StartVictory is appended here; nothing in this class clears the list.
    /// </summary>
    public List<MafiaVictoryPanelBoard> childBoards = new List<MafiaVictoryPanelBoard>();
    /// <summary>
    /// Set true at the end of StartVictory's setup and cleared by the test entries and by reset.
    /// </summary>
    private bool IsPanelFilled;
    /// <summary>
    /// Height reserved for a board's title, added once per board in CalculateHeightBoard.
    /// </summary>
    private readonly float BoardTitleSpace = 40;
    private readonly float BoardChildHeight = 120;

    [Header("--- All items for Animation ---")]
    [Space(30)]
    public RectTransform gunRight;

    public RectTransform gunLeft;
    public RectTransform starMid;
    public RectTransform starLeft;
    public RectTransform starRight;
    public RectTransform winBoard;
    public RectTransform exitButton;
    public RectTransform CitizenTitle;
    public RectTransform MafiaTitle;

    public void StartVictory(byte winnerTeam)
    {
        // Only 0 (citizens) and 1 (mafia) are handled; a larger value leaves the panel untouched.
        if (winnerTeam > 1)
            return;

        foreach (var player in MafiaUIGameManager.head.players)
        {
            var obj = Instantiate(childBoard).GetComponent<MafiaVictoryPanelBoard>();
            childBoards.Add(obj);

            // The player is assigned before FillData so the entry can read it when filling itself
            // with the winner team.
            obj.player = player;
            obj.FillData(winnerTeam);

            // Any team other than Bad goes to the citizen board.
            if (player.roleData.team == GameTeams.Bad)
                obj.rect.SetParent(mafiaBoard);
            else
                obj.rect.SetParent(citizenBoard);
        }

        // Heights are computed from childCount after parenting, so they include the new entries,
        // and SetBoardsPosition reads these heights, so it must run after.
        CalculateHeightBoard(citizenParent, citizenBoard.childCount);
        CalculateHeightBoard(mafiaParent,  mafiaBoard.childCount);
        SetBoardsPosition(winnerTeam);
        this.gameObject.SetActive(true);
        IsPanelFilled = true;
        CreateIntroAnimation(winnerTeam);
    }

    public void Exit()
    {
        SelvoroManager.Instance.socketController.ExitRoom(SelvoroManager.Instance.gamesManager.ActiveRoom, null);
    }

    #region Animation

    private void CreateIntroAnimation(byte WinnerTeam)
    {
        var sequence = DOTween.Sequence();
        var s = DOTween.Sequence();
        float duration = 0.3f;
        Ease ease = Ease.OutBack;

        sequence.Insert(.5f, winBoard.DOScale(Vector3.one, duration).SetEase(ease));
        sequence.Insert(.55f, starMid.DOScale(Vector3.one, duration).SetEase(ease));
        sequence.Insert(.6f, starLeft.DOScale(new Vector3(0.8f, 0.8f, 0.8f), duration).SetEase(ease));
        sequence.Insert(.65f, starRight.DOScale(new Vector3(0.8f, 0.8f, 0.8f), duration).SetEase(ease));
        sequence.Insert(.7f, gunRight.DOScale(Vector3.one, duration).SetEase(ease));
        // The -1 on x mirrors the left gun.
        sequence.Insert(.75f, gunLeft.DOScale(new Vector3(-1, 1, 1), duration).SetEase(ease));

        //Board Objects
        var bodyObjects = GetOrderedBodyObjects(WinnerTeam);
        bodyObjects.Add(exitButton);
        // Each body item starts 0.05s after the previous one, the first at 0.8s; with two titles,
        // four entries and the exit button, the seven items start at 0.8, 0.85 … 1.1s, each
        // scaling for 0.3s.
        float startTime = .75f;
        foreach (var item in bodyObjects)
        {
            startTime += .05f;
            sequence.Insert(startTime, item.DOScale(Vector3.one, duration).SetEase(ease));
        }

        sequence.Play();
    }

    // height =  "Const" *  Space + "childCount" * ChildsHEigh
    private void CalculateHeightBoard(RectTransform board, int childCount)
    {
        // For example, 3 rows give 40 + 3 * 120 = 400.
        float height = BoardTitleSpace + (childCount * BoardChildHeight);
        board.sizeDelta = new Vector2(board.sizeDelta.x, height);
    }


    // When Mafia win ==> mafia In Mid
    // When Mafia lose ==> mafia In bottom
    // When Citizen win ==> Citizen In Mid
    // When Citizen lose ==> Citizen In bottom
    private void SetBoardsPosition(byte WinnerTeam)
    {
        if (WinnerTeam == 0) // Citizens Team
        {
            // The winner's parent sits at y 0 and the loser's is shifted down by the winner's
            // height; with a citizen height of 400, the mafia parent lands at y -400.
            citizenParent.anchoredPosition = new Vector3(0, 0, 0);
            mafiaParent.anchoredPosition = new Vector3(0, -citizenParent.sizeDelta.y, 0);
        }
        else if (WinnerTeam == 1) // Maifa Team
        {
            mafiaParent.anchoredPosition = new Vector3(0, 0, 0);
            citizenParent.anchoredPosition = new Vector3(0, -mafiaParent.sizeDelta.y, 0);
        }
    }

    // return topToBottom order board objects
    // Title;childs;Title;childs
    private List<RectTransform> GetOrderedBodyObjects(byte WinnerTeam)
    {
        // The order matches the top-to-bottom stacking from SetBoardsPosition, so the scale-in
        // sweeps downward; any other team value returns an empty list.
        List<RectTransform> list = new List<RectTransform>();
        if (WinnerTeam == 1) //Mafia win 
        {
            list.Add(MafiaTitle);
            for (int i = 0; i < mafiaBoard.childCount; i++)
            {
                list.Add((RectTransform)mafiaBoard.GetChild(i));
            }

            list.Add(CitizenTitle);
            for (int i = 0; i < citizenBoard.childCount; i++)
            {
                list.Add((RectTransform)citizenBoard.GetChild(i));
            }
        }
        else if (WinnerTeam == 0) //Citizen win 
        {
            list.Add(CitizenTitle);
            for (int i = 0; i < citizenBoard.childCount; i++)
            {
                list.Add((RectTransform)citizenBoard.GetChild(i));
            }

            list.Add(MafiaTitle);
            for (int i = 0; i < mafiaBoard.childCount; i++)
            {
                list.Add((RectTransform)mafiaBoard.GetChild(i));
            }
        }

        return list;
    }

    [ContextMenu("TestMafiaWin")]
    public void TestMafiaWin()
    {
        // Run from the component's context menu; the flag is cleared before the panel is filled
        // again.
        IsPanelFilled = false;
        StartVictory(1);
    }

    [ContextMenu("TestCitizenWin")]
    public void TestCitizenWin()
    {
        IsPanelFilled = false;
        StartVictory(0);
    }

    [ContextMenu("reset")]
    public void reset()
    {
        IsPanelFilled = false;
        gameObject.SetActive(false);
        // Zero scale is the start state that CreateIntroAnimation grows each item from.
        winBoard.localScale = Vector3.zero;
        starMid.localScale = Vector3.zero;
        starLeft.localScale = Vector3.zero;
        starRight.localScale = Vector3.zero;
        gunRight.localScale = Vector3.zero;
        gunLeft.localScale = Vector3.zero;
        MafiaTitle.localScale = Vector3.zero;
        CitizenTitle.localScale = Vector3.zero;
    }

    #endregion
}
