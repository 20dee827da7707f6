/*
 * Runs the header bar above the app's panels and switches between a home layout showing the user's
 * names and a basic layout with a title. Awake wires the back button to the UI manager's back
 * navigation. It wires both side-menu buttons to one handler, which toggles the side panel chosen
 * by showSidePanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopPanel : MonoBehaviour
{
    public Button BtnGoBack;

    [Header("------------->  Home Top")]
    public GameObject HomeTop;

    public ProfileImage profileImage;
    public Text txtUserName, txtName;
    public Button BtnHomeSideMenu;

    [Header("------------->  Basic Top")]
    public GameObject BasicTop;

    public Text txtPanelTitle;
    public Button BtnBasicSideMenu;

    public GameObject objTop;

    private string username, _name;

    /// <summary>
    /// Chooses which side panel the menu buttons toggle; only PanelMainMenu20 and PanelViewProfile
    /// have an effect.
    /// </summary>
    public PanelType showSidePanel;

    void Awake()
    {
        BtnBasicSideMenu.onClick.AddListener(HandelSideBar);
        BtnHomeSideMenu.onClick.AddListener(HandelSideBar);
        BtnGoBack.onClick.AddListener(GoBack);
    }

    private void OnEnable()
    {
        SetPanelTitle();
    }

    void GoBack()
    {
        SelvoroManager.Instance.uiManager.GoBack();
    }

    protected void SetPanelTitle()
    {
    }

    public void SetImageProfile()
    {
        profileImage.SetImageByUser(SelvoroManager.Instance.userData.user);
    }

    private void HandelSideBar()
    {
        // Each case flips the active state of its side panel, so repeated taps open and close it.
        switch (showSidePanel)
        {
            case PanelType.PanelMainMenu20:
                if (SelvoroManager.Instance.uiManager.SideMain.gameObject.activeInHierarchy)
                {
                    SelvoroManager.Instance.uiManager.SideMain.gameObject.SetActive(false);
                }
                else
                {
                    SelvoroManager.Instance.uiManager.SideMain.gameObject.SetActive(true);
                }
                break;
            case PanelType.PanelViewProfile:
                if (SelvoroManager.Instance.uiManager.sideProfileUser.gameObject.activeInHierarchy)
                {
                    SelvoroManager.Instance.uiManager.sideProfileUser.gameObject.SetActive(false);
                }
                else
                {
                    SelvoroManager.Instance.uiManager.sideProfileUser.gameObject.SetActive(true);
                }
                break;
        }
    }

    public void SetLayout(int layoutInedx)
    {
        // A nonzero index switches to the basic top. Index 0
        // switches back to the home top.
        if (layoutInedx != 0)
        {
            HomeTop.SetActive(false);
            BasicTop.SetActive(true);
            SetPanelTitle();
        }
        else
        {
            BasicTop.SetActive(false);
            HomeTop.SetActive(true);
        }
    }

    public void SetHomeUI()
    {
        // With no user, the name texts keep whatever they showed before, but the bar is still
        // activated.
        if (SelvoroManager.Instance.userData.user != null)
        {
            username = SelvoroManager.Instance.userData.user.Username;
            _name = SelvoroManager.Instance.userData.user.Name;

            // A null or empty name becomes an empty string.
            txtName.text = (!string.IsNullOrEmpty(_name)? _name : "");
            
            txtUserName.text = (!string.IsNullOrEmpty(username) ? username : "");
        }

        gameObject.SetActive(true);
    }
}
