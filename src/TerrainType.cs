/// <summary>
/// Five terrain categories; Free comes first, so it is the default value.
/// </summary>
public enum TerrainType
{
    Free,
    Destroyable,
    Undestroyable,
    Bomb,
    PowerUp
}
