/*
 * Catches clicks on a Button or Toggle found on this object or a parent while that control is not
 * interactable, then fires onDisabledClick, which by default shows a toast with disabledMessage.
 * Awake adds a stretched, transparent Image child that receives those clicks. Its raycast filter
 * accepts hits only while the control is disabled, so clicks on an enabled control pass through to
 * it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// وقتی دکمه غیرفعال باشه و بهش کلیک بشه، Event اختصاصی صدا زده میشه
/// این اسکریپت باید روی فرزند دکمه قرار بگیره
/// </summary>
public class DisabledButtonClick : MonoBehaviour
{
    [Header("این Event وقتی دکمه غیرفعال باشه و کلیک بشه صدا زده میشه")]
    public UnityEvent onDisabledClick;
    [Header("پیامی که وقتی دکمه غیرفعاله نمایش داده بشه")]
    [SerializeField] private string disabledMessage = "این دکمه غیرفعال است!";

    private Button _button;
    private Toggle _toggle;
    private GameObject _clickCatcher;

    private void Awake()
    {
        // A Button takes precedence; the Toggle is looked up only when no Button is found.
        _button = GetComponentInParent<Button>();
        if (_button == null)
        {
            _toggle = GetComponentInParent<Toggle>();
        }

        // The catcher is a transparent full-size Image child that takes raycasts over its parent
        // area only while the button is non-interactable, so enabled clicks reach the button.
        CreateClickCatcher();

        onDisabledClick.AddListener(LogDisabledMessage);
    }

    private void CreateClickCatcher()
    {
        _clickCatcher = new GameObject("ClickCatcher");
        _clickCatcher.transform.SetParent(transform, false);

        RectTransform catcherRect = _clickCatcher.AddComponent<RectTransform>();
        // Anchors from 0 to 1 with zero offsets stretch the catcher over this object's full rect.
        catcherRect.anchorMin = Vector2.zero;
        catcherRect.anchorMax = Vector2.one;
        catcherRect.offsetMin = Vector2.zero;
        catcherRect.offsetMax = Vector2.zero;

        Image catcherImage = _clickCatcher.AddComponent<Image>();
        // Alpha is zero but raycastTarget stays on, so the invisible image still receives pointer
        // events.
        catcherImage.color = new Color(0, 0, 0, 0);
        catcherImage.raycastTarget = true;

        _clickCatcher.AddComponent<ClickCatcherListener>().Init(this);
    }

    public void HandleCatcherClick()
    {
        if (_button != null)
        {
            if (!_button.interactable)
            {
                onDisabledClick?.Invoke();
            }
        }
        else if (_toggle != null)
        {
            if (!_toggle.interactable)
            {
                onDisabledClick?.Invoke();
            }
        }
    }

    private bool IsControlDisabled()
    {
        if (_button != null) return !_button.interactable;
        if (_toggle != null) return !_toggle.interactable;
        // With neither control found, this counts as disabled, so the catcher keeps taking
        // raycasts even though HandleCatcherClick then invokes nothing.
        return true;
    }

    private void LogDisabledMessage()
    {
        PopupManager.Instance.ShowToast(disabledMessage, 2f);
    }

    private void OnDestroy()
    {
        if (_clickCatcher != null)
        {
            Destroy(_clickCatcher);
        }
    }

    private class ClickCatcherListener : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, ICanvasRaycastFilter
    {
        private DisabledButtonClick _handler;

        public void Init(DisabledButtonClick handler)
        {
            _handler = handler;
        }

        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // Until Init sets a handler, every raycast is accepted.
            return _handler == null || _handler.IsControlDisabled();
        }

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _handler.HandleCatcherClick();
        }
    }
}
