/*
 * Tests bombs by setting up a started match and running the host clock. Each test clears chosen
 * grid cells, places crates, players and bombs, then checks the map storage and the players
 * afterwards. Grid cell V(x, y) sits at world position (x, 0, y). Bombs made by the Bomb helper
 * start with a 2-second fuse unless given another timer. The cases cover growth and detonation,
 * blast shape and reach, chain reactions, damage, frags and drops, and kicking bombs with the
 * football power.
 */
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class BombTests : SceneTest
{
    /// <summary>
    /// Player(1) is passed as the bomb's player. The tests tie that player to the blast: its Range
    /// sets the reach, and it is the one credited with the frag.
    /// </summary>
    static Bomb Bomb(int x, int y, float timer = 2f)
    {
        return MapUtility.Instance.SpawnBomb(V(x, y), Player(1), timer);
    }

    static bool Blast(int x, int y)
    {
        return Has(V(x, y), "Explosion");
    }

    [Fact]
    public void BombGrowsThenBlastsBreaksCrateShakesCameraAndBlastVanishes()
    {
        StartMatch();
        Clear(V(3, 3), V(2, 3), V(4, 3), V(3, 2), V(3, 4));
        Crate(V(4, 3));
        var bomb = Bomb(3, 3);
        var rest = Camera.main.transform.position;

        Host.Run(1f);
        Assert.Equal(0.75f, bomb.transform.Find("Model").localScale.x, 2);
        // Brings the total to 2.02 s, just past the default 2-second fuse.
        Host.Run(1.02f);
        Assert.True(bomb == null);
        Assert.True(Blast(3, 3) && Blast(2, 3) && Blast(4, 3) && Blast(3, 2) && Blast(3, 4));
        Assert.False(Has(V(4, 3), "Crate"));
        Assert.NotEqual(rest, Camera.main.transform.position);
        Host.Run(0.5f);
        Assert.Empty(MapStorage.Instance.GetAllPrefsWithID("Explosion"));
    }

    [Fact]
    public void BlastCrossOfOwnersRangeStopsAtWallsAndEndsOnFirstCrate()
    {
        StartMatch();
        Clear(V(3, 2), V(3, 3), V(3, 4), V(3, 5), V(3, 6), V(1, 4), V(5, 4), V(3, 1));
        Crate(V(3, 5));
        Crate(V(3, 6));
        Crate(V(1, 4));
        Crate(V(3, 1));
        Player(1).Range = 2;
        Bomb(3, 4);

        // With range 2 from (3,4), the blast runs down through (3,3) to (3,2), so the crate at
        // (3,1) is out of reach. Upward it hits the crate at (3,5), which ends that arm and spares
        // (3,6). Left and right it stops at once at (2,4) and (4,4), which were not cleared,
        // sparing (1,4) and (5,4). The blasts are sorted by y only to give the comparison a fixed
        // order.
        Host.Run(2.02f);
        var blasts = MapStorage.Instance.GetAllPrefsWithID("Explosion").Select(pref => pref.Position).OrderBy(cell => cell.y);
        Assert.Equal(new[] { V(3, 2), V(3, 3), V(3, 4), V(3, 5) }, blasts);
        Assert.False(Has(V(3, 5), "Crate"));
        Assert.True(Has(V(3, 6), "Crate") && Has(V(1, 4), "Crate") && Has(V(3, 1), "Crate"));
    }

    [Fact]
    public void BlastSetsOffBombInItsCross()
    {
        StartMatch();
        Clear(V(3, 3), V(4, 3), V(5, 3), V(4, 2));
        // In these tests a bomb with timer 0 does not go off on its own; the slide tests keep such
        // bombs for 2 s. Any blast from it therefore has to be set off by the first bomb.
        var second = Bomb(4, 3, 0);
        Bomb(3, 3);

        Host.Run(2.02f);
        Assert.True(second == null);
        // (4,2) is off both lines through (3,3), so only the second bomb's cross around (4,3) can
        // reach it.
        Assert.True(Blast(5, 3) && Blast(4, 2));
    }

    [Fact]
    public void BlastKillsOneLifePlayerCreditsOwnerAndDropsRaisedStats()
    {
        StartMatch();
        Clear(V(2, 3), V(3, 3), V(4, 3), V(3, 2), V(3, 4), V(5, 3));
        // Player 0 at (3,3) is one cell left of the bomb at (4,3), inside its cross.
        Put(0, 3, 3);
        Player(0).Speed = 2;
        Player(0).Bombs = 3;
        Bomb(4, 3);

        Host.Run(2.04f);
        Assert.True(Player(0).PlayerControl.IsDead);
        Assert.Equal(1, Player(1).Frags);
        var drops = MapStorage.Instance.GetAllPrefsWithComponent<PowerUpPref>();
        Assert.Equal(new[] { V(4, 3), V(2, 3) }, drops.Select(pref => pref.Position));
        // Types are compared after sorting by enum value, while positions are compared in the
        // order storage returns them.
        Assert.Equal(new[] { PowerUp.Bomb, PowerUp.Speed }, drops.Select(pref => pref.GetComponent<PowerUpPref>().PowerUpType).OrderBy(type => type));
    }

    [Fact]
    public void OwnBlastCostsLivesWithoutFragAndNoFloorKillsAtOnce()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        Player(0).Lives = 2;
        Player(0).Bombs = 2;
        Clear(Row(3));
        Put(0, 3, 3);

        // Space makes player 0 place a bomb on its own cell, (3,3), so the blast hits that player.
        Press(KeyCode.Space);
        Host.Run(2.04f);
        Assert.Equal(1, Player(0).Lives);
        Assert.False(control.IsDead);
        // Waits for the first blast to clear before the second bomb; explosions are gone half a
        // second after a blast, as the first test shows.
        Host.Run(0.5f);
        Press(KeyCode.Space);
        Host.Run(2.04f);
        Assert.True(control.IsDead);
        Assert.Equal(0, Player(0).Frags);

        // Removing the floor tile under player 2 kills that player within one short step, with no
        // bomb involved.
        MapStorage.Instance.Destroy(MapStorage.Instance.GetPrefAtCoor(Player(2).PlayerControl.PlayerCoor, "Floor"));
        Host.Run(0.04f);
        Assert.True(Player(2).PlayerControl.IsDead);
    }

    [Fact]
    public void WalkingIntoBombWithFootballSlidesItUntilBlocked()
    {
        StartMatch();
        Clear(Row(3));
        Put(0, 2, 3);
        var bomb = Bomb(3, 3, 0);

        // Without the football power, walking into the bomb leaves it in place.
        Press(KeyCode.D);
        Host.Run(0.5f);
        Assert.Equal(V(3, 3), bomb.Coor);
        Player(0).Football = true;
        Press(KeyCode.D);
        Host.Run(2f);
        Assert.Equal(V(9, 3), bomb.Coor);
        // The slide is checked by both the grid coordinate and the transform, so the bomb must end
        // centred on its stop cell.
        Assert.Equal(new Vector3(9, 0, 3), bomb.transform.position);
    }

    [Fact]
    public void SlidingBombPushesRestingBombWhichStunsPlayerInTheWay()
    {
        StartMatch();
        Clear(Row(3));
        Put(0, 2, 3);
        Put(2, 8, 3);
        Player(0).Football = true;
        var kicked = Bomb(3, 3, 0);
        var resting = Bomb(6, 3, 0);

        // The kicked bomb stops at (5,3), next to the resting one at (6,3). The resting bomb moves
        // one cell to (7,3), beside player 2 at (8,3), who is stunned.
        Press(KeyCode.D);
        Host.Run(2f);
        Assert.Equal(V(5, 3), kicked.Coor);
        Assert.Equal(V(7, 3), resting.Coor);
        Assert.True(Player(2).PlayerControl.transform.Find("Stunned").gameObject.activeSelf);
    }

    [Fact]
    public void SlideDestroysPowerUpsAndKickAcrossItStopsIt()
    {
        StartMatch();
        Clear(Row(3).Concat(new[] { V(5, 2), V(5, 4) }).ToArray());
        MapUtility.Instance.SpawnCrate(V(5, 4));
        // World (4,0,3) is cell (4,3), on the bomb's path along row 3.
        MapUtility.Instance.SpawnPowerUp(PowerUp.Flame, new Vector3(4, 0, 3));
        Put(0, 2, 3);
        Put(2, 5, 2);
        Player(0).Football = Player(2).Football = true;
        // Player 2, at (5,2) and with the football power, faces (5,3), the cell the bomb enters.
        // The bomb is expected to stop there instead of sliding on along row 3. The crate at (5,4)
        // lies beyond that cell in player 2's facing direction.
        Player(2).PlayerControl.LookAtCoor = V(5, 3);
        var bomb = Bomb(3, 3, 0);

        Press(KeyCode.D);
        Host.Run(2f);
        Assert.False(Has(V(4, 3), "PowerUp"));
        Assert.Equal(V(5, 3), bomb.Coor);
    }
}
