/*
 * On each enable, hands its SideMain to the UiManager, hides and initialises it, and then asks the
 * UiManager for the default home page.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;

public class PanelHome : PanelBase
{
    [Header("------------->  Panel Home Private Setting")]
    [SerializeField] private SideMain SideMain;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    void OnEnable()
    {
        CheckSounds();
        // SideMain is assigned to the UiManager before InitSidePanel, and all of this runs before
        // DefaultHomePage.
        if (this.SideMain != null)
        {
            this.uiManager.SideMain = this.SideMain;
            this.SideMain.gameObject.SetActive(false);
            this.SideMain.InitSidePanel(this.uiManager);
        }

        this.uiManager.DefaultHomePage();
    }

    void Start()
    {
    }

    void CheckSounds()
    {
    }

    /// <summary>
    /// Only logs five analytics events; nothing here closes the application.
    /// </summary>
    public void ExitGame()
    {
        AnalyticsManager.LogEvent("SocialNetwork:PanelMain:BtnExitGame");
        AnalyticsManager.LogEvent("SocialNetworkStart");
        AnalyticsManager.LogEvent("SelvoroGameStart");
        AnalyticsManager.LogEvent("SocialNetworkEnd");
        AnalyticsManager.LogEvent("SelvoroGameEnd");
    }
}
