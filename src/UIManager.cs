using QuadaTix.Framework;
using UnityEngine;

public class UIManager : MonoSingleton<UIManager>
{
    public GameObject MatchSettings;
    public GameObject InGame;
    public GameObject ServerMessage;

    public void Switch(Layer layer, UIAction action)
    {
        GameObject target = layer == Layer.MatchSettings ? MatchSettings : layer == Layer.InGame ? InGame : ServerMessage;
        target.SetActive(action == UIAction.Show);
    }
}
