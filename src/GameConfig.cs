using QuadaTix.Framework;

public class GameConfig : MonoSingleton<GameConfig>
{
    // On: maps load from the bundled resources even when a saved map file exists.
    public bool Debug;
}
