using System;
using Selvoro.Model.Inbox;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One inbox list row: title, description, date and an unread dot. Tapping it reports the item's id.
/// </summary>
public class InboxItemUI : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro descriptionText;
    [SerializeField] private RTLTextMeshPro dateText;
    [SerializeField] private GameObject unreadDot;
    [SerializeField] private Button button;

    public void Setup(InboxItemDto item, Action<long> onClick)
    {
        titleText.text = item.title;
        descriptionText.text = item.description;
        dateText.text = item.createdAt.ToString("yyyy/MM/dd HH:mm");
        unreadDot.SetActive(!item.isRead);
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => onClick?.Invoke(item.id));
    }
}
