/// <summary>
/// Named integer property of a game, with a description and a hint text.
/// </summary>
public class GamePropertie
{
    public int Id;
    
    public int? IdGame;
    
    public string Name;
    
    public int? Value;
    public string Description;
    public string Hint;
}
