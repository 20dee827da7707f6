/*
 * Handles pressing, dragging and releasing a hand card. A press on one's own active card during
 * one's turn takes the shared IsCardSelectForDrag lock. After 0.15 s, if the pointer is still down
 * and the drag panel is empty, the card is moved under DragAndDropPanel and handed to the manager,
 * which moves it. On release, dropping outside CancelDragPlace plays the card through Done,
 * dropping inside it returns the card through Cancel, and a release before dragging began counts
 * as a click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HokmeCard_Draggable : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler
{
    public Canvas canvas;

    public RectTransform rectTransform;

    public RectTransform HandPoint;

    public PassoreCard card;

    public bool isDragging;

    public bool Pointer;

    public void MoveCard()
    {
        if (isDragging)
        {
            HokmeManager._head.card_rectTransform = rectTransform;
            HokmeManager._head.isDragging = true;

        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {

        if (card.isactive && !HokmeManager._head.IsCardSelectForDrag)
        {
            // && binds tighter than ||, so this is either the full online check (chair and network
            // turn) or the full offline check (seat 0 and UserTurn 0).
            if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online && card.Myplayer.index == HokmeManager._head.ClientPlayer.ChairNumber.Value && HokmeManager._head.network.Turn == HokmeManager._head.Client_Index || HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline && card.Myplayer.index == 0 && HokmeManager._head.server.UserTurn == 0)
            {
                Pointer = true;
                HokmeManager._head.IsCardSelectForDrag = true;
                StartCoroutine(isDraggingActive());
                return;
            }
        }

        // A press on one's own active card that is not already on the table, and that failed the
        // check above, clears any drag state.
        if (card.Myplayer.index == HokmeManager._head.ClientPlayer.ChairNumber.Value && card.isactive && card.trans.parent != card.Myplayer.TablePlace.transform)
        {
            Pointer = false;
            isDragging = false;
            card.Myplayer.PlayerDragCard = false;
            HokmeManager._head.table.CancelDragPlace.gameObject.SetActive(false);
        }
    }

    public System.Collections.IEnumerator isDraggingActive()
    {
        yield return new WaitForSeconds(0.15f);
        // Pointer is false if the release already came within 0.15 s, in which case OnPointerUp
        // treated it as a click.
        if (HokmeManager._head.DragAndDropPanel.childCount == 0 && Pointer)
        {
            HokmeManager._head.card_draggable = this;
            card.ReadyToMoveForDragging(true);
            isDragging = true;
            card.Myplayer.PlayerDragCard = true;
            // The original slot is remembered so Cancel can put the card back.
            HandPoint = rectTransform.parent.GetComponent<RectTransform>();
            rectTransform.SetParent(HokmeManager._head.DragAndDropPanel);
            HokmeManager._head.DragAndDropPanel.gameObject.SetActive(true);
            HokmeManager._head.table.CancelDragPlace.gameObject.SetActive(true);
            MoveCard();
        }
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        // The lock is released on every release, whatever the outcome.
        HokmeManager._head.IsCardSelectForDrag = false;
        if (isDragging)
        {
            // Uses the mouse position through uiCamera, so the drop area is judged in screen
            // space.
            if (!IsMouseOverRect(HokmeManager._head.table.CancelDragPlace))
            {
                HokmeManager._head.table.MoveCardAccess = true;
            }
            else
            {
                HokmeManager._head.table.MoveCardAccess = false;
            }

            HokmeManager._head.isDragging = false;
            HokmeManager._head.card_rectTransform = null;
            if (HokmeManager._head.table.MoveCardAccess)
            {
                Done();
            }
            else
            {
                Cancel();
            }

        }
        else
        {
            card.OnClick();
        }

        // Drag state is reset after every outcome.
        Pointer = false;
        isDragging = false;
        card.Myplayer.PlayerDragCard = false;

    }

    private bool IsMouseOverRect(RectTransform rect)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, HokmeManager._head.uiCamera);
    }

    public void Cancel()
    {
        HokmeManager._head.IsCardSelectForDrag = false;
        if (card.Myplayer != null)
        {
            card.Myplayer.PlayerDragCard = false;
        }

        SelvoroLog.Log("CANCEL DRAGGING");
        // The card returns to its saved slot at local position zero.
        rectTransform.SetParent(HandPoint);
        card.ReadyToMoveForDragging(false);
        rectTransform.localPosition = Vector3.zero;
        HokmeManager._head.table.SelectedCardUp(false);
        HokmeManager._head.table.CancelDragPlace.gameObject.SetActive(false);
        HokmeManager._head.DragAndDropPanel.gameObject.SetActive(false);
    }

    public void Done()
    {
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
        {
            // Offline, the card is parented to the table spot and then played through OnClick;
            // online, it is stored as SelectedCard and sent in a request.
            rectTransform.SetParent(card.Myplayer.TablePlace);
            HokmeManager._head.table.MoveCardAccess = false;
            card.OnClick();
        }
        else
        {
            if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
            {
                HokmeManager._head.table.SelectedCard = card;
                StartCoroutine(card.sendrequestToserver());
            }

        }
    }
}
