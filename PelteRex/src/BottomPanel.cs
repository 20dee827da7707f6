/*
 * Wires four bottom-bar buttons in Awake to handlers that ask the assigned UiManager to show the
 * store, main menu, chat room or people panel; uiManager must be set in the Inspector before any
 * click.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomPanel : MonoBehaviour
{
    public UiManager uiManager;
    [SerializeField]private Button BtnGames;
    [SerializeField]private Button BtnStore;
    [SerializeField]private Button BtnPeopel;
    [SerializeField] private Button BtnChat;
    private void Awake()
    {
        BtnStore.onClick.AddListener(ShowPanelStore);
        BtnGames.onClick.AddListener(ShowPanelChoseGame);
        BtnPeopel.onClick.AddListener(ShowPanelPeople);
        BtnChat.onClick.AddListener(ShowPanelChat);
    }

    public void ShowPanelStore()
    {
        uiManager.ShowPanel(PanelType.Store);
    }
    public void ShowPanelChoseGame()
    {
        // Unlike the other three handlers, this one clears the manager's panel stack before
        // showing the main menu, so the menu is opened from an empty stack.
        uiManager.ClearStack();
        uiManager.ShowPanel(PanelType.PanelMainMenu20);
    }
    public void ShowPanelChat()
    {
        uiManager.ShowPanel(PanelType.ChatRoom);
    }
    public void ShowPanelPeople()
    {
        uiManager.ShowPanel(PanelType.People);
    }
}
