/*
 * Side menu on the user's own profile. OnEnable hides the edit-profile button for guests, and
 * ShowMenu toggles the menu. Each panel-opening method logs an error and returns when uiManager is
 * unassigned; otherwise it passes its PanelType to ShowPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideMenuProfileUser : MonoBehaviour
{
    public UiManager uiManager;

    public Button BtnEditProfile;
    
    public Button BtnSetting;

    void OnEnable()
    {
        
        // The edit-profile button is hidden for guests and shown for every other user type.
        if (SelvoroManager.Instance.userData.user.typeUser == TypeUser.GuestUser)
        {
            BtnEditProfile.gameObject.SetActive(false);
        }
        else
        {
            BtnEditProfile.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The toggle reads activeInHierarchy. If a parent is inactive, this reads false, so the menu
    /// is set active rather than hidden.
    /// </summary>
    public void ShowMenu()
    {
        if (gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public void ShowSetting()
    {
        if (uiManager == null)
        {
            SelvoroLog.Error(name, "uiManager is Null.");
            return;
        }

        PanelType panelType = PanelType.Panel_Setting;
        uiManager.ShowPanel(panelType, true, -1);
    }
    
    public void ShowPanelLanguageSetting()
    {
        if (uiManager == null)
        {
            SelvoroLog.Error(name, "uiManager is Null.");
            return;
        }

        PanelType panelType = PanelType.Panel_LanguageSetting;
        uiManager.ShowPanel(panelType, true, -1);
    }

    public void ShowEditProfile()
    {
        // The analytics event is logged before the uiManager check, so it is recorded even when
        // the panel cannot be opened.
        AnalyticsManager.LogEvent("SocialNetwork:PanelProfileUser:SideMeun:ShowEditProfile");
        
        if (uiManager == null)
        {
            SelvoroLog.Error(name, "uiManager is Null.");
            return;
        }

        PanelType panelType = PanelType.PanelEditProfile;
        uiManager.ShowPanel(panelType, true, -1);
    }
    
    public void ShowPrivacyAndSecurity()
    {
        if (uiManager == null)
        {
            SelvoroLog.Error(name, "uiManager is Null.");
            return;
        }

        PanelType panelType = PanelType.PanelPrivacyAndSecurity13;
        // Unlike the other methods here, this call passes false as the second ShowPanel argument.
        uiManager.ShowPanel(panelType, false, -1);
    }

    public void ShowChatSetting()
    {
    }
}
