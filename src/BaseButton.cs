/*
 * Adds the subclass's ButtonAction as a click listener on this object's Button at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseButton : MonoBehaviour
{
    protected void Start()
    {
        GetComponent<Button>().onClick.AddListener(ButtonAction);
    }

    protected abstract void ButtonAction();
}
