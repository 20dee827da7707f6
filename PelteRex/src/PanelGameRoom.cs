/*
 * Shows the active game's name, icon and player level from GamesManager each time it is enabled.
 * It also switches between child panels by index, always hiding the others first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelGameRoom : MonoBehaviour
{
    private UserGameLevel gameLevel;

    [SerializeField] private Text txtGameName;
    [SerializeField] private Text txtLevel;
    [SerializeField] private Text txtPlayed;
    [SerializeField] private Text txtWin;

    [SerializeField] private Image imgGameIcon;
    [SerializeField] private Sprite defaultGameIcon;

    [SerializeField] private Transform[] panels;

    [System.NonSerialized] private GamesManager gamesManager;

    void Awake()
    {
        // Cached in Awake, so SelvoroManager.Instance must exist before this object wakes.
        this.gamesManager = SelvoroManager.Instance.gamesManager;

        // A fresh level object, handed to GamesManager when the manager holds none.
        gameLevel = new UserGameLevel();
    }

    void OnEnable()
    {
        var game = gamesManager.ActiveGame;
        var userGameLevel = gamesManager.gameLevel;

        if (game != null)
        {
            txtGameName.text = game.Name;
            // Only a missing icon changes the sprite; otherwise the current sprite is left as it
            // is.
            if (string.IsNullOrEmpty(game.Icon))
                imgGameIcon.sprite = defaultGameIcon;
        }

        // Uses the manager's level when it holds one; otherwise gives the manager this panel's own
        // fresh UserGameLevel. The wins, played and level shown come from that object.
        if (userGameLevel != null)
            gameLevel = userGameLevel;
        else
            gamesManager.gameLevel = gameLevel;
        txtWin.text = string.Format("Win: {0}", gameLevel.Winner);
        txtPlayed.text = string.Format("Played: {0}", gameLevel.Played);

        // The Level line shows the value from GetScore, not the GameLevel field.
        double score = gameLevel.GetScore(gameLevel);

        txtLevel.text = string.Format("Level: {0}", score);

        var serverGames = gamesManager.ServerGames;
    }

    /// <summary>
    /// Hides every child panel; each Show method below calls this so that exactly one stays
    /// visible.
    /// </summary>
    private void HideAll()
    {
        for (int i = 0; i < this.panels.Length; i++)
            panels[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// Indexes 0 to 3 map to rooms, running game, help and ShowShpo, so the array needs at least
    /// four entries.
    /// </summary>
    public void ShowRooms()
    {
        this.HideAll();
        this.panels[0].gameObject.SetActive(true);
    }

    public void ShowRunningGame()
    {
        this.HideAll();
        this.panels[1].gameObject.SetActive(true);
    }

    public void ShowHelp()
    {
        this.HideAll();
        this.panels[2].gameObject.SetActive(true);
    }

    public void ShowShpo()
    {
        this.HideAll();
        this.panels[3].gameObject.SetActive(true);
    }
}
