/*
 * Tests the special actions on a freshly loaded arena, each after a match has started. Every test
 * triggers a special from the keyboard or a gamepad and reads the result back from player state,
 * map pieces and the active flags of named player children. "Action0" and "Action1" show whether a
 * special slot is filled: a special that takes effect hides its slot, and the slot comes back
 * after its cooldown.
 */
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class SpecialTests : SceneTest
{
    [Fact]
    public void ShieldSpecialBlocksDamageAndStunThenCoolsDown()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        // Player 0's special is started with LeftControl. The explosion on player 0's own cell and
        // the stun that follow must both be absorbed while the shield is up.
        Press(KeyCode.LeftControl);
        Assert.False(Shown(0, "Action0"));
        Assert.True(Shown(0, "Shield"));
        MapUtility.Instance.SpawnExplosion(control.PlayerCoor.ToVector3XZ(), Player(1));
        control.StunPlayer();
        Host.Run(0.2f);
        Assert.Equal(1, Player(0).Lives);
        Assert.False(Shown(0, "Stunned"));

        // After 3.1 seconds in all, the shield is gone, so the same stun now shows "Stunned".
        Host.Run(2.9f);
        Assert.False(Shown(0, "Shield"));
        control.StunPlayer();
        Assert.True(Shown(0, "Stunned"));
        Assert.False(Shown(0, "Action0"));
        Host.Run(5f);
        Assert.True(Shown(0, "Action0"));
    }

    [Fact]
    public void RemoteSpecialSetsOffRedBombsTogetherElseGivesSlotBack()
    {
        StartMatch();
        Press(KeyCode.LeftAlt);
        Assert.True(Shown(0, "Action1"));
        // Two bombs are allowed, so player 0 can leave one on its spawn cell and a second at (3,
        // 7) before stepping away to (5, 4).
        Player(0).Remote = true;
        Player(0).Bombs = 2;
        Press(KeyCode.Space);
        Put(0, 3, 7);
        Press(KeyCode.Space);
        Put(0, 5, 4);
        var bombs = MapStorage.Instance.GetAllPrefsWithID("Bomb");
        Assert.Equal(2, bombs.Count);
        Assert.All(bombs, bomb =>
        {
            var model = bomb.transform.Find("Model");
            Assert.Equal(Color.red, model.GetChild(0).GetComponent<Renderer>().material.color);
            Assert.True(model.GetChild(1).gameObject.activeSelf);
        });

        // A second LeftAlt sets off both red bombs at once. The explosions at (1, 7) and (3, 7)
        // show that the first bomb lay at (1, 7).
        Press(KeyCode.LeftAlt);
        Assert.Empty(MapStorage.Instance.GetAllPrefsWithID("Bomb"));
        Assert.True(Has(V(1, 7), "Explosion") && Has(V(3, 7), "Explosion"));
        Assert.False(Shown(0, "Action1"));
        // The bomb dropped after the remote has been used has its first model child shown.
        Press(KeyCode.Space);
        Assert.True(MapStorage.Instance.GetPrefAtCoor(V(5, 4), "Bomb").transform.Find("Model").GetChild(0).gameObject.activeSelf);
        Put(0, 5, 2);
        Host.Run(5f);
        Assert.True(Shown(0, "Action1"));
    }

    [Fact]
    public void JumpSpecialLeapsOverBlockedCellElseGivesSlotBack()
    {
        StartMatch();
        Pad(1, 0, 1, "B");
        Assert.True(Shown(1, "Action1"));
        MapUtility.Instance.SpawnCrate(V(9, 2));
        // The crate sits on the cell ahead, and the jump lands one cell past it at (9, 3). The
        // transform only reaches that cell after a further half second.
        Pad(1, 0, 1, "B");
        Assert.Equal(V(9, 3), Player(1).PlayerControl.PlayerCoor);
        Assert.False(Shown(1, "Action1"));
        Host.Run(0.5f);
        Assert.Equal(new Vector3(9, 0, 3), Player(1).PlayerControl.transform.position);
        Host.Run(2f);
        Assert.True(Shown(1, "Action1"));
    }

    [Fact]
    public void BoxingStunsPlayersOnOwnAndFacedCellElseGivesSlotBack()
    {
        StartMatch();
        Pad(1, 0, 1);
        Pad(1, 0, 0, "X");
        Assert.True(Shown(1, "Action0"));
        // Player 1 faces up from (9, 1). Player 3 stands on that same cell and player 2 on the
        // faced cell. Player 0 at (9, 3) is out of reach, and only this player must stay
        // unstunned.
        Put(2, 9, 2);
        Put(3, 9, 1);
        Put(0, 9, 3);
        Pad(1, 0, 0, "X");

        Assert.True(Shown(2, "Stunned") && Shown(3, "Stunned"));
        Assert.False(Shown(0, "Stunned"));
        Assert.False(Shown(1, "Action0"));
    }

    [Fact]
    public void JoystickBombFollowsStickWhilePlayerStands()
    {
        StartMatch();
        var control = Player(2).PlayerControl;
        Pad(2, 0, 0, "X");
        Assert.True(Has(V(1, 1), "Bomb"));
        Assert.False(Shown(2, "Action0"));
        // The stick stays held for half a second. The bomb moves one cell right while the player's
        // transform stays at (1, 1).
        Stick(2, 1, 0);
        Host.Run(0.5f);

        Assert.True(Has(V(2, 1), "Bomb"));
        Assert.Equal(new Vector3(1, 0, 1), control.transform.position);
    }

    [Fact]
    public void BuildCrateSpecialBuildsOnFacedFreeCellElseGivesSlotBack()
    {
        StartMatch();
        // Facing left and pressing B leaves Action1 shown. Facing up then builds the box on (1,
        // 2).
        Pad(2, -1, 0);
        Pad(2, 0, 0, "B");
        Assert.True(Shown(2, "Action1"));
        Pad(2, 0, 1);
        Pad(2, 0, 0, "B");

        Assert.True(Has(V(1, 2), "SpecialBox"));
        Assert.False(Shown(2, "Action1"));
    }

    [Fact]
    public void FootballSpecialStopsKickedBombElseGivesSlotBack()
    {
        StartMatch();
        Player(3).Football = true;
        Put(1, 5, 4);
        Pad(3, 0, 0, "X");
        Assert.True(Shown(3, "Action0"));
        // The bomb has a 10-second time value, so it cannot go off during the test.
        var bomb = MapUtility.Instance.SpawnBomb(V(9, 6), Player(0), 10f);
        Pad(3, 0, -1);
        Host.Run(0.2f);
        Pad(3, 0, 0, "X");
        Host.Run(1.5f);

        // The bomb must come to rest between z 3 and 5 on a whole-number z, that is, on a cell
        // rather than between two cells.
        float z = bomb.transform.position.z;
        Assert.InRange(z, 3f, 5f);
        Assert.Equal(System.MathF.Round(z), z);
        Assert.False(Shown(3, "Action0"));
    }
}
