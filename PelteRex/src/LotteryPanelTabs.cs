/*
 * Switches between three tab panels, lottery, leaderboard and history, showing only the selected
 * panel and swapping the button sprites. OnEnable binds the buttons and always opens the lottery
 * tab, and OnDisable unbinds the same handlers. Select records _active, then Apply brings each tab
 * in line with it.
 */
using UnityEngine;
using UnityEngine.UI;
using Selvoro;

public class LotteryPanelTabs : MonoBehaviour
{
    /// <summary>
    /// One tab's button, panel and sprites; if buttonImage is empty, the button's target graphic is
    /// used when it is an Image.
    /// </summary>
    [System.Serializable]
    public class Tab
    {
        public Button button;
        public GameObject panel;
        public Image buttonImage;
        public Sprite normalSprite;
        public Sprite selectedSprite;
    }

    [Header("Tabs")]
    [SerializeField] private Tab lotteryTab;
    [SerializeField] private Tab leaderboardTab;
    [SerializeField] private Tab historyTab;

    [Header("Lottery")]
    [SerializeField] private LotteryEventController lotteryEvent;

    private Tab _active;

    private void OnEnable()
    {
        Bind(lotteryTab, ShowLottery);
        Bind(leaderboardTab, ShowLeaderboard);
        Bind(historyTab, ShowHistory);
        ShowLottery();
    }

    private void OnDisable()
    {
        Unbind(lotteryTab, ShowLottery);
        Unbind(leaderboardTab, ShowLeaderboard);
        Unbind(historyTab, ShowHistory);
    }

    public void ShowLottery()
    {
        Select(lotteryTab);
        // Selecting the lottery tab also resumes the lottery event's timer each time.
        if (lotteryEvent != null) lotteryEvent.ResumeTimer();
    }

    public void ShowLeaderboard() => Select(leaderboardTab);

    public void ShowHistory() => Select(historyTab);

    private void Select(Tab selected)
    {
        // Deactivating this object or one of its ancestors would disable this component, so such a
        // panel is rejected and _active stays unchanged.
        if (selected != null && IsSelfOrParent(selected.panel))
        {
            SelvoroLog.Warning("[LotteryPanelTabs] A tab panel must be a child, not the object that holds this component.");
            return;
        }

        _active = selected;
        Apply(lotteryTab);
        Apply(leaderboardTab);
        Apply(historyTab);
    }

    private void Apply(Tab tab)
    {
        if (tab == null)
            return;

        bool active = tab == _active;

        if (tab.panel != null && !IsSelfOrParent(tab.panel))
            tab.panel.SetActive(active);

        Image img = tab.buttonImage;
        if (img == null && tab.button != null)
            img = tab.button.targetGraphic as Image;

        if (img == null)
            return;

        Sprite sprite = active ? tab.selectedSprite : tab.normalSprite;
        // A missing sprite leaves the image's current sprite in place.
        if (sprite != null)
            img.sprite = sprite;
    }

    private bool IsSelfOrParent(GameObject panel)
    {
        // True when the panel is this object or any of its ancestors.
        return panel == gameObject || (panel != null && transform.IsChildOf(panel.transform));
    }

    /// <summary>
    /// Unbind can remove what Bind added even though each method group makes a new delegate,
    /// because delegates with the same target and method compare equal.
    /// </summary>
    private static void Bind(Tab tab, UnityEngine.Events.UnityAction action)
    {
        if (tab != null && tab.button != null)
            tab.button.onClick.AddListener(action);
    }

    private static void Unbind(Tab tab, UnityEngine.Events.UnityAction action)
    {
        if (tab != null && tab.button != null)
            tab.button.onClick.RemoveListener(action);
    }
}
