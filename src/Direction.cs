// MapUtility's direction arithmetic relies on these values.
public enum Direction
{
    Left = -1,
    Top = 0,
    Right = 1,
    Bottom = 2,
    None = 3
}
