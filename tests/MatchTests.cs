/*
 * Checks how a match starts from the settings screen, both through the scene harness and through
 * Program.Main reading commands from standard input. The start test confirms that four players
 * spawn on the four spawn cells, the in-game UI is shown and round 1 is logged. The console test
 * checks that a repeated start does not begin a second round and that the board shows the match
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class MatchTests : SceneTest
{
    [Fact]
    public void StartBuildsArenaAndSpawnsFourPlayersOnSpawnCells()
    {
        StartMatch();

        var spawns = MapStorage.Instance.GetAllPrefsWithComponent<SpawnPref>().Select(spawn => spawn.Position).ToList();
        Assert.Equal(4, spawns.Count);
        Assert.All(PlayerStorage.Instance.GetPlayerModels(), player => Assert.Contains(player.PlayerControl.PlayerCoor, spawns));
        Assert.True(UIManager.Instance.InGame.activeSelf);
        // The score line shows player number and score, then a bracketed count that starts at 0.
        Assert.Equal("Player 1 - 0 (0)", GameManager.Instance.playerScores[0].text);
        Assert.Contains("Round started 1", Log.ToString());
    }

    // The start's standard input: its lines, with the test's own steps run before the line after them.
    class Script : TextReader
    {
        readonly Queue<object> steps;

        public Script(params object[] steps)
        {
            this.steps = new Queue<object>(steps);
        }

        public override string ReadLine()
        {
            // Runs each Action at the head of the queue, then hands back the next string; an empty
            // queue returns null, which ends the input for the reader.
            while (steps.Count > 0 && steps.Peek() is Action step)
            {
                steps.Dequeue();
                step();
            }
            return steps.Count > 0 ? (string)steps.Dequeue() : null;
        }
    }

    [Fact]
    public void StartHidesTheSettingsSoNothingRestartsAndBoardShowsTheMatchEnd()
    {
        // Score 2 plus this round's win reaches the match total, so the round ends the match.
        Action lastWinDecides = () =>
        {
            Player(0).Score = 2;
            Kill(1, 2, 3);
        };
        Host.Reset();
        // lastWinDecides runs just before "wait 2.4" is read, after the players are in play.
        Console.SetIn(new Script("start", "wait 0.5", "start", "wait 2", "pad 1 A 0.1", lastWinDecides, "wait 2.4", "board"));
        Program.Main();

        string log = Log.ToString();
        Assert.Equal(1, Count(log, "Round started"));
        Assert.DoesNotContain("Error", log);
        // The board, read after the match has ended, prints "(no map)" right before the winner
        // line.
        Assert.Contains("(no map)\nPlayer 1 wins the match!", log);
    }
}
