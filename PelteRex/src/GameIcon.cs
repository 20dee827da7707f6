/// <summary>
/// Ids of the games whose quick-match seats have their own layout (PanelQuickMatch.SetupPresentLayout).
/// </summary>
public enum GameIcon
{
    Halma_2Person = 41,
    Halma_3Person = 43,
    Halma_5Person = 45,
    TakTak_2Person = 47,
    TakTak_4Person = 49,
    TakTak_6Person = 51,
    Tarneb_4Person = 53,
    Hokm_3Hakem = 55,
}
