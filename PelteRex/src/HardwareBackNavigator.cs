/*
 * Turns an Escape or Backspace press into at most one back action, called every frame from
 * UiManager.Update. Tick first lets the press pass with no effect in four cases: Backspace is
 * meant for a focused text field, the lobby UI root is hidden, the lock panel shows, or a loading
 * screen or dialog is up. Otherwise it tries, in order, closing a banner, hiding the side menu,
 * the floating overlays, and finally the topmost panel that supports hardware back. It returns
 * after the first of these that acts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class HardwareBackNavigator
{
    public static void Tick(UiManager uiManager)
    {
        // Runs every frame; without a press it returns before any scene search.
        if (uiManager == null || !WasBackPressed()) return;
        if (ShouldIgnoreBackspaceForTextInput()) return;
        if (IsLobbyUiHidden()) return;
        if (uiManager.lockPanel != null && uiManager.lockPanel.activeInHierarchy) return;

        // Searched only after a press. With no PopupManager in the scene, the popup checks are
        // skipped.
        var popupManager = Object.FindFirstObjectByType<PopupManager>();
        if (popupManager != null)
        {
            if (popupManager.IsLoadingActive || popupManager.HasActiveDialog()) return;
            if (popupManager.HasActiveBanner()) { popupManager.CloseCurrentBanner(); return; }
        }

        // An open side menu is hidden directly, and the panel stack is left alone.
        if (uiManager.SideMain != null && uiManager.SideMain.gameObject.activeInHierarchy)
        {
            uiManager.SideMain.gameObject.SetActive(false);
            return;
        }
        if (TryOverlayHandlers()) return;

        var topPanel = FindTopmostHardwareBackPanel(uiManager);
        if (topPanel == null) return;

        // ActivePanel is updated only when the panel reports it handled the press and is still shown
        // (a panel that went back has already made the panel before it active).
        if (topPanel.TryHandleHardwareBack() && topPanel.gameObject.activeInHierarchy) uiManager.ActivePanel = topPanel;
    }

    /// <summary>
    /// Floating overlays (mini-profile popup, lottery event modal, chat page, friend page)
    /// are handled directly before popping the panel stack.
    /// </summary>
    private static bool TryOverlayHandlers()
    {
        if (MiniUserProfilePanel.Instance != null && MiniUserProfilePanel.Instance.TryHandleHardwareBack())
        {
            return true;
        }

        // Only active objects are searched. The first controller that reports it handled the press
        // ends the search.
        var lotteryControllers = Object.FindObjectsByType<LotteryEventController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < lotteryControllers.Length; i++)
        {
            if (lotteryControllers[i] != null && lotteryControllers[i].TryHandleHardwareBack())
            {
                return true;
            }
        }

        var chatPage = ChatPageController.ActiveInstance;
        if (chatPage != null && chatPage.TryHandleHardwareBack())
        {
            return true;
        }

        // The active chat page was already asked above, so it is skipped here to keep one press
        // from being handled twice by it.
        var chatPages = Object.FindObjectsByType<ChatPageController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < chatPages.Length; i++)
        {
            if (chatPages[i] != null && chatPages[i] != chatPage && chatPages[i].TryHandleHardwareBack())
            {
                return true;
            }
        }

        var friendPageManagers = Object.FindObjectsByType<FriendPageManager>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < friendPageManagers.Length; i++)
        {
            if (friendPageManagers[i] != null && friendPageManagers[i].TryHandleHardwareBack())
            {
                return true;
            }
        }

        return false;
    }

    private static PanelBase FindTopmostHardwareBackPanel(UiManager uiManager)
    {
        PanelBase topPanel = null;
        int topScore = int.MinValue;
        // The first pass counts shown panels that support back, other than the main menu. When any
        // exist, the main menu is passed over below, so it is picked only as a fallback.
        int activeSupportedCount = 0;
        var panels = uiManager.Panels;
        if (panels == null) return null;

        for (int i = 0; i < panels.Length; i++)
        {
            var panel = panels[i];
            if (panel == null) continue;
            if (panel.SupportsHardwareBack && panel.isActiveAndEnabled && panel.gameObject.activeInHierarchy
                && panel.typePanel != PanelType.PanelMainMenu20)
            {
                activeSupportedCount++;
            }
        }

        for (int i = 0; i < panels.Length; i++)
        {
            var panel = panels[i];
            if (panel == null) continue;
            if (!panel.SupportsHardwareBack || !panel.isActiveAndEnabled || !panel.gameObject.activeInHierarchy) continue;
            if (activeSupportedCount > 0 && panel.typePanel == PanelType.PanelMainMenu20) continue;

            int score = GetFrontmostScore(panel);
            // Using >= lets a later entry in Panels win a tie.
            if (score >= topScore)
            {
                topScore = score;
                topPanel = panel;
            }
        }

        return topPanel;
    }

    private static int GetFrontmostScore(PanelBase panel)
    {
        int sortingOrder = 0;
        var canvas = panel.GetComponent<Canvas>();
        // Uses the panel's own Canvas, else the nearest parent one; with none, the sorting order
        // counts as 0.
        if (canvas == null) canvas = panel.GetComponentInParent<Canvas>();
        if (canvas != null) sortingOrder = canvas.sortingOrder;

        int ancestorDepth = 0;
        // Counts the panel itself, so a root-level panel has depth 1.
        for (var current = panel.transform; current != null; current = current.parent) ancestorDepth++;
        // Canvas sorting order outweighs hierarchy depth, which outweighs sibling index, as long
        // as depth and sibling index stay below 1000. For example, sorting order 2, depth 5 and
        // sibling index 3 give 2005003, which beats sorting order 1 at any such depth.
        return sortingOrder * 1000000 + ancestorDepth * 1000 + panel.transform.GetSiblingIndex();
    }

    private static bool WasBackPressed()
    {
        // Android's back button reaches Unity as Escape.
        return Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace);
    }

    private static bool ShouldIgnoreBackspaceForTextInput()
    {
        // Only Backspace is held back for text editing; Escape still navigates while a field has
        // focus.
        if (!Input.GetKeyDown(KeyCode.Backspace)) return false;
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected == null) return false;
        // Checks the selected object and its parents for both legacy and TextMeshPro input fields.
        return selected.GetComponent<InputField>() != null
            || selected.GetComponent<TMP_InputField>() != null
            || selected.GetComponentInParent<InputField>() != null
            || selected.GetComponentInParent<TMP_InputField>() != null;
    }

    private static bool IsLobbyUiHidden()
    {
        var sceneManage = SelvoroManager.Instance != null ? SelvoroManager.Instance.SceneManage : null;
        // A missing manager or root counts as shown, so the press is still handled.
        if (sceneManage == null || sceneManage.UIRootObject == null) return false;
        return !sceneManage.UIRootObject.activeInHierarchy;
    }
}
