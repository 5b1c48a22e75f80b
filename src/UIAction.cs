/// <summary>
/// Show or Hide; UIManager.Switch activates its target only for Show.
/// </summary>
public enum UIAction
{
    Show,
    Hide
}
