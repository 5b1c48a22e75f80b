/*
 * Checks the round cycle: who scores when the last players die, the freeze between rounds, the
 * next round on a rebuilt map, match end by score or by frags, sudden death from F1, the timer or
 * two survivors, and what Escape tears down. Tests kill players with Kill and step time with
 * Host.Run. About 2.4 s after the deciding death the result shows with time scale 0. Time resumes
 * 3 s later, and the next round has started 3 s after that. Most durations here follow that 2.4 +
 * 3 + 3 s sequence.
 */
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class RoundTests : SceneTest
{
    [Fact]
    public void LastAliveScoresWithTimeFrozenThenNextRoundStartsOnRebuiltMap()
    {
        StartMatch();
        Kill(1, 2, 3);
        // 2.4 s after the other three die, player 0 has scored, the win message is up and time is
        // frozen.
        Host.Run(2.4f);

        Assert.Equal(1, Player(0).Score);
        Assert.EndsWith("WIN: Player 1", Game.WinText.text);
        Assert.True(UIManager.Instance.ServerMessage.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Player 1 - 1 (0)", Game.playerScores[0].text);
        Assert.Equal(51, MapStorage.Instance.GetAllPrefsWithID("Floor").Count);
        Host.Run(3f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(UIManager.Instance.ServerMessage.activeSelf);
        // Within 6 s of the freeze round 2 starts, with every player alive on a spawn cell.
        Host.Run(3f);
        Assert.Contains("Round started 2", Log.ToString());
        var spawns = MapStorage.Instance.GetAllPrefsWithComponent<SpawnPref>().Select(spawn => spawn.Position).ToList();
        Assert.All(PlayerStorage.Instance.GetPlayerModels(), player =>
        {
            Assert.False(player.PlayerControl.IsDead);
            Assert.Contains(player.PlayerControl.PlayerCoor, spawns);
        });
    }

    [Fact]
    public void SecondDeathWithinQuarterSecondMakesDrawWithoutPoints()
    {
        StartMatch();
        // Player 3 dies 0.1 s after the others, so nobody is left alive and nobody scores.
        Kill(1, 2, 0);
        Host.Run(0.1f);
        Kill(3);
        Host.Run(2.4f);

        Assert.EndsWith("DRAW", Game.WinText.text);
        Assert.All(PlayerStorage.Instance.GetPlayerModels(), player => Assert.Equal(0, player.Score));
    }

    [Fact]
    public void ReachingWinsNeededEndsMatchBackToSettingsWithScoresReset()
    {
        StartMatch();
        // This win brings the score to the match total: settings return, scores reset, player
        // objects go inactive and no round 2 follows within 6 s.
        Player(0).Score = 2;
        Kill(1, 2, 3);
        Host.Run(2.4f);

        Assert.Equal("Player 1 wins the match!", Game.WinText.text);
        Assert.True(UIManager.Instance.MatchSettings.activeSelf);
        Assert.All(PlayerStorage.Instance.GetPlayerModels(), player =>
        {
            Assert.Equal(0, player.Score);
            Assert.False(player.PlayerControl.gameObject.activeSelf);
        });
        Host.Run(6f);
        Assert.DoesNotContain("Round started 2", Log.ToString());
    }

    [Fact]
    public void KillsDecideEndsMatchByFragsNotScore()
    {
        // With KillsDecide, player 1's 4 frags win over player 0's score of 2, and every frag
        // count resets.
        Config.Instance.KillsDecide = true;
        StartMatch();
        Player(0).Score = 2;
        Player(1).Frags = 4;
        Kill(1, 2, 3);
        Host.Run(2.4f);

        Assert.Equal("Player 2 wins the match!", Game.WinText.text);
        Assert.All(PlayerStorage.Instance.GetPlayerModels(), player => Assert.Equal(0, player.Frags));
    }

    [Fact]
    public void F1SuddenDeathBlinksThenTurnsOuterRingIntoInvisibleBlocksKillingPlayersThere()
    {
        StartMatch();
        Put(1, 3, 3);
        Put(2, 5, 5);
        Put(3, 3, 5);
        // F1 shows the sudden death layer, which is hidden again after 0.5 s; 2.4 s later the ring
        // corner (1,7) is still a floor.
        Press(KeyCode.F1);
        Assert.True(Game.SuddenDeathLayer.gameObject.activeSelf);
        Host.Run(0.5f);
        Assert.False(Game.SuddenDeathLayer.gameObject.activeSelf);
        Host.Run(2.4f);
        Assert.True(Has(V(1, 7), "Floor"));
        // Steps frames, at most 500, until (1,6) stops being a floor.
        for (int i = 0; i < 500 && Has(V(1, 6), "Floor"); i++)
        {
            Host.Frame();
        }

        for (int x = 1; x <= 9; x++)
        {
            for (int y = 1; y <= 7; y++)
            {
                // Here the ring is the outer band of walkable cells, x 1 or 9 or y 1 or 7; all of
                // it becomes InvisibleBlock, and only inner cells that are not pillars keep a
                // floor.
                bool ring = x == 1 || x == 9 || y == 1 || y == 7;
                Assert.Equal(ring, Has(V(x, y), "InvisibleBlock"));
                Assert.Equal(!ring && (x % 2 == 1 || y % 2 == 1), Has(V(x, y), "Floor"));
            }
        }
        Assert.False(Has(V(1, 7), "Spawn"));
        // Player 0, left on its ring spawn, dies, while the players moved inside to (3,3), (5,5)
        // and (3,5) live.
        Assert.True(Player(0).PlayerControl.IsDead);
        Assert.All(new[] { 1, 2, 3 }, index => Assert.False(Player(index).PlayerControl.IsDead));
    }

    [Fact]
    public void SuddenDeathStartsOnceWhenMinuteTimerReachesCountdown()
    {
        // RoundTime 1 gives a timer of about a minute; the countdown start is set one second below
        // the time left, so sudden death begins between 0.9 s and 2.1 s in.
        Config.Instance.RoundTime = 1;
        StartMatch();
        float left = Game.roundTimer.SecondsLeft;
        Assert.InRange(left, 55f, 60f);
        Config.Instance.SecondsLeftCountdownStart = (int)left - 1;
        Host.Run(0.9f);
        Assert.DoesNotContain("SUDDEN DEATH!", Log.ToString());
        Host.Run(1.2f);
        Assert.True(Game.SuddenDeathLayer.gameObject.activeSelf);
        // A later F1 does not start sudden death a second time.
        Press(KeyCode.F1);
        Assert.Equal(1, Count(Log.ToString(), "SUDDEN DEATH!"));
    }

    [Fact]
    public void TwoPlayersLeftStartSuddenDeath()
    {
        StartMatch();
        // Sudden death waits until only two players are alive.
        Kill(3);
        Assert.DoesNotContain("SUDDEN DEATH!", Log.ToString());
        Kill(2);
        Assert.Contains("SUDDEN DEATH!", Log.ToString());
        Assert.True(Game.SuddenDeathLayer.gameObject.activeSelf);
    }

    [Fact]
    public void EscapeAndF1ActOnlyWhileARoundRuns()
    {
        // F1 before any round and Escape during the drop-in both do nothing, and round 1 starts on
        // the full map.
        Press(KeyCode.F1);
        ArenaScene.StartButton.onClick.Invoke();
        Press(KeyCode.Escape);
        Host.Run(2f);
        Assert.DoesNotContain("SUDDEN DEATH!", Log.ToString());
        Assert.Equal(51, MapStorage.Instance.GetAllPrefsWithID("Floor").Count);
        Assert.Contains("Round started 1", Log.ToString());
        Player(0).Score = 1;
        Player(1).Frags = 2;
        // Escape during a round clears the map, the world container, every score and frag, and the
        // player objects, then returns to settings.
        Press(KeyCode.Escape);

        Assert.Empty(MapStorage.Instance.MapDictionary);
        Assert.Equal(0, MapUtility.Instance.WorldContainer.childCount);
        Assert.All(PlayerStorage.Instance.GetPlayerModels(), player =>
        {
            Assert.Equal(0, player.Score + player.Frags);
            Assert.False(player.PlayerControl.gameObject.activeSelf);
        });
        Assert.True(UIManager.Instance.MatchSettings.activeSelf);
        Assert.False(UIManager.Instance.InGame.activeSelf);
    }

    [Fact]
    public void EscapeStopsSuddenDeathAndPendingRoundEnd()
    {
        StartMatch();
        Press(KeyCode.F1);
        Host.Run(3.5f);
        // Escape after 3.5 s of sudden death hides its layer, and a new match starts with all 51
        // floors.
        Press(KeyCode.Escape);
        Assert.False(Game.SuddenDeathLayer.gameObject.activeSelf);
        StartMatch();
        Host.Run(1f);
        Assert.Equal(51, MapStorage.Instance.GetAllPrefsWithID("Floor").Count);
        // Two deaths start sudden death again, so it is logged twice; Escape after the third death
        // stops the pending round end, and no rebuild or error follows.
        Kill(3, 2);
        Assert.Equal(2, Count(Log.ToString(), "SUDDEN DEATH!"));
        Kill(1);
        Press(KeyCode.Escape);
        Host.Run(6f);
        Assert.DoesNotContain("rebuild map", Log.ToString());
        Assert.DoesNotContain("Error", Log.ToString());
    }

    [Fact]
    public void NextRoundForgetsFacingAndStun()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        // Facing and stun are set here, and after round 2 starts, R places no SpecialBox, the stun
        // mark is hidden and Space still places a bomb.
        control.LookAtCoor = V(5, 4);
        control.StunPlayer();
        // Player 3 survives, and 8.4 s covers the 2.4 + 3 + 3 s cycle into round 2.
        Kill(0, 1, 2);
        Host.Run(8.4f);
        Assert.Contains("Round started 2", Log.ToString());

        Press(KeyCode.R);
        Assert.Empty(MapStorage.Instance.GetAllPrefsWithID("SpecialBox"));
        Assert.False(Shown(0, "Stunned"));
        Press(KeyCode.Space);
        Assert.True(Has(control.PlayerCoor, "Bomb"));
    }

    [Fact]
    public void SetPlayerControllerHoldsAllPlayersAndGivesControlBack()
    {
        StartMatch();
        var body = Player(0).PlayerControl.transform;
        var start = body.position;
        // With control off, neither the held S key nor pad A moves anyone or places a bomb.
        Game.SetPlayerController(false);
        Host.SetKey(KeyCode.S, true);
        Host.Run(0.3f);
        Pad(1, 0, 0, "A");
        Assert.Equal(start, body.position);
        Assert.Empty(MapStorage.Instance.GetAllPrefsWithID("Bomb"));

        // Turning control back on lets the still-held S move player 0 down more than half a cell,
        // and lets A place player 1's bomb.
        Game.SetPlayerController(true);
        Host.Run(0.3f);
        Pad(1, 0, 0, "A");
        Assert.True(body.position.z < start.z - 0.5f);
        Assert.True(Has(Player(1).PlayerControl.PlayerCoor, "Bomb"));
    }
}
