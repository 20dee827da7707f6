/*
 * Shows the per-round score table. Profile images are filled for seats 0 to 3, one row cell is
 * added for each new round, and the panel grows in and shrinks out with DOTween scale animations.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShelemScorePanel : MonoBehaviour
{
    [SerializeField]
    private GameObject cell;
    public RectTransform cellsParent;
    public RectTransform panel;
    public Button backButton;
    private System.Collections.Generic.List<ShelemUIScoreDataCell> _cells = new System.Collections.Generic.List<ShelemUIScoreDataCell>();
    public ProfileImage player0;
    public ProfileImage player1;
    public ProfileImage player2;
    public ProfileImage player3;

    public void fillProfilesData()
    {
        // Each Find expects a player with that id in the manager's list. A missing id gives null,
        // and reading its present field then throws.
        player0.SetImageByUser(ShelemUIManager.Instance.players.Find(p => p.id == 0).present.user);
        player1.SetImageByUser(ShelemUIManager.Instance.players.Find(p => p.id == 1).present.user);
        player2.SetImageByUser(ShelemUIManager.Instance.players.Find(p => p.id == 2).present.user);
        player3.SetImageByUser(ShelemUIManager.Instance.players.Find(p => p.id == 3).present.user);

    }
    public void CreateRoundScore(System.Collections.Generic.List<ShelemRoundScoreData> roundScores)
    {
        foreach (ShelemRoundScoreData roundScore in roundScores)
        {
            // Rows are added only for ids above the last cell's id, so passing the whole history
            // again adds just the new rounds. For example, with cells 1 and 2, an input of 1, 2, 3
            // adds only 3. The input is expected in ascending id order.
            if (_cells.Count == 0 || (roundScore.id > _cells[_cells.Count - 1].id))
            {
                ShelemUIScoreDataCell newCell = Instantiate(cell, cellsParent).GetComponent<ShelemUIScoreDataCell>();
                newCell.Setup(roundScore);
                _cells.Add(newCell);
            }
        }
    }

    public void Show(bool backBtnActivity)
    {
        backButton.gameObject.SetActive(backBtnActivity);
        gameObject.SetActive(true);
        // Grows from the current scale to full size over half a second. After Hide, it starts from
        // zero.
        panel.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
    }
    public void Hide()
    {
        // The object is deactivated only in OnComplete, so the shrink animation stays visible
        // until it ends.
        panel.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(
            () =>
            {
                gameObject.SetActive(false);
                return;
            });
    }

}
