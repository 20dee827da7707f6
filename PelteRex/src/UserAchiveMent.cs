using UnityEngine;
using UnityEngine.UI;

public class UserAchiveMent : MonoBehaviour
{
    [SerializeField]
    Text txtAchivement;
    [SerializeField]
    Button btnAchivement;

    /// <summary>
    /// Shows how many achievements the user has; the button opens the achievement panel.
    /// </summary>
    public void SetStatusAchivement(User user, UiManager uiManager)
    {
        txtAchivement.text = $"{user.achivements?.Count ?? 0}";
        btnAchivement.onClick.RemoveAllListeners();
        btnAchivement.onClick.AddListener(() => uiManager.ShowPanel(PanelType.Achivement));
    }
}
