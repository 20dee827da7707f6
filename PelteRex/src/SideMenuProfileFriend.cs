/*
 * Side menu for a friend's profile. Start connects the block, report and remove buttons to the
 * public methods of the same names.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideMenuProfileFriend : MonoBehaviour
{
    public UiManager uiManager;
    public Button BtnBlock;
    public Button BtnReport;
    public Button BtnRemove;

    public Friend friend;


    void Start()
    {
        BtnBlock.onClick.AddListener(Block);
        BtnReport.onClick.AddListener(Report);
        BtnRemove.onClick.AddListener(Remove);
    }

    public void Block()
    {
    }

    public void Report()
    {
    }

    public void Remove()
    {
    }
}
