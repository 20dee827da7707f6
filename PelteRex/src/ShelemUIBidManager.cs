/*
 * Runs the local player's side of Shelem bidding. It stores the current highest bid from the
 * server and shows the bid picker only to the owner whose id is given. It preselects five above
 * the current bid and enables the raise button only for a strictly higher choice. Button presses
 * post the selected bid, or 0 for a pass, to the server for the current turn. ShelemUIBidScroller
 * calls SetRaiseButtonActivity as the user drags and snaps.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShelemUIBidManager : MonoBehaviour
{
    /// <summary>
    /// Highest bid so far. A raise must exceed it.
    /// </summary>
    public int bid;
    public int selectedBid;


    public Button             raiseButton;
    public RectTransform      selectBidPanel;
    public ShelemUIBidScroller shelemUIBidScroller;
    public RectTransform      Parent;
    public void Awake () => raiseButton.onClick.AddListener(SendSelectedBid);

    public void StartBidding () => Parent.gameObject.SetActive(true);

    public void GetNewBid (byte newBid)
    {
        bid = newBid;
        shelemUIBidScroller.SelectBid(bid);
    }

    /// <summary>
    /// For the owner, the button is disabled until the scale-up finishes, then bid + 5 is
    /// preselected; for example, bid 120 gives 125. Other players get the panel shrunk and then
    /// deactivated.
    /// </summary>
    public void SetBidPanelActivity (byte id)
    {
        if (ShelemUIManager.Instance.players.Find(p => p.id == id).isOwner)
        {
            SetRaiseButtonActivity(false, -1);
            selectBidPanel.gameObject.SetActive(true);
            
            selectBidPanel
                .DOScale(Vector3.one, 1f)
                .SetEase(Ease.OutBack)
                .OnComplete
                (
                    () =>
                    {
                        selectedBid = bid + 5;
                        shelemUIBidScroller.SelectBid(selectedBid);
                        SetRaiseButtonActivity(true, selectedBid);
                    }
                );
        }
        else
        {
            selectBidPanel.DOScale(Vector3.zero, 0.5f)
                          .SetEase(Ease.InBack)
                          .OnComplete
                          (
                              () =>
                              {
                                  selectBidPanel.gameObject.SetActive(false);
                              }
                          );
        }
    }
    
    public void SetRaiseButtonActivity(bool ActivityRequest, int SelectedBid=0)
    {
        // Enabled only when the candidate is strictly above bid. The -1 passed above and false
        // from the scroller always disable it.
        if (SelectedBid > bid && ActivityRequest)
        {
            raiseButton.interactable = true;
            selectedBid = (byte)SelectedBid;
        }
        else
        {
            raiseButton.interactable = false;
        }
    }
    
    
    public void SendSelectedBid ()
    {
        // Blocks sending anything not above the current bid.
        if (selectedBid <= bid) return;
        ShelemUIManager.Instance.network.PostToServer_BidRequest((byte) ShelemUIManager.Instance.turn, (byte) selectedBid);
    }

    /// <summary>
    /// Resets the current bid to 100, which matches the scroller's default firstBid.
    /// </summary>
    public void ResetRound () => bid = 100;
    
    [ContextMenu("[   Pass   ]")]
    public void SendPass () => ShelemUIManager.Instance.network.PostToServer_BidRequest((byte) ShelemUIManager.Instance.turn, 0);
    [ContextMenu("[   Bid +5   ]")]
    public void Bid5 ()
    {
        selectedBid = (byte) (bid + 5);
        SendSelectedBid();
    }
}
