using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Top Game Panel.
/// </summary>
public class PanelTopGame : MonoBehaviour
{
    [SerializeField] private Text txtTopGameName;
    private GamesManager gamesManager;

    void Awake()
    {
        this.gamesManager = SelvoroManager.Instance.gamesManager;
    }

    /// <summary>
    /// Show the name of the active game
    /// </summary>
    public void OnEnable()
    {
        // With no manager or no active game the text is left as it was, so a name from an earlier
        // enable can remain.
        if (this.gamesManager != null && this.gamesManager.ActiveGame != null)
        {
            this.txtTopGameName.text = this.gamesManager.ActiveGame.Name;
        }
    }
}
