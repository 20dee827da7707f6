/*
 * A pop-up panel of message actions that is hidden in Awake and shown by Show, which stores five
 * callbacks, sets which buttons are visible and activates the panel. A button click runs its
 * stored callback and then calls Hide, which clears every callback and deactivates the panel.
 * While the panel is active, Update hides it when a mouse press or a new first touch lands outside
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MessageActionPanel : MonoBehaviour
{
    [Header("Buttons")]
    public Button editButton;
    public Button deleteButton;
    public Button replyButton;
    public Button copyButton;
    public Button reportButton;

    /// <summary>
    /// These hold values only between Show and Hide, so a click after Hide finds null and only
    /// hides again.
    /// </summary>
    private Action onEdit;
    private Action onDelete;
    private Action onReply;
    private Action onCopy;
    private Action onReport;
    
    private RectTransform rectTransform;
    private Canvas canvas;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();

        // The callback runs before Hide because Hide nulls these fields; in the reverse order the
        // action would be lost.
        if (editButton != null) editButton.onClick.AddListener(() => { onEdit?.Invoke(); Hide(); });
        if (deleteButton != null) deleteButton.onClick.AddListener(() => { onDelete?.Invoke(); Hide(); });
        if (replyButton != null) replyButton.onClick.AddListener(() => { onReply?.Invoke(); Hide(); });
        if (copyButton != null) copyButton.onClick.AddListener(() => { onCopy?.Invoke(); Hide(); });
        if (reportButton != null) reportButton.onClick.AddListener(() => { onReport?.Invoke(); Hide(); });

        // Default state
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!gameObject.activeSelf) return;

        bool isClick = false;
        Vector2 pointerPosition = Vector2.zero;

        // A mouse press takes precedence; touch is checked only when there is no mouse press, and
        // only touch 0 in its Began phase counts.
        if (Input.GetMouseButtonDown(0))
        {
            isClick = true;
            pointerPosition = Input.mousePosition;
        }
        else if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                isClick = true;
                pointerPosition = touch.position;
            }
        }

        if (isClick)
        {
            // Simple check if pointer is outside the panel
            int fingerId = Input.touchCount > 0 ? Input.GetTouch(0).fingerId : -1;
            if (EventSystem.current.IsPointerOverGameObject(fingerId))
            {
                PointerEventData pointerData = new PointerEventData(EventSystem.current) { position = pointerPosition };
                List<RaycastResult> results = new List<RaycastResult>();
                // Every UI element under the pointer is collected, and the panel stays open if any
                // hit is the panel itself or one of its descendants.
                EventSystem.current.RaycastAll(pointerData, results);
                
                // check if what was hit was part of this panel
                bool hitThis = false;
                foreach (var res in results)
                {
                    if (res.gameObject.transform.IsChildOf(transform) || res.gameObject == gameObject)
                    {
                        hitThis = true;
                        break;
                    }
                }
                
                // A press on one of the panel's own buttons sets hitThis, so the button's listener
                // does the hiding instead.
                if (!hitThis)
                {
                    Hide();
                }
            }
            else
            {
                // The pointer is over no UI at all, so it is outside the panel.
                Hide();
            }
        }
    }

    /// <summary>
    /// Each call replaces the earlier callbacks; the flags affect only edit, delete and report,
    /// while reply and copy are shown whenever their buttons are assigned.
    /// </summary>
    public void Show(bool canEdit, bool canDelete, bool canReport, Action editAction, Action deleteAction, Action replyAction, Action copyAction, Action reportAction)
    {
        onEdit = editAction;
        onDelete = deleteAction;
        onReply = replyAction;
        onCopy = copyAction;
        onReport = reportAction;

        if (editButton != null) editButton.gameObject.SetActive(canEdit);
        if (deleteButton != null) deleteButton.gameObject.SetActive(canDelete);
        if (reportButton != null) reportButton.gameObject.SetActive(canReport);
        if (replyButton != null) replyButton.gameObject.SetActive(true); // Reply is always allowed
        if (copyButton != null) copyButton.gameObject.SetActive(true); // Copy is always allowed
        
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        onEdit = null;
        onDelete = null;
        onReply = null;
        onCopy = null;
        onReport = null;
        gameObject.SetActive(false);
    }
}
