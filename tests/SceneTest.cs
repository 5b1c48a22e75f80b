using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using QuadaTix.Framework;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on a fresh copy of the example's scene, one frame in.
public abstract class SceneTest : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected SceneTest()
    {
        Console.SetOut(Log);
        Host.Reset();
        UnityEngine.Random.InitState(7);
        ArenaScene.Load();
        Host.Frame();
    }

    public void Dispose()
    {
        Host.Reset();
        Console.SetOut(console);
    }

    protected static GameManager Game
    {
        get
        {
            return GameManager.Instance;
        }
    }

    // Starts a match and runs until round 1 has started.
    protected void StartMatch()
    {
        ArenaScene.StartButton.onClick.Invoke();
        Host.Run(2f);
    }

    protected static PlayerModel Player(int index)
    {
        return PlayerStorage.Instance.GetPlayerModels()[index];
    }

    protected static Vector2i V(int x, int y)
    {
        return new Vector2i(x, y);
    }

    // Puts a player on a cell, one frame on.
    protected static PlayerControl Put(int player, int x, int y)
    {
        var control = Player(player).PlayerControl;
        control.transform.position = new Vector3(x, 0, y);
        Host.Frame();
        return control;
    }

    protected static void Kill(params int[] players)
    {
        foreach (var index in players)
        {
            Player(index).PlayerControl.Die();
        }
    }

    protected static bool Shown(int player, string child)
    {
        return Player(player).PlayerControl.transform.Find(child).gameObject.activeSelf;
    }

    protected static void Hold(float seconds, params KeyCode[] keys)
    {
        foreach (var key in keys)
        {
            Host.SetKey(key, true);
        }
        Host.Run(seconds);
        foreach (var key in keys)
        {
            Host.SetKey(key, false);
        }
        Host.Frame();
    }

    protected static void Press(params KeyCode[] keys)
    {
        Hold(0.02f, keys);
    }

    // Sets gamepad `pad` (0 is PlayerIndex.One, the menu's; 1 to 3 are players 2 to 4): the left
    // stick, the buttons named in `buttons` (A, B, X, and U for the d-pad's up) and the right trigger.
    protected static void Stick(int pad, float x, float y, string buttons = "", float trigger = 0)
    {
        var state = new GamePadState();
        state.ThumbSticks.Left.X = x;
        state.ThumbSticks.Left.Y = y;
        state.Buttons.A = buttons.Contains('A') ? ButtonState.Pressed : ButtonState.Released;
        state.Buttons.B = buttons.Contains('B') ? ButtonState.Pressed : ButtonState.Released;
        state.Buttons.X = buttons.Contains('X') ? ButtonState.Pressed : ButtonState.Released;
        state.DPad.Up = buttons.Contains('U') ? ButtonState.Pressed : ButtonState.Released;
        state.Triggers.Right = trigger;
        GamePad.SetState((PlayerIndex)pad, state);
    }

    // Holds the pad so for a frame, then lets it go for a frame.
    protected static void Pad(int pad, float x, float y, string buttons = "", float trigger = 0)
    {
        Stick(pad, x, y, buttons, trigger);
        Host.Frame();
        Stick(pad, 0, 0);
        Host.Frame();
    }

    protected static bool Has(Vector2i coor, string id)
    {
        return MapStorage.Instance.MapDictionary.TryGetValue(coor, out var prefs) && prefs.Any(pref => pref.ID == id);
    }

    protected static Vector2i[] Row(int y)
    {
        return Enumerable.Range(1, 9).Select(x => V(x, y)).ToArray();
    }

    // Takes every piece but floor and spawn off the cells.
    protected static void Clear(params Vector2i[] cells)
    {
        foreach (var pref in cells.SelectMany(cell => MapStorage.Instance.GetAllPrefsAtCoor(cell)).Where(pref => pref.ID != "Floor" && pref.ID != "Spawn"))
        {
            MapStorage.Instance.Destroy(pref);
        }
    }

    protected static void Crate(Vector2i cell)
    {
        MapStorage.Instance.AddPref(MapUtility.Instance.Instantiate("Crate", cell.ToVector3XZ(), MapUtility.Instance.WorldContainer).GetComponent<Pref>());
    }

    protected static int Count(string text, string part)
    {
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }
}
