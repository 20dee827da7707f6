using System;
using Selvoro.Model.Inbox;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One inbox message: title, date and a content block per listItem entry. Back hides it and
/// returns to the list through the callback given to Show.
/// </summary>
public class InboxDetailPanel : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro dateText;
    [SerializeField] private Transform contentContainer;
    [SerializeField] private InboxContentItemUI contentItemPrefab;
    [SerializeField] private Button backButton;

    private Action onBack;

    private void Awake()
    {
        backButton.onClick.AddListener(Back);
    }

    public void Show(InboxItemDto item, Action onBack)
    {
        this.onBack = onBack;
        titleText.text = item.title;
        dateText.text = item.createdAt.ToString("yyyy/MM/dd HH:mm");
        for (int i = contentContainer.childCount - 1; i >= 0; i--)
            Destroy(contentContainer.GetChild(i).gameObject);
        if (item.listItem != null)
        {
            foreach (InboxContentDto content in item.listItem)
                Instantiate(contentItemPrefab, contentContainer).Setup(content);
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles the back key only while the detail is open.
    /// </summary>
    public bool TryHandleHardwareBack()
    {
        if (!gameObject.activeInHierarchy)
            return false;
        Back();
        return true;
    }

    private void Back()
    {
        Hide();
        onBack?.Invoke();
    }
}
