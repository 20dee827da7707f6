/*
 * Handles pointer input for dragging a hand card. A press on an active card, accepted only when
 * uno_manager.head.IsClientPlayer is true, lifts the card out of its hand point into
 * DragAndDropPanel and publishes its RectTransform and the dragging flag to the manager. On
 * release, a drop over CancelDragPlace returns the card to its saved hand point; any other drop
 * plays it through uno_card.MoveCard(true), which still checks the turn.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class uno_card_draggable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Canvas canvas;
    public RectTransform rectTransform;
    public RectTransform HandPoint;

    public uno_card card;
    public bool isDragging = false;
    public bool Pointer = false;


    public void OnPointerDown(PointerEventData eventData)
    {
        if (card.active && uno_manager.head.IsClientPlayer)
        {
            SelvoroLog.Log("OnPointerDown");
            Pointer = true;
            ActiveDragging();
            uno_manager.head.CardCancelAoe.SetActive(true);
        }
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        SelvoroLog.Log("OnPointerUp");
        if (isDragging)
        {
            // Clears the manager's drag state before deciding between playing and cancelling.
            uno_manager.head.isDragging = false;
            uno_manager.head.card_rectTransform = null;
            if (!IsMouseOverRect(uno_manager.head.table.CancelDragPlace))
            {
                Done();
            }
            else
            {
                Cancel();
            }

        }
        Pointer = false;
        isDragging = false;
    }
    public void MoveCard()
    {
        if (isDragging)
        {
            uno_manager.head.card_rectTransform = rectTransform;
            uno_manager.head.isDragging = true;

        }
    }
    private void ActiveDragging()
    {
        isDragging = true;
        // The original hand point is saved before reparenting so Cancel can put the card back.
        HandPoint = rectTransform.parent.GetComponent<RectTransform>();
        rectTransform.SetParent(uno_manager.head.DragAndDropPanel);
        MoveCard();
    }
    private void Done()
    {
        card.MoveCard(true);
        uno_manager.head.CardCancelAoe.SetActive(false);
        SelvoroLog.Log("@Done");

    }
    private void Cancel()
    {
        uno_manager.head.CardCancelAoe.SetActive(false);
        rectTransform.SetParent(HandPoint);
        rectTransform.anchoredPosition = Vector3.zero;
        SelvoroLog.Log("@Cancel");
    }
    private bool IsMouseOverRect(RectTransform rect)
    {
        // Tests the current mouse position rather than eventData, using the manager's uiCamera.
        return RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, uno_manager.head.uiCamera);
    }

}
