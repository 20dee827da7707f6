/*
 * Lets a button activate one of three serialized side-panel objects, picked by panel type. SetMenu
 * must be called first to choose the target: the main menu, edit profile and People types map to
 * their panels, and every other PanelType leaves the current choice as it was. On click,
 * ShowActivePanel activates the chosen object. Nothing in this class deactivates a panel, so
 * HideAll only clears the choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSideMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject SideFriend;
    [SerializeField]
    private GameObject SideMainPage;
    [SerializeField]
    private GameObject SideEditProfile;
    /// <summary>
    /// This is the object the next click will activate. It stays null until SetMenu picks one of
    /// the three mapped types, and while it is null a click does nothing.
    /// </summary>
    private GameObject SelectedPrefab;
    private Button button;

    private void OnEnable()
    {
        // The Button is looked up once and then cached. The click listener, though, is added again
        // on every enable, and no listener is removed in this class.
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        button.onClick.AddListener(ShowActivePanel);
    }

    public void SetMenu(PanelType typeSideMenuButton)
    {
        // Only PanelMainMenu20, PanelEditProfile and People change the selection. Every other
        // case, default included, exits with SelectedPrefab untouched, so an earlier choice stays
        // in effect for the next click.
        switch (typeSideMenuButton)
        {
            case PanelType.None:
                break;
            case PanelType.PanelFirstLoading10:
                break;
            case PanelType.PanelLogin11:
                break;
            case PanelType.PanelGetOtpCode12:
                break;
            case PanelType.PanelPrivacyAndSecurity13:
                break;
            case PanelType.PanelVerifyOtp14:
                break;
            case PanelType.PanelMainMenu20:
                {
                    // The selection is cleared first, and the assignment just below then sets the
                    // new target.
                    HideAll();
                    SelectedPrefab = SideMainPage;
                    break;
                }
            case PanelType.PanelEditProfile:
                {
                    HideAll();
                    SelectedPrefab = SideEditProfile;
                    break;
                }
            case PanelType.People:
                {
                    HideAll();
                    SelectedPrefab = SideFriend;
                    break;
                }
            case PanelType.PanelRoom100:
                break;
            case PanelType.PanelViewProfile:
                break;
            case PanelType.PanelLoading:
                break;
            case PanelType.BaseTop:
                break;
            case PanelType.Help:
                break;
            case PanelType.Panel_Setting:
                break;
            case PanelType.Panel_SoundSetting:
                break;
            case PanelType.Panel_LanguageSetting:
                break;
            case PanelType.Store:
                break;
            case PanelType.BlockedFriendsList:
                break;
            case PanelType.MuteedFriendsList:
                break;
            case PanelType.GameChoice:
                break;
            case PanelType.ChatSetting:
                break;
            case PanelType.Panel_GetCameraImage:
                break;
            case PanelType.MiniProfile:
                break;
            case PanelType.GameRoom:
                break;
            case PanelType.FavoriteFriendsList:
                break;
            case PanelType.PrivacyChatSetting:
                break;
            case PanelType.MiniUporLitProfile_20:
                break;
            case PanelType.Friends:
                break;
            case PanelType.BaseBottom:
                break;
            case PanelType.PnlLogin:
                break;
            case PanelType.Login_ExistAccount:
                break;
            case PanelType.PnlGame:
                break;
            case PanelType.PnlRegister:
                break;
            case PanelType.OTP:
                break;
            case PanelType.PnlSearch:
                break;
            case PanelType.AddFriend:
                break;
            case PanelType.About:
                break;
            case PanelType.ExitAccount_Panel:
                break;
            case PanelType.PnlStore:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Activates only the current selection. Panels that earlier clicks activated stay active,
    /// because nothing here hides them.
    /// </summary>
    public void ShowActivePanel()
    {
        if (SelectedPrefab != null)
        {
            SelectedPrefab.SetActive(true);
        }
    }
    /// <summary>
    /// Only forgets the selection. It never calls SetActive(false), so it does not hide any panel
    /// on screen.
    /// </summary>
    private void HideAll()
    {
        SelectedPrefab = null;
    }

}
