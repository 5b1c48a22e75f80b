/*
 * Switches one of three UI root objects on or off. Switch maps a layer to its object, then
 * activates that object for Show and deactivates it for any other action.
 */
using QuadaTix.Framework;
using UnityEngine;

public class UIManager : MonoSingleton<UIManager>
{
    public GameObject MatchSettings;
    public GameObject InGame;
    public GameObject ServerMessage;

    public void Switch(Layer layer, UIAction action)
    {
        GameObject target;
        switch (layer)
        {
            case Layer.MatchSettings:
                target = MatchSettings;
                break;
            case Layer.InGame:
                target = InGame;
                break;
            // Any layer other than MatchSettings or InGame lands here, so it toggles
            // ServerMessage.
            default:
                target = ServerMessage;
                break;
        }
        target.SetActive(action == UIAction.Show);
    }
}
