using System;
using System.Collections;
using System.Collections.Generic;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One seat of the client board: its lines, checkers, score, turn timer and doubling cube.
/// </summary>
public class backgamon_player : MonoBehaviour
{
    public Present present;
    public int index;
    public int Score;
    public bool IsBot;
    public bool DouveTurn = true;
    public backgamon_manager.NutState state;
    public List<backgamon_line> WinLine = new List<backgamon_line>();
    public backgamon_line DeadLine;
    public backgamon_line Vectory_line;
    public List<backgamon_nut> nuts = new List<backgamon_nut>();
    public int SpaceToWin;

    [Header("UI")]
    public Slider timer;
    public ProfileImage Profile;
    public RTLTextMeshPro Name;
    public RTLTextMeshPro ScoreText;
    public RTLTextMeshPro SpaceText;
    public RTLTextMeshPro PlusScoreText;
    public GameObject Douve;
    public Text DouveText;

    private DateTime EndTurnTime;
    private backgamon_bot _bot;
    /// <summary>
    /// Plays this seat offline when IsBot is set.
    /// </summary>
    public backgamon_bot bot => _bot ??= new backgamon_bot(this);

    public void SetUiData()
    {
        Name.text = present.user.Name;
        Profile.SetImageByUser(present.user);
        ScoreText.text = Score.ToString();
        SetSpaceValue();
    }

    /// <summary>
    /// As BackgamonLogic_Player.SetState: Dead with checkers on the bar; Win when every checker is
    /// in its home board or borne off.
    /// </summary>
    public void SetPlayerState()
    {
        state = DeadLine.nuts.Count > 0 ? backgamon_manager.NutState.Dead : backgamon_manager.NutState.InBoard;
        int count = Vectory_line.nuts.Count;
        foreach (var line in WinLine)
        {
            if ((int)line.line_Mode == index)
                count += line.nuts.Count;
        }
        if (nuts.Count == count)
            state = backgamon_manager.NutState.Win;
    }

    /// <summary>
    /// Shows the pips this seat still needs to bear everything off.
    /// </summary>
    public void SetSpaceValue()
    {
        SpaceToWin = 0;
        foreach (var nut in nuts)
        {
            nut.SetScpaceValue();
            SpaceToWin += nut.SpaceValue;
        }
        SpaceText.text = SpaceToWin.ToString();
    }

    public void StartTimer(int LengthTurnMiliSeconds, DateTime StartTurnDateTime)
    {
        timer.maxValue = LengthTurnMiliSeconds;
        EndTurnTime = StartTurnDateTime.AddMilliseconds(LengthTurnMiliSeconds);
        TimeToMove();
    }

    /// <summary>
    /// Runs every fixed frame on the turn's seat: the slider shows the milliseconds left.
    /// </summary>
    public void TimeToMove()
    {
        timer.value = Math.Max(0f, (float)(EndTurnTime - Utility.GetUtcNow()).TotalMilliseconds);
    }

    /// <summary>
    /// active marks the seat that holds the cube; Coefficient is the stake shown on it.
    /// </summary>
    public void SetDouve(bool active, int Coefficient)
    {
        Douve.SetActive(active);
        DouveText.text = "x" + Coefficient.ToString();
    }

    public void ShowPlusScoreInBoard(int value)
    {
        StartCoroutine(ShowPlusScore(value));
    }

    private IEnumerator ShowPlusScore(int value)
    {
        PlusScoreText.text = "+" + value.ToString();
        PlusScoreText.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        PlusScoreText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Callers pass the new match score (the server's total), which is shown.
    /// </summary>
    public void AddScore(int score)
    {
        Score = score;
        ScoreText.text = Score.ToString();
    }
}
