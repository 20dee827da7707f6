/*
 * Runs one centre popup with three boards (a message with an icon, an inquiry vote counter and an
 * inquiry result) plus the owner's your-turn prompt. Each Show method fills its texts, activates
 * only its own board, hides the ready-to-talk board and calls BeginShow, which scales the panel up
 * and closes it after the wait. ClosePanel shrinks the panel to zero and deactivates it when the
 * tween ends. The your-turn path delays its prompt and closes through MafiaUIReadyToTalkPanel's
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MafiaUITargetResultPanel : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private RectTransform panelRectTransform;
    [SerializeField] private RTLTextMeshPro titleText;


    [Space(20)]
    [Header("Popular Board")]
    [SerializeField] private GameObject popularBoard;
    [Space(5)]
    public Sprite like;
    public Sprite disLike;
    public Sprite shot;
    public Sprite quietNight;
    public Sprite execution;
    [Space(5)]
    [SerializeField] private RTLTextMeshPro bodyText;
    [Space(5)]
    [SerializeField] private Image icon;
    [SerializeField] private RectTransform iconRectTransform;

    [Space(20)]
    [Header("Inquiry Get Vote Board")]
    [SerializeField] private GameObject inquiryGetVoteBoard;
    [SerializeField] private RTLTextMeshPro inquiryVotersCount;
    [SerializeField] private RTLTextMeshPro inquirybodyText;

    [Space(20)]
    [Header("Inquiry Result Board")]
    [SerializeField] private GameObject inquiryResultBoard;
    [SerializeField] private RTLTextMeshPro mafiaDeadCountText;
    [SerializeField] private RTLTextMeshPro citizanDeadCountText;

    [Header("YourTurn Panel")]
    public MafiaUIReadyToTalkPanel readyToTalkPanel;

    private Coroutine showRoutine;
    private Coroutine yourturnCoroutine;
    /// <summary>
    /// Height that SetIconSize gives the icon in ShowPopularPanel.
    /// </summary>
    float maxIconSize = 200f;

    /// <summary>
    /// Stores the network turn when showTurn's delay starts, so the prompt is dropped if the turn
    /// has moved on by the end.
    /// </summary>
    private byte previousPlayer = 255;// uninitialized number player index

    #region Popular Panel

    /// <summary>
    /// Unlike UpdatePopularPanel, this sizes the icon with SetIconSize, which uses the rect's
    /// current ratio rather than the sprite's.
    /// </summary>
    public void ShowPopularPanel(string title, string body, Sprite icon, float waittingTime)
    {
        titleText.text = title;
        bodyText.text = body;
        this.icon.sprite = icon;
        SetIconSize();

        if (readyToTalkPanel != null)
            readyToTalkPanel.HideBoard();

        gameObject.SetActive(true);
        inquiryResultBoard.SetActive(false);
        inquiryGetVoteBoard.SetActive(false);
        popularBoard.SetActive(true);
        BeginShow(waittingTime);

    }


    /// <summary>
    /// A null argument leaves that part unchanged. A new icon takes the sprite's native size rather
    /// than maxIconSize, and visibility and timing are untouched.
    /// </summary>
    public void UpdatePopularPanel([CanBeNull] string title, [CanBeNull] string body, [CanBeNull] Sprite icon)
    {
        if (title != null)
            titleText.text = title;


        if (body != null)
            bodyText.text = body;


        if (icon != null)
        {
            this.icon.sprite = icon;
            this.icon.SetNativeSize();
        }
    }

    /// <summary>
    /// Keeps the icon's aspect ratio. The ratio is taken from the current rect, the height is set
    /// to maxIconSize and the width is scaled to match.
    /// For a 100×50 rect: ratio 2, width 400, size 400×200.
    /// </summary>
    private void SetIconSize()
    {
        float imgWidth = iconRectTransform.rect.width;
        float imgHeight = iconRectTransform.rect.height;

        float ratio = imgWidth / imgHeight;


        float newWidth = maxIconSize * ratio;


        iconRectTransform.sizeDelta = new Vector2(newWidth, maxIconSize);
    }

    #endregion


    #region Inquiry Result Panel
    /// <summary>
    /// The dead counts are shown as plain numbers. As in the other Show methods, the ready-to-talk
    /// board is hidden before this board appears.
    /// </summary>
    public void ShowInquiryResultPanel(string title, byte mafiaDeadCount, byte citizenDeadCount, float waittingTime)
    {

        titleText.text = title;
        mafiaDeadCountText.text = mafiaDeadCount.ToString();
        citizanDeadCountText.text = citizenDeadCount.ToString();

        if (readyToTalkPanel != null)
            readyToTalkPanel.HideBoard();
        gameObject.SetActive(true);
        inquiryResultBoard.SetActive(true);
        inquiryGetVoteBoard.SetActive(false);
        popularBoard.SetActive(false);
        BeginShow(waittingTime);
    }

    #endregion;



    #region Inquiry Get Vottes Panel
    /// <summary>
    /// Resets the counter to X0, shows the minimum from GetVottersAverage and calls the narrator's
    /// InquiryVote before the board is shown.
    /// </summary>
    public void ShowInquiryPanel(float waittingTime)
    {
        titleText.text = "رای گیری برای استعلام";
        inquiryVotersCount.text = "X0";
        inquirybodyText.text = "حداقل رای برای استعلام:" + GetVottersAverage().ToString();

        MafiaUIGameManager.head.narrator.InquiryVote();

        if (readyToTalkPanel != null)
            readyToTalkPanel.HideBoard();
        gameObject.SetActive(true);
        inquiryResultBoard.SetActive(false);
        inquiryGetVoteBoard.SetActive(true);
        popularBoard.SetActive(false);
        BeginShow(waittingTime);


    }

    /// <summary>
    /// Uses the same X prefix as the X0 set in ShowInquiryPanel.
    /// </summary>
    public void UpdateVoteInInquiryPanel(byte newVottersCount)
    {
        inquiryVotersCount.text = "X" + newVottersCount.ToString();
    }


    /// <summary>
    /// The body goes to the inquiry board's text, while a new icon replaces the same icon image
    /// that UpdatePopularPanel uses.
    /// </summary>
    public void UpdateInquiryPanel([CanBeNull] string title, [CanBeNull] string body, [CanBeNull] Sprite icon)
    {
        if (title != null)
            titleText.text = title;


        if (body != null)
            inquirybodyText.text = body;


        if (icon != null)
        {
            this.icon.sprite = icon;
            this.icon.SetNativeSize();
        }
    }

    #endregion;

    #region YourTurn
    /// <summary>
    /// Acts only on the owner's own turn, and only in DayTalking, Vindication or Execution. The
    /// panel is activated at zero scale with the background off, so nothing appears until showTurn
    /// calls BeginShow.
    /// </summary>
    public void ShowYourTurn(int NextTurn, float waitTime)
    {
       
        if (NextTurn != MafiaUIGameManager.head.ownerPlayer.index)
        {
            return;
        }

        if (MafiaUIGameManager.head.gameState != MafiaLogic.GameState.DayTalking && 
            MafiaUIGameManager.head.gameState != MafiaLogic.GameState.Vindication &&
            MafiaUIGameManager.head.gameState != MafiaLogic.GameState.Execution)
            return;

        titleText.text = "";
        bodyText.text = "";
        panelRectTransform.localScale = Vector3.zero;

        gameObject.SetActive(true);
        background.enabled = false;
        inquiryResultBoard.SetActive(false);
        inquiryGetVoteBoard.SetActive(false);
        popularBoard.SetActive(false);

        yourturnCoroutine = StartCoroutine(showTurn(NextTurn, waitTime));

    }


    /// <summary>
    /// Waits waitTime minus 5 seconds, which equals the ready panel's 5-second countdown; with
    /// waitTime 20 the prompt appears after 15 s. If the network turn changed during the wait, the
    /// prompt is cancelled; otherwise the ready panel's callback closes this panel on accept,
    /// reject or timeout.
    /// </summary>
    private IEnumerator showTurn(int NextTurn, float waitTime)
    {

        float timeWait = waitTime - 5f;
        previousPlayer = (byte)MafiaUIGameManager.head.network.Turn;
        yield return new WaitForSeconds(timeWait);
        if (previousPlayer == MafiaUIGameManager.head.network.Turn)
        {
            background.enabled = true;
            readyToTalkPanel.gameObject.SetActive(true);
            BeginShow(waitTime);
            readyToTalkPanel.StartPanel(() => ClosePanel());
        }
        else
        cancelShowYourTurnPanel();

    }
    /// <summary>
    /// Stops a pending showTurn, hides the ready panel and this panel at once, and re-enables the
    /// background that ShowYourTurn turned off.
    /// </summary>
    public void cancelShowYourTurnPanel()
    {

        if (yourturnCoroutine != null)
            StopCoroutine(yourturnCoroutine);

        readyToTalkPanel.gameObject.SetActive(false);
        background.enabled = true;
        gameObject.SetActive(false);

    }

    #endregion

    #region ShowBoard
    /// <summary>
    /// Stops any running close timer and tween before starting, so an earlier show cannot close or
    /// rescale the new one.
    /// </summary>
    private void BeginShow(float waittingTime, Ease easeMode = Ease.Linear)
    {
        if (showRoutine != null) StopCoroutine(showRoutine);
        panelRectTransform.DOKill();
        showRoutine = StartCoroutine(ShowPanelCoroutine(waittingTime, easeMode));
    }



    /// <summary>
    /// The scale-up starts from the panel's current scale: ShowYourTurn sets it to zero, and a
    /// finished ClosePanel has already left it at zero.
    /// </summary>
    private IEnumerator ShowPanelCoroutine(float waittingTime, Ease easeMode = Ease.Linear)
    {
        SelvoroLog.Log("[[StartPanel With " + waittingTime + "time]]");
        panelRectTransform.DOScale(Vector3.one, 0.5f).SetEase(easeMode);


        yield return new WaitForSeconds(waittingTime);
        SelvoroLog.Log("[[StopPanel]]");
        // Cleared first, so ClosePanel finds no timer to stop.
        showRoutine = null;

        ClosePanel(easeMode);
    }



    /// <summary>
    /// Cancels any pending close timer and running tween, scales the panel to zero over half a
    /// second, and deactivates the GameObject when that finishes. Calling it again mid-tween
    /// restarts the shrink.
    /// </summary>
    public void ClosePanel(Ease easeMode = Ease.Linear)
    {
        if (showRoutine != null)
        {
            StopCoroutine(showRoutine);
            showRoutine = null;
        }
        panelRectTransform.DOKill();
        panelRectTransform.DOScale(Vector3.zero, 0.5f)
            .SetEase(easeMode)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
    }
    #endregion

    /// <summary>
    /// A strict majority of living players by integer division: 7 alive gives 7/2+1 = 4, and 6
    /// alive also gives 4.
    /// </summary>
    int GetVottersAverage()
    {
        return MafiaUIGameManager.head.players.Where(p => p.state == Mafia_Player.PlayerHealthState.Alive).Count() / 2 + 1;
    }
}
