using System;
using System.IO;
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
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

    protected static bool Has(Vector2i coor, string id)
    {
        return MapStorage.Instance.MapDictionary.TryGetValue(coor, out var prefs) && prefs.Any(p => p.ID == id);
    }
}
