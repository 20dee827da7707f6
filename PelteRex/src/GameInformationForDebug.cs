/*
 * Shows the UTC time, the user's id and the active room's id in three text fields, and copies them
 * to the clipboard when the button is pressed. Update refreshes every 0.3 seconds, hides a field
 * whose data is missing and writes text only when a cached value changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameInformationForDebug : MonoBehaviour
{
    [SerializeField] private RTLTMPro.RTLTextMeshPro uTCNow;
    [SerializeField] private RTLTMPro.RTLTextMeshPro userId;
    [SerializeField] private RTLTMPro.RTLTextMeshPro roomId;
    [SerializeField] private Button button;

    private const float UpdateInterval = 0.3f;
    private float _timer;

    /// <summary>
    /// These start at the type's minimum, so a first id other than that value gets written; they
    /// are reset to it when the user or room disappears, so a later return rewrites the text.
    /// </summary>
    private int _cachedUserId = int.MinValue;
    private long _cachedRoomId = long.MinValue;
    private string _cachedUtcNow = string.Empty;
    private int _lastSecond = -1;

    private void Start()
    {
        if (button != null)
        {
            button.onClick.AddListener(ButtonClick);
        }
    }

    private void OnDestroy()
    {
        if (button != null)
        {
            button.onClick.RemoveListener(ButtonClick);
        }
    }

    private void Update()
    {
        if (uTCNow == null || userId == null || roomId == null)
            return;

        // Unscaled time keeps the refresh running while Time.timeScale is zero; subtracting the
        // interval rather than zeroing keeps the leftover, so a 0.35 s frame leaves 0.05 s toward
        // the next tick.
        _timer += Time.unscaledDeltaTime;
        if (_timer < UpdateInterval)
            return;

        _timer -= UpdateInterval;

        var nowUtc = DateTime.UtcNow;
        // The clock text has second resolution, so it is reformatted only when the second changes,
        // about every third tick.
        if (nowUtc.Second != _lastSecond)
        {
            _cachedUtcNow = nowUtc.ToString("yyyy/MM/dd - HH:mm:ss");
            _lastSecond = nowUtc.Second;
            uTCNow.text = _cachedUtcNow;
        }

        var rm = SelvoroManager.instance;
        if (rm?.userData is null)
        {
            SetActive(userId, false);
            SetActive(roomId, false);
            return;
        }

        var user = rm.userData.user;
        var hasUser = user != null;
        if (userId.gameObject.activeSelf != hasUser)
            userId.gameObject.SetActive(hasUser);

        if (hasUser)
        {
            var idValue = user.Id;
            if (idValue != _cachedUserId)
            {
                _cachedUserId = idValue;
                userId.text = idValue.ToString();
            }
        }
        else
        {
            _cachedUserId = int.MinValue;
            userId.text = string.Empty;
        }

        var activeRoom = rm.gamesManager?.ActiveGame?.room;
        var hasRoom = activeRoom != null;
        if (roomId.gameObject.activeSelf != hasRoom)
            roomId.gameObject.SetActive(hasRoom);

        if (hasRoom)
        {
            var roomIdValue = activeRoom.Id;
            if (roomIdValue != _cachedRoomId)
            {
                _cachedRoomId = roomIdValue;
                roomId.text = roomIdValue.ToString();
            }
        }
        else
        {
            _cachedRoomId = long.MinValue;
            roomId.text = string.Empty;
        }
    }

    private void SetActive(RTLTMPro.RTLTextMeshPro textMeshPro, bool active)
    {
        if (textMeshPro == null)
            return;

        if (textMeshPro.gameObject.activeSelf != active)
            textMeshPro.gameObject.SetActive(active);
    }

    private void ButtonClick()
    {
        if (userId == null || roomId == null)
            return;

        bool isUserActive = userId.gameObject.activeSelf;
        bool isRoomActive = roomId.gameObject.activeSelf;

        // Hidden fields report N/A instead of their stale text; the time comes from the cache,
        // which stays empty until the first refresh.
        var clipboardText =
            $"UtcNow: {_cachedUtcNow} " +
            $"UserId: {(isUserActive ? userId.text : "N/A")} " +
            $"RoomId: {(isRoomActive ? roomId.text : "N/A")}";

        UniClipboard.SetText(clipboardText);
        PopupManager.Instance.ShowNotification("", "اطلاعات بازی کپی شد", 1f);
    }
}
