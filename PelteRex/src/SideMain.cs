/*
 * Drives the main side menu. Start connects five buttons to the panel-opening methods. OnEnable
 * picks which buttons are visible based on the user type. ShowMenu toggles the menu's visibility.
 * Each Show method opens its panel through uiManager with the same arguments, and ShowProile,
 * ShowHelp and ShowSupport return early for guest users without opening anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideMain : SideBase
{
    [Space(30)] [SerializeField] private Button BtnShowProfile;
    [SerializeField] private Button BtnSetting;
    [SerializeField] private Button BtnHelp;
    [SerializeField] private Button BtnContactUs;
    [SerializeField] private Button BtnSupport;
    [SerializeField] private Button BtnExitGame;

    private string username = string.Empty;

    void Start()
    {
        BtnShowProfile.onClick.AddListener(ShowProile);
        BtnSetting.onClick.AddListener(ShowSetting);
        BtnHelp.onClick.AddListener(ShowHelp);
        BtnContactUs.onClick.AddListener(ShowContact);
        BtnSupport.onClick.AddListener(ShowSupport);
    }


    void OnEnable()
    {
        // The two branches differ only in the Setting button: it is shown for TypeUser.User and
        // hidden for every other type.
        if (SelvoroManager.Instance.userData.user.typeUser == TypeUser.User)
        {
            BtnShowProfile.gameObject.SetActive(true);
            BtnSetting.gameObject.SetActive(true);
            BtnContactUs.gameObject.SetActive(true);
            BtnExitGame.gameObject.SetActive(true);
        }
        else
        {
            BtnShowProfile.gameObject.SetActive(true);
            BtnSetting.gameObject.SetActive(false);
            BtnContactUs.gameObject.SetActive(true);
            BtnExitGame.gameObject.SetActive(true);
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


    void SetUserName()
    {
        // Gives an empty string when there is no user or the Username is null or empty.
        username = SelvoroManager.Instance.userData.user != null && !string.IsNullOrEmpty(SelvoroManager.Instance.userData.user.Username)
            ? SelvoroManager.Instance.userData.user.Username
            : string.Empty;
    }

    public void ShowProile()
    {
        // Guests cannot open their profile.
        if (SelvoroManager.Instance.userData.user.typeUser == TypeUser.GuestUser)
        {
            return;
        }

        // typeShowProfile is assigned before ShowPanel so it is already set when the profile panel
        // is shown.
        uiManager.typeShowProfile = TypeShowProfile.ViewProfile_User;
        PanelType panelType = PanelType.PanelViewProfile;
        uiManager.ShowPanel(panelType, true, 1);
    }

    
    public void ShowSetting()
    {
        PanelType panelType = PanelType.Panel_Setting;
        uiManager.ShowPanel(panelType, true, 1);
    }

    public void ShowHelp()
    {
        // Guests cannot open help.
        if (SelvoroManager.Instance.userData.user.typeUser == TypeUser.GuestUser)
        {
            return;
        }
        PanelType panelType = PanelType.Help;
        uiManager.ShowPanel(panelType, true, 1);
    }

    public void ShowContact()
    {
        PanelType panelType = PanelType.PanelContact;
        uiManager.ShowPanel(panelType, true, 1);
    }

    public void ShowSupport()
    {
        // Guests cannot open the ticket list.
        if (SelvoroManager.Instance.userData.user.typeUser == TypeUser.GuestUser)
        {
            return;
        }
        PanelType panelType = PanelType.PanelListTicket;
        uiManager.ShowPanel(panelType, true, 1);
    }
}
