/*
 * Toggles a panel between collapsed and expanded on button click. The current state is stored in
 * this object's tag, and an optional icon is flipped on each toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollapseExpand : MonoBehaviour
{
    [SerializeField]
    Image icon;
    [SerializeField]
    Transform parentPanel;
    Button btn;

    private void Start()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(CollapseAndExpand);
    }
    public void CollapseAndExpand()
    {
        // A tag of Collapse means the panel is currently expanded, so this branch squashes its Y
        // scale to 0 and retags the object Expand. Any other tag, untagged included, takes the
        // else branch and expands the panel.
        if (this.gameObject.tag == "Collapse")
        {
            this.gameObject.tag = "Expand";
            parentPanel.localScale = new Vector3(1, 0, 1);
        }
        else
        {       
            this.gameObject.tag = "Collapse";
            parentPanel.localScale = new Vector3(1, 1, 1);
        }
        if (icon != null)
        {
            icon.transform.Rotate(180,0,0);
        }
    }

}
