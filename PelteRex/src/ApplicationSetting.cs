/*
 * Project asset holding the selected language index, the active panel and an online-build flag.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Configuration/ApplicationSetting")]
public class ApplicationSetting : ScriptableObject
{
    public int CurrentLanguage;
    public PanelType ActivePanel;

    public bool isOnlineBuild;
}
