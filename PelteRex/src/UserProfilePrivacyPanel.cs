/*
 * Panel whose close button, wired once in Start, only hides it. InitPanel adds nothing to the base
 * setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserProfilePrivacyPanel : PanelBase {
    [Space(20)]
    [SerializeField] public Button closeButton;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    void Start() {
        closeButton.onClick.AddListener(CloseButtonClick);
    }

    void CloseButtonClick() {
        gameObject.SetActive(false);
    }
}
