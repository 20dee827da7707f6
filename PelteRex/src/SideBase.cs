/*
 * Base for side panels: stores the UiManager handed to InitSidePanel for subclasses, with an
 * empty, overridable close hook.
 */
using UnityEngine;

public class SideBase : MonoBehaviour
{
    protected UiManager uiManager;
    public virtual void InitSidePanel(UiManager uiManager)
    {
        this.uiManager = uiManager;
    }
    public virtual void ColseSideBar()
    {

    }
}
