/*
 * Drives keyboard input through the scene harness for player 0 and checks walking, bomb placing,
 * building a box, the special, blocking and jumping. Tests place the player with Put and empty
 * cells with Clear so paths are known, then press or hold keys and advance time. Walk timings
 * assume one cell per roughly 0.3 s at default speed.
 */
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class KeyboardTests : SceneTest
{
    [Fact]
    public void KeysMovePlaceBombBuildCrateAndFireSpecial()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        Put(0, 3, 3);
        Clear(V(4, 3), V(5, 3));

        // At half time scale, 0.6 s of D walks as far as 0.3 s at full scale: one cell.
        Time.timeScale = 0.5f;
        Hold(0.6f, KeyCode.D);
        Time.timeScale = 1f;
        Assert.Equal(V(4, 3), control.PlayerCoor);
        // Space drops a bomb on the player's cell, R builds a SpecialBox at (5,3), one cell right
        // of the player after walking right, and left Control shows the shield.
        Press(KeyCode.Space);
        Assert.True(Has(V(4, 3), "Bomb"));
        Press(KeyCode.R);
        Assert.True(Has(V(5, 3), "SpecialBox"));
        Press(KeyCode.LeftControl);
        Assert.True(Shown(0, "Shield"));
    }

    [Fact]
    public void WallsCratesAndBombsBlockMovement()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        Clear(V(3, 3), V(3, 4), V(3, 5));
        Put(0, 3, 4);
        MapUtility.Instance.SpawnCrate(V(3, 5));
        MapUtility.Instance.SpawnBomb(V(3, 3), Player(1), 0);

        // From (3,4), up hits the crate at (3,5), left and right hit the pillars at (2,4) and
        // (4,4), and down hits the bomb at (3,3).
        foreach (var key in new[] { KeyCode.W, KeyCode.A, KeyCode.D, KeyCode.S })
        {
            Hold(0.5f, key);
            Assert.Equal(V(3, 4), control.PlayerCoor);
        }
    }

    [Fact]
    public void SpaceNeverStacksOrExceedsBombsAndOwnerGetsBombBack()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        Player(0).Bombs = 2;
        Clear(Row(3));
        Put(0, 3, 3);

        // A second Space on the same cell places nothing.
        Press(KeyCode.Space);
        Press(KeyCode.Space);
        Assert.Single(MapStorage.Instance.GetAllPrefsWithID("Bomb"));
        Put(0, 5, 3);
        // From other cells a second bomb is allowed, matching Bombs = 2.
        Press(KeyCode.Space);
        Put(0, 7, 3);
        Press(KeyCode.Space);
        Assert.Equal(2, MapStorage.Instance.GetAllPrefsWithID("Bomb").Count);
        // After 2.1 s both bombs have gone off, bombs out is back to 0, and Space works again.
        Host.Run(2.1f);
        Assert.Equal(0, control.CurrentBombs);
        Press(KeyCode.Space);
        Assert.True(Has(V(7, 3), "Bomb"));

        // BombDown below the bombs out, then below 0: Space on a free cell places none.
        Game.AddPowerUpToPlayer(Player(0), PowerUp.BombDown);
        Game.AddPowerUpToPlayer(Player(0), PowerUp.BombDown);
        Put(0, 1, 3);
        Press(KeyCode.Space);
        Assert.Single(MapStorage.Instance.GetAllPrefsWithID("Bomb"));
        Host.Run(2.1f);
        Game.AddPowerUpToPlayer(Player(0), PowerUp.BombDown);
        Press(KeyCode.Space);
        Assert.Empty(MapStorage.Instance.GetAllPrefsWithID("Bomb"));
    }

    [Fact]
    public void EJumpsOverOneBlockedCellOnlyOntoAFreeOne()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        Clear(V(3, 3), V(4, 3), V(5, 3));
        Put(0, 3, 3);
        MapUtility.Instance.SpawnCrate(V(4, 3));
        MapUtility.Instance.SpawnCrate(V(5, 3));

        // With boxes at (4,3) and (5,3) there is no free cell to land on, so the jump does
        // nothing.
        Press(KeyCode.D, KeyCode.E);
        Host.Run(0.5f);
        Assert.Equal(V(3, 3), control.PlayerCoor);
        // The box SpawnCrate put at (5,3) is found under the ID SpecialBox; once it is gone the
        // jump lands two cells right, exactly at x 5.
        MapStorage.Instance.Destroy(MapStorage.Instance.GetPrefAtCoor(V(5, 3), "SpecialBox"));
        Press(KeyCode.D, KeyCode.E);
        Host.Run(0.5f);
        Assert.Equal(V(5, 3), control.PlayerCoor);
        Assert.Equal(5f, control.transform.position.x, 3);
    }
}
