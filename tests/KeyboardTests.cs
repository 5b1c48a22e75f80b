using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class KeyboardTests : PlayTest
{
    [Fact]
    public void KeysMovePlaceBombAndFireSpecial()
    {
        StartMatch();
        var pc = Player(0).PlayerControl;
        Put(0, 3, 3);
        Clear(V(4, 3));

        Hold(0.3f, KeyCode.D);
        Assert.Equal(V(4, 3), pc.PlayerCoor);
        Press(KeyCode.Space);
        Assert.True(Has(V(4, 3), "Bomb"));
        Press(KeyCode.LeftControl);
        Assert.True(pc.transform.Find("Shield").gameObject.activeSelf);
    }

    [Fact]
    public void WallsCratesAndBombsBlockMovement()
    {
        StartMatch();
        var pc = Player(0).PlayerControl;
        Clear(V(3, 3), V(3, 4), V(3, 5));
        Put(0, 3, 4);
        MapUtility.Instance.SpawnCrate(V(3, 5));
        MapUtility.Instance.SpawnBomb(V(3, 3), Player(1), 0);

        foreach (var key in new[] { KeyCode.W, KeyCode.A, KeyCode.D, KeyCode.S })
        {
            Hold(0.5f, key);
            Assert.Equal(V(3, 4), pc.PlayerCoor);
        }
    }

    [Fact]
    public void SpaceNeverStacksOrExceedsBombsAndOwnerGetsBombBack()
    {
        StartMatch();
        var pc = Player(0).PlayerControl;
        Player(0).Bombs = 2;
        Clear(Row(3));
        Put(0, 3, 3);

        Press(KeyCode.Space);
        Press(KeyCode.Space);
        Assert.Single(MapStorage.Instance.GetAllPrefsWithID("Bomb"));
        Put(0, 5, 3);
        Press(KeyCode.Space);
        Put(0, 7, 3);
        Press(KeyCode.Space);
        Assert.Equal(2, MapStorage.Instance.GetAllPrefsWithID("Bomb").Count);
        Host.Run(2.1f);
        Assert.Equal(0, pc.CurrentBombs);
        Press(KeyCode.Space);
        Assert.True(Has(V(7, 3), "Bomb"));
    }

    [Fact]
    public void EJumpsOverOneBlockedCellOnlyOntoAFreeOne()
    {
        StartMatch();
        var pc = Player(0).PlayerControl;
        Clear(V(3, 3), V(4, 3), V(5, 3));
        Put(0, 3, 3);
        MapUtility.Instance.SpawnCrate(V(4, 3));
        MapUtility.Instance.SpawnCrate(V(5, 3));

        Press(KeyCode.D, KeyCode.E);
        Host.Run(0.5f);
        Assert.Equal(V(3, 3), pc.PlayerCoor);
        MapStorage.Instance.Destroy(MapStorage.Instance.GetPrefAtCoor(V(5, 3), "SpecialBox"));
        Press(KeyCode.D, KeyCode.E);
        Host.Run(0.5f);
        Assert.Equal(V(5, 3), pc.PlayerCoor);
        Assert.Equal(5f, pc.transform.position.x, 3);
    }

    [Fact]
    public void RBuildsCrateOnlyOnFacedFreeCell()
    {
        StartMatch();
        Clear(V(3, 4), V(3, 5));
        Put(0, 3, 4);

        Press(KeyCode.W);
        Press(KeyCode.R);
        Assert.True(Has(V(3, 5), "SpecialBox"));
        Press(KeyCode.A);
        Press(KeyCode.R);
        Assert.Single(MapStorage.Instance.GetAllPrefsWithID("SpecialBox"));
    }
}

public abstract class PlayTest : SceneTest
{
    protected static Vector2i[] Row(int y)
    {
        return Enumerable.Range(1, 9).Select(x => V(x, y)).ToArray();
    }

    protected static void Clear(params Vector2i[] cells)
    {
        foreach (var p in cells.SelectMany(c => MapStorage.Instance.GetAllPrefsAtCoor(c)).Where(p => p.ID != "Floor" && p.ID != "Spawn"))
        {
            MapStorage.Instance.Destroy(p);
        }
    }

    protected static void Crate(Vector2i c)
    {
        MapStorage.Instance.AddPref(MapUtility.Instance.Instantiate("Crate", c.ToVector3XZ(), MapUtility.Instance.WorldContainer).GetComponent<Pref>());
    }
}
