/*
 * Drives gamepad input through the shared scene harness and checks its effects on movement, bombs,
 * rumble and menu navigation. Each test sets pad state with Stick or Pad, advances the scene with
 * Host.Frame or Host.Run, then asserts on map contents, player coordinates, the vibration reported
 * per pad, or the event system's selection. Pad index n drives Player(n), and its rumble shows on
 * PlayerIndex n + 1. The menu tests use pad 0 and start from the arena scene's start button
 * without starting a match.
 */
using QuadaTix.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XInputDotNetPure;
using Xunit;

public class GamepadTests : SceneTest
{
    /// <summary>
    /// Counts every bomb on the map, not per player or cell, so a bomb that has gone off no longer
    /// counts.
    /// </summary>
    static int Bombs()
    {
        return MapStorage.Instance.GetAllPrefsWithID("Bomb").Count;
    }

    [Fact]
    public void StickMovesAndHeldAPlacesOneBomb()
    {
        StartMatch();
        var control = Put(1, 1, 1);
        Player(1).Bombs = 3;
        // Holding A with the stick centred places a bomb on player 1's cell within one frame.
        Stick(1, 0, 0, "A");
        Host.Frame();
        Assert.True(Has(V(1, 1), "Bomb"));
        // A stays held while the stick moves right; after 0.3 s the player is one cell over but
        // still has only one bomb, so a held A does not place again.
        Stick(1, 1, 0, "A");
        Host.Run(0.3f);
        Assert.Equal(V(2, 1), control.PlayerCoor);
        Assert.Equal(1, Bombs());
        // Releasing A for a frame and then pressing it again places a second bomb on the new cell.
        Stick(1, 0, 0);
        Host.Frame();
        Pad(1, 0, 0, "A");
        Assert.True(Has(V(2, 1), "Bomb"));
    }

    [Fact]
    public void DPadMovesAndOnlyAFullTriggerPlacesABomb()
    {
        StartMatch();
        var control = Put(2, 1, 1);
        // D-pad up moves player 2 from (1,1) to (1,2) in 0.3 s, so up raises grid y.
        Stick(2, 0, 0, "U");
        Host.Run(0.3f);
        Assert.Equal(V(1, 2), control.PlayerCoor);
        // A trigger value of 0.99 places nothing and 1.0 places a bomb.
        Pad(2, 0, 0, "", 0.99f);
        Assert.Equal(0, Bombs());
        Pad(2, 0, 0, "", 1f);
        Assert.True(Has(V(1, 2), "Bomb"));
    }

    [Fact]
    public void RumbleByNearestExplosionWithVibrationOnDeathAndOnStun()
    {
        StartMatch();
        Put(1, 1, 1);
        Put(2, 9, 2);
        // With vibration off, no pad rumbles, even though player 2 dies in the blast at (9,2) and
        // player 1 is three cells from the blast at (1,4).
        Config.Instance.Vibration = false;
        MapUtility.Instance.SpawnExplosion(new Vector3(1, 0, 4), Player(0));
        MapUtility.Instance.SpawnExplosion(new Vector3(9, 0, 2), Player(0));
        Host.Run(0.1f);
        Assert.True(Player(2).PlayerControl.IsDead);
        Assert.Equal((0f, 0f), GamePad.GetVibration(PlayerIndex.Two));
        Assert.Equal((0f, 0f), GamePad.GetVibration(PlayerIndex.Three));
        // Once vibration is back on, the next frame puts the blast three cells from player 1 on
        // the left motor at 0.175.
        Config.Instance.Vibration = true;
        Host.Frame();
        Assert.Equal(0.175f, GamePad.GetVibration(PlayerIndex.Two).left, 4);
        // A blast one cell away, at (1,2), shows on the right motor at 0.225.
        MapUtility.Instance.SpawnExplosion(new Vector3(1, 0, 2), Player(0));
        Host.Frame();
        Assert.Equal(0.225f, GamePad.GetVibration(PlayerIndex.Two).right, 4);
        // Player 1's own death sets both motors to full, and 1.1 s later both are back to zero.
        MapUtility.Instance.SpawnExplosion(new Vector3(1, 0, 1), Player(0));
        Host.Run(0.1f);
        Assert.True(Player(1).PlayerControl.IsDead);
        Assert.Equal((1f, 1f), GamePad.GetVibration(PlayerIndex.Two));
        Host.Run(1.1f);
        Assert.Equal((0f, 0f), GamePad.GetVibration(PlayerIndex.Two));

        // A stun rumbles player 3's pad, PlayerIndex.Four, at a quarter on both motors.
        Player(3).PlayerControl.StunPlayer();
        Host.Frame();
        Assert.Equal((0.25f, 0.25f), GamePad.GetVibration(PlayerIndex.Four));
    }

    /// <summary>
    /// Counts cancel events reaching the button it is attached to, so the test can check that B is
    /// delivered exactly once.
    /// </summary>
    class Cancel : MonoBehaviour, ICancelHandler
    {
        public int Cancels;

        public void OnCancel(BaseEventData eventData)
        {
            Cancels++;
        }
    }

    // Holds the menu pad's stick for one read of the menu, then lets go as long.
    static void Menu(float x, float y)
    {
        // The 0.5 s release lets the next call count as a fresh stick move.
        Stick(0, x, y);
        Host.Run(0.5f);
        Stick(0, 0, 0);
        Host.Run(0.5f);
    }

    [Fact]
    public void StickMovesSelectionAndSliderASubmitsTheSelectedOnceBCancels()
    {
        // The slider is the start button's down neighbour and the button under test is the
        // slider's; the casts throw if that navigation layout changes.
        var slider = (Slider)ArenaScene.StartButton.selectOnDown;
        var unit = (Button)slider.selectOnDown;
        var cancel = unit.gameObject.AddComponent<Cancel>();
        int clicks = 0;
        unit.onClick.AddListener(() => clicks++);
        // Holds the stick down until the slider is selected, giving up after 30 frames.
        Stick(0, 0, -1);
        for (int i = 0; i < 30 && EventSystem.current.currentSelectedGameObject != slider.gameObject; i++)
        {
            Host.Frame();
        }
        // A on the slider keeps it selected.
        Pad(0, 0, 0, "A");
        Host.Run(0.5f);
        Assert.Equal(slider.gameObject, EventSystem.current.currentSelectedGameObject);
        // One step right raises the slider's shown value to 4.
        Menu(1, 0);
        Assert.Equal("4", slider.GetComponent<SliderToText>().inputfield.text);
        Menu(0, -1);
        Assert.Equal(unit.gameObject, EventSystem.current.currentSelectedGameObject);
        // A held for 0.1 s clicks the button once; B then reaches it as a single cancel, and the
        // in-game UI stays inactive.
        Stick(0, 0, 0, "A");
        Host.Run(0.1f);
        Pad(0, 0, 0, "B");
        Assert.Equal(1, clicks);
        Assert.Equal(1, cancel.Cancels);
        Assert.False(UIManager.Instance.InGame.activeSelf);
    }

    [Fact]
    public void ForcedSelectionComesBackOnlyWhenForced()
    {
        // While forceSelectedButton is on, a cleared selection is restored to the start button on
        // the next frame; with it off, the selection stays null.
        EventSystem.current.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Equal(ArenaScene.StartButton.gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.GetComponent<XinputToEventSystem>().forceSelectedButton = false;
        EventSystem.current.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Null(EventSystem.current.currentSelectedGameObject);
    }
}
