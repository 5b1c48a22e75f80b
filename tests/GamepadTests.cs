using QuadaTix.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using XInputDotNetPure;
using Xunit;
using static XInputDotNetPure.PlayerIndex;

public class GamepadTests : SceneTest
{
    static void Pad(PlayerIndex i, bool a = false, bool b = false, bool x = false, float sx = 0, float sy = 0, float rt = 0, bool up = false)
    {
        var s = new GamePadState();
        s.Buttons.A = a ? ButtonState.Pressed : 0;
        s.Buttons.B = b ? ButtonState.Pressed : 0;
        s.Buttons.X = x ? ButtonState.Pressed : 0;
        s.DPad.Up = up ? ButtonState.Pressed : 0;
        s.ThumbSticks.Left.X = sx;
        s.ThumbSticks.Left.Y = sy;
        s.Triggers.Right = rt;
        GamePad.SetState(i, s);
        Host.Frame();
    }

    static int Bombs()
    {
        return MapStorage.Instance.GetAllPrefsWithID("Bomb").Count;
    }

    [Fact]
    public void StickMovesAndHeldAPlacesOneBomb()
    {
        StartMatch();
        var p = Put(1, 1, 1);
        Player(1).Bombs = 3;
        Pad(Two, a: true);
        Assert.True(Has(new Vector2i(1, 1), "Bomb"));
        for (int i = 0; i < 15; i++)
        {
            Pad(Two, a: true, sx: 1);
        }
        Assert.Equal(new Vector2i(2, 1), p.PlayerCoor);
        Assert.Equal(1, Bombs());
        Pad(Two);
        Pad(Two, a: true);
        Assert.True(Has(new Vector2i(2, 1), "Bomb"));
    }

    [Fact]
    public void DPadMovesAndOnlyAFullTriggerPlacesABomb()
    {
        StartMatch();
        var p = Put(2, 1, 1);
        for (int i = 0; i < 15; i++)
        {
            Pad(Three, up: true);
        }
        Assert.Equal(new Vector2i(1, 2), p.PlayerCoor);
        Pad(Three, rt: 0.99f);
        Assert.Equal(0, Bombs());
        Pad(Three, rt: 1f);
        Assert.True(Has(new Vector2i(1, 2), "Bomb"));
    }

    [Fact]
    public void XBoxesAndStunRumblesBRaisesShield()
    {
        StartMatch();
        Put(1, 5, 4);
        var hit = Put(2, 5, 4);
        Pad(Two, x: true);
        Assert.True(hit.transform.Find("Stunned").gameObject.activeSelf);
        Host.Frame();
        Assert.Equal((1f, 1f), GamePad.GetVibration(Three));
        Pad(Four, b: true);
        Assert.True(Player(3).PlayerControl.transform.Find("Shield").gameObject.activeSelf);
    }

    [Fact]
    public void RumbleByNearestExplosionWithVibrationAndOnDeath()
    {
        StartMatch();
        Put(1, 1, 1);
        Put(2, 9, 2);
        Config.Instance.Vibration = false;
        MapUtility.Instance.SpawnExplosion(new Vector3(1, 0, 4), Player(0));
        MapUtility.Instance.SpawnExplosion(new Vector3(9, 0, 2), Player(0));
        Host.Run(0.1f);
        Assert.True(Player(2).PlayerControl.IsDead);
        Assert.Equal((0f, 0f), GamePad.GetVibration(Two));
        Assert.Equal((0f, 0f), GamePad.GetVibration(Three));
        Config.Instance.Vibration = true;
        Host.Frame();
        Assert.Equal(0.175f, GamePad.GetVibration(Two).left, 4);
        MapUtility.Instance.SpawnExplosion(new Vector3(1, 0, 2), Player(0));
        Host.Frame();
        Assert.Equal(0.225f, GamePad.GetVibration(Two).right, 4);
        MapUtility.Instance.SpawnExplosion(new Vector3(1, 0, 1), Player(0));
        Host.Run(0.1f);
        Assert.True(Player(1).PlayerControl.IsDead);
        Assert.Equal((1f, 1f), GamePad.GetVibration(Two));
        Host.Run(1.1f);
        Assert.Equal((0f, 0f), GamePad.GetVibration(Two));
    }

    [Fact]
    public void PadOneAStartsTheMatch()
    {
        Pad(One, a: true);
        Host.Run(2f);
        Assert.True(UIManager.Instance.InGame.activeSelf);
        Assert.Contains("Round started 1", Log.ToString());
    }

    class Cancel : MonoBehaviour, ICancelHandler
    {
        public int N;

        public void OnCancel(BaseEventData e)
        {
            N++;
        }
    }

    static void Menu(float sx, float sy)
    {
        Pad(One, sx: sx, sy: sy);
        Host.Run(0.5f);
        Pad(One);
        Host.Run(0.5f);
    }

    [Fact]
    public void StickMovesSelectionAndSliderHeldASubmitsOnceBCancels()
    {
        var slider = (UnityEngine.UI.Slider)ArenaScene.StartButton.selectOnDown;
        var unit = (UnityEngine.UI.Button)slider.selectOnDown;
        var cancel = unit.gameObject.AddComponent<Cancel>();
        int clicks = 0;
        unit.onClick.AddListener(() => clicks++);
        for (int i = 0; i < 30 && EventSystem.current.currentSelectedGameObject != slider.gameObject; i++)
        {
            Pad(One, sy: -1);
        }
        Pad(One, a: true);
        Pad(One);
        Host.Run(0.5f);
        Assert.Equal(slider.gameObject, EventSystem.current.currentSelectedGameObject);
        Menu(1, 0);
        Assert.Equal("4", slider.GetComponent<SliderToText>().inputfield.text);
        Menu(0, -1);
        Assert.Equal(unit.gameObject, EventSystem.current.currentSelectedGameObject);
        for (int i = 0; i < 5; i++)
        {
            Pad(One, a: true);
        }
        Pad(One, b: true);
        Assert.Equal(1, clicks);
        Assert.Equal(1, cancel.N);
        Assert.False(UIManager.Instance.InGame.activeSelf);
    }

    [Fact]
    public void ForcedSelectionComesBackOnlyWhenForced()
    {
        EventSystem.current.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Equal(ArenaScene.StartButton.gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.GetComponent<XinputToEventSystem>().forceSelectedButton = false;
        EventSystem.current.SetSelectedGameObject(null);
        Host.Frame();
        Assert.Null(EventSystem.current.currentSelectedGameObject);
    }
}
