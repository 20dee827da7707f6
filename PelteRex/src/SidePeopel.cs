/*
 * Side menu in the people section. Start connects the blocked, muted and favorite list buttons to
 * their Show methods, and ShowMenu toggles the menu's visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class SidePeopel : MonoBehaviour
{
    [SerializeField] private Button BtnBlockList;
    [SerializeField] private Button BtnMuteList;
    [SerializeField] private Button BtnFavoriteList;
    [SerializeField] private Button BtnBlockFriend;
    [SerializeField] private Button BtnReportFriend;
    [SerializeField] private Button BtnRemoveFriend;

    void Start()
    {
        BtnBlockList.onClick.AddListener(ShowPanelBlockedFriendsList);
        BtnMuteList.onClick.AddListener(ShowPanelMuteedFriendsList);
        BtnFavoriteList.onClick.AddListener(ShowPanelFavoriteFriendsList);
    }
    
    
    public void ShowPanelBlockedFriendsList()
    {
    }
    
    public void ShowPanelMuteedFriendsList()
    {
    }
    
    public void ShowPanelFavoriteFriendsList()
    {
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
}
