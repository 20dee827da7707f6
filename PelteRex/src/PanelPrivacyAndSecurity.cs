/*
 * A settings panel that opts into the hardware back key and sends its back button to the base
 * BackButtonClick handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelPrivacyAndSecurity : PanelBase
{
    [Space(20f)]

    public Button btnGoBack;
    protected override bool AllowHardwareBack => true;
    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    void Start()
    {
        this.btnGoBack.onClick.AddListener(BackButtonClick);
    }
}
