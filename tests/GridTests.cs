using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;
using static Direction;

public class GridTests : SceneTest
{
    static MapUtility U => MapUtility.Instance;
    static MapStorage S => MapStorage.Instance;

    [Fact]
    public void FreeChecksReadTheBuiltArena()
    {
        StartMatch();
        Assert.True(U.CheckIfFree(V(1, 1)));
        Assert.False(U.CheckIfFree(V(2, 2)));
        Assert.True(U.CheckFreeInDirection(V(1, 1), Top));
        Assert.False(U.CheckFreeInDirection(V(1, 1), Left));
        Assert.False(U.CheckForJump(V(0, 1)));
    }

    [Fact]
    public void NoEntryBlocksEmptyEntryIsFreePowerUpsDoNotBlockJumps()
    {
        StartMatch();
        Assert.False(U.CheckIfFree(V(-3, -3)));
        Assert.False(U.CheckForJump(V(-3, -3)));
        S.Destroy(S.GetPrefAtCoor(V(9, 2), "Floor"));
        Assert.True(U.CheckIfFree(V(9, 2)));
        Assert.True(U.CheckFreeInDirection(V(9, 2), None));
        U.SpawnPowerUp(PowerUp.Flame, new Vector3(1, 0, 2));
        Assert.False(U.CheckIfFree(V(1, 2)));
        Assert.True(U.CheckForJump(V(1, 2)));
        U.SpawnCrate(V(1, 2));
        Assert.False(U.CheckForJump(V(1, 2)));
    }

    [Fact]
    public void ConversionFloorsAndDistancesAndMidpoints()
    {
        Assert.Equal(V(-1, 2), U.GetGridCoorByWorldPos(new Vector3(-0.3f, 0, 2.7f)));
        Assert.Equal(V(-2, 0), U.GetGridCoorByWorldPos(new Vector3(-2f, 0, 0.3f)));
        Assert.Equal(new Vector3(-1, 5, 2), U.GetGridWorldPos(new Vector3(-0.3f, 5, 2.7f)));
        Assert.Equal(5, U.GetTileDistance(V(1, 2), V(4, 0)));
        Assert.Equal(new Vector3(1.5f, 0, 0.5f), U.GetWorlsPosBetweenTwoGridCoor(V(0, 0), V(2, 0)));
    }

    [Fact]
    public void DirectionsAndCurves()
    {
        Assert.Equal(Right, U.GetMovingDirection(V(0, 0), V(1, 1)));
        Assert.Equal(Bottom, U.GetMovingDirection(V(0, 0), V(0, -1)));
        Assert.Equal(None, U.GetMovingDirection(V(0, 0), V(0, 0)));
        Assert.True(U.CheckCurveIs90Degrees(V(0, 0), V(1, 1)));
        Assert.False(U.CheckCurveIs90Degrees(V(0, 0), V(2, 0)));
        Assert.True(U.CheckIs180DegreesCurve(V(1, 1), V(1, 0), Top));
        Assert.False(U.CheckIs180DegreesCurve(V(1, 1), V(1, 2), Top));
        Assert.Equal(Right, U.GetCurveDirection(V(0, 0), V(0, 1), V(1, 1)));
        Assert.Equal(Left, U.GetCurveDirection(V(0, 0), V(1, 0), V(1, 1)));
        Assert.Equal(None, U.GetCurveDirection(V(0, 0), V(0, 1), V(0, 2)));
        Assert.Equal(Bottom, U.GetDirectionRelativeToAnotherDirection(Top, Top));
        Assert.Equal(Top, U.GetDirectionRelativeToAnotherDirection(Top, Bottom));
        Assert.Equal(Left, U.GetDirectionRelativeToAnotherDirection(Left, Top));
        Assert.Equal(Left, U.GetDirectionRelativeToAnotherDirection(Bottom, Left));
        Assert.Equal(new[] { Bottom, Top, Right, Left, None }, new[] { Top, Bottom, Left, Right, None }.Select(U.GetOppositeDirection));
    }

    [Fact]
    public void StorageFindsTheArenaPieces()
    {
        StartMatch();
        Assert.Equal("Wall", S.GetPrefAtCoor(V(0, 0), "Wall").ID);
        Assert.Null(S.GetPrefAtCoor(V(0, 0), "Floor"));
        Assert.True(S.TileExistsAtCoor(V(1, 1), "Spawn"));
        Assert.False(S.TileExistsAtCoor(V(1, 1), "Wall"));
        Assert.Equal(new[] { "Floor", "Spawn" }, S.GetAllPrefsAtCoor(V(1, 1)).Select(p => p.ID));
        Assert.Equal(51, S.GetAllPrefsWithID("Floor").Count);
        Assert.Equal(4, S.GetAllPrefsWithComponent<SpawnPref>().Count);
        Assert.Equal("Floor", S.GetTile(new Vector3(1, 0, 1)).ID);
    }

    [Fact]
    public void UnknownCellWarnsAndRemovalsUnregister()
    {
        StartMatch();
        Assert.Null(S.GetAllPrefsAtCoor(V(-3, -3)));
        Assert.Contains("Warning: NO TILE AT COOR (-3, -3)", Log.ToString());
        S.GetAllPrefsAtCoor(V(1, 1)).Clear();
        Assert.Equal(2, S.GetAllPrefsAtCoor(V(1, 1)).Count);
        S.RemoveAllSpawnPrefs();
        Assert.Empty(S.GetAllPrefsWithID("Spawn"));
        Assert.True(Has(V(1, 1), "Floor") && !Has(V(1, 1), "Spawn"));
        var wall = S.GetPrefAtCoor(V(0, 0), "Wall");
        S.Remove(wall);
        Assert.False(S.TileExistsAtCoor(V(0, 0), "Wall") || Has(V(0, 0), "Wall"));
        Assert.True(wall != null);
        var crate = S.GetAllPrefsWithID("Crate")[0];
        S.Destroy(crate);
        Host.Frame();
        Assert.True(crate == null);
        Assert.DoesNotContain(crate, S.GetAllPrefsWithID("Crate"));
    }
}
