/*
 * Tests mouse clicks on the arena plane, the rounds slider and a unit button. Clicks are made
 * through the host's mouse state. A clicked cell is reported to subscribers of MapControl.OnClick
 * and written to the captured console log, which the tests then read back.
 */
using System.Collections.Generic;
using QuadaTix.Framework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests : SceneTest
{
    /// <summary>
    /// Holds the button down for two frames and releases it on a third, so that both the press and
    /// the release are seen.
    /// </summary>
    static void Click(float x, float y)
    {
        Host.SetMouse(new Vector3(x, y, 0), true);
        Host.Frame();
        Host.Frame();
        Host.SetMouse(new Vector3(x, y, 0), false);
        Host.Frame();
    }

    [Fact]
    public void LeftClickOnThePlaneLogsAndRaisesTheCell()
    {
        StartMatch();
        var cells = new List<Vector2i>();
        MapControl.Instance.OnClick += cells.Add;
        // The screen point (320, 240) maps to cell (5, 4).
        Click(320, 240);
        Assert.Equal(new[] { V(5, 4) }, cells);
        Assert.Contains("Click grid(5, 4)", Log.ToString());
    }

    [Fact]
    public void ClickFloorsOffTheMapMissesWallsAndNeedsASubscriber()
    {
        StartMatch();
        // With no subscriber, a click neither raises a cell nor writes a log line.
        Click(320, 240);
        Assert.DoesNotContain("Click grid", Log.ToString());
        var cells = new List<Vector2i>();
        MapControl.Instance.OnClick += cells.Add;
        // (128, 208) hits the floor at cell (-1, 3), which is off the map. (160, 240) raises
        // nothing.
        Click(128, 208);
        Click(160, 240);
        Assert.Equal(new[] { V(-1, 3) }, cells);
    }

    [Fact]
    public void SliderStartsAtTheFieldAndWritesItsValueBack()
    {
        // This test runs without StartMatch, so the slider still holds its starting value of 3.
        var slider = ArenaScene.StartButton.transform.parent.Find("Rounds").GetComponent<Slider>();
        Assert.Equal(3f, slider.value);
        slider.value = 7;
        Assert.Equal("7", slider.GetComponent<SliderToText>().inputfield.text);
    }

    class Unit : ChooseUnitButton
    {
        public int Runs;

        protected override void ButtonAction()
        {
            Runs++;
            base.ButtonAction();
        }
    }

    [Fact]
    public void UnitButtonClickRunsButtonAction()
    {
        var unitObject = new GameObject("Unit");
        var button = unitObject.AddComponent<Button>();
        var unit = unitObject.AddComponent<Unit>();
        // One frame runs before the click so that the component's start-up has run when onClick is
        // invoked.
        Host.Frame();
        button.onClick.Invoke();
        Assert.Equal(1, unit.Runs);
    }
}
