/*
 * Holds a unit ID string; its overridden button action is empty.
 */
using UnityEngine;

public class ChooseUnitButton : BaseButton {

    public string UnitID;

    protected override void ButtonAction()
    { }
}
