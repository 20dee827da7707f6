public enum TypeRunGame
{
}
