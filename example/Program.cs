// The start: loads the scene, then plays the host's part for the commands read from standard
// input, one a line (see README.md).
using System;
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XInputDotNetPure;

public static class Program
{
    /// <summary>
    /// Runs one host frame after loading, then reads commands until standard input ends; each
    /// non-blank line is echoed before its output.
    /// </summary>
    public static void Main()
    {
        ArenaScene.Load();
        Host.Frame();
        // Every grid click on the map prints its coordinate, e.g. "OnClick (3, -2)".
        MapControl.Instance.OnClick += coor => Console.WriteLine("OnClick " + coor);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces count as one separator, and a blank line is skipped without an echo.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            switch (words[0])
            {
                case "start":
                    // A click: a hidden button takes none.
                    ExecuteEvents.Execute(ArenaScene.StartButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    Host.Frame();
                    break;
                case "wait":
                    // "wait 2" hands 2 seconds to Host.Run without changing any input.
                    Host.Run(float.Parse(words[1]));
                    break;
                case "hold":
                    // "hold W+Space 1.5" presses W and Space together, runs 1.5 seconds, then
                    // releases both; each name must match a KeyCode member exactly, case included.
                    var keys = words[1].Split('+').Select(Enum.Parse<KeyCode>).ToList();
                    foreach (var key in keys)
                    {
                        Host.SetKey(key, true);
                    }
                    Host.Run(float.Parse(words[2]));
                    foreach (var key in keys)
                    {
                        Host.SetKey(key, false);
                    }
                    break;
                case "pad":
                    // Pads are numbered from 1 on the command line: "pad 2 A 0.5" holds A on
                    // PlayerIndex value 1 for 0.5 seconds, then sets a neutral state and runs one
                    // more frame so the release is seen.
                    var index = (PlayerIndex)(int.Parse(words[1]) - 1);
                    GamePad.SetState(index, Pad(words[2]));
                    Host.Run(float.Parse(words[3]));
                    GamePad.SetState(index, new GamePadState());
                    Host.Frame();
                    break;
                case "click":
                    // Presses at (x, y) for one frame, then releases wherever Input.mousePosition
                    // now reports, with a second frame so the press and the release fall in
                    // separate frames.
                    Host.SetMouse(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0), true);
                    Host.Frame();
                    Host.SetMouse(Input.mousePosition, false);
                    Host.Frame();
                    break;
                case "board":
                    PrintBoard();
                    break;
                default:
                    Console.WriteLine("commands: start | wait S | hold KEY[+KEY...] S | pad N A|B|X|RT|up|down|left|right S | click X Y | board");
                    break;
            }
        }
    }

    /// <summary>
    /// Each control sets one button, trigger or stick axis to full; an unknown name returns a state
    /// with nothing pressed.
    /// </summary>
    static GamePadState Pad(string control)
    {
        var state = new GamePadState();
        switch (control)
        {
            case "A":
                state.Buttons.A = ButtonState.Pressed;
                break;
            case "B":
                state.Buttons.B = ButtonState.Pressed;
                break;
            case "X":
                state.Buttons.X = ButtonState.Pressed;
                break;
            case "RT":
                state.Triggers.Right = 1f;
                break;
            case "up":
                state.ThumbSticks.Left.Y = 1f;
                break;
            case "down":
                state.ThumbSticks.Left.Y = -1f;
                break;
            case "left":
                state.ThumbSticks.Left.X = -1f;
                break;
            case "right":
                state.ThumbSticks.Left.X = 1f;
                break;
        }
        return state;
    }

    // One character a cell: # wall, + crate, o bomb, * explosion, P power-up, . floor, digits for
    // players; then the texts.
    static void PrintBoard()
    {
        // Only coordinates that hold at least one piece count, and their extremes bound the
        // printed rectangle.
        var cells = MapStorage.Instance.MapDictionary.Where(pair => pair.Value.Count > 0).ToList();
        if (cells.Count == 0)
        {
            Console.WriteLine("(no map)");
            PrintTexts();
            return;
        }
        var players = PlayerStorage.Instance.GetPlayerModels();
        // Rows run from the largest y down, so higher grid y prints nearer the top; gaps inside
        // the rectangle print as spaces.
        for (int y = cells.Max(c => c.Key.y); y >= cells.Min(c => c.Key.y); y--)
        {
            string row = "";
            for (int x = cells.Min(c => c.Key.x); x <= cells.Max(c => c.Key.x); x++)
            {
                var coor = new Vector2i(x, y);
                var prefs = MapStorage.Instance.MapDictionary.TryGetValue(coor, out var list) ? list : new System.Collections.Generic.List<Pref>();
                // Player index 0 prints as '1'. GetPlayerAtPos returns the first active player on
                // the cell, and a dead one is left out, so the cell's pieces show instead.
                int player = players.FindIndex(p => p == PlayerStorage.Instance.GetPlayerAtPos(coor) && !p.PlayerControl.IsDead);
                // The first match wins, in this order: player, explosion, bomb, power-up, crate,
                // wall, floor; a crate on a floor cell prints '+'.
                row += player >= 0 ? (char)('1' + player)
                    : prefs.Any(p => p.ID == "Explosion") ? '*'
                    : prefs.Any(p => p.TerrainType == TerrainType.Bomb) ? 'o'
                    : prefs.Any(p => p.TerrainType == TerrainType.PowerUp) ? 'P'
                    : prefs.Any(p => p.TerrainType == TerrainType.Destroyable) ? '+'
                    : prefs.Any(p => p.TerrainType == TerrainType.Undestroyable) ? '#'
                    : prefs.Any(p => p.ID == "Floor") ? '.' : ' ';
            }
            Console.WriteLine(row);
        }
        PrintTexts();
    }

    // The score texts shown, then the message if one shows, then the settings if they show.
    static void PrintTexts()
    {
        // activeInHierarchy hides the scores while their InGame panel is hidden, even though each
        // Text object is itself active.
        foreach (var text in GameManager.Instance.playerScores.Where(t => t.gameObject.activeInHierarchy))
        {
            Console.WriteLine(text.text);
        }
        if (GameManager.Instance.WinText.gameObject.activeInHierarchy)
        {
            Console.WriteLine(GameManager.Instance.WinText.text);
        }
        if (UIManager.Instance.MatchSettings.activeSelf)
        {
            // Rounds is found beside the Start button, under the settings panel.
            var rounds = ArenaScene.StartButton.transform.parent.Find("Rounds").GetComponentInChildren<InputField>();
            Console.WriteLine("settings: " + EventSystem.current.currentSelectedGameObject.name + " selected, Rounds " + rounds.text);
        }
    }
}
