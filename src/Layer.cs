/// <summary>
/// Names the three UI panels that UIManager.Switch shows or hides.
/// </summary>
public enum Layer
{
    MatchSettings,
    InGame,
    ServerMessage
}
