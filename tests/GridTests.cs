/*
 * Checks the map utility's grid queries and coordinate helpers and map storage's lookups, mostly
 * against the arena that StartMatch builds. The free-cell checks treat a coordinate with no entry
 * as blocked and an entry with no pieces as free. Power-ups block walking but not jumping. The
 * conversion and direction tests need no match and work on plain coordinates. The storage tests
 * show that clearing the list returned for a cell leaves the stored pieces in place. They also
 * show that Remove and Destroy unregister a piece, with the effect checked after a frame.
 */
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;
using static Direction;

public class GridTests : SceneTest
{
    static MapUtility Utility
    {
        get
        {
            return MapUtility.Instance;
        }
    }

    static MapStorage Storage
    {
        get
        {
            return MapStorage.Instance;
        }
    }

    [Fact]
    public void FreeChecksReadTheBuiltArena()
    {
        StartMatch();
        // (1,1) is an open spawn cell and (2,2) an inner pillar; from (1,1) the cell above is open
        // and the cell to the left is the outer wall.
        Assert.True(Utility.CheckIfFree(V(1, 1)));
        Assert.False(Utility.CheckIfFree(V(2, 2)));
        Assert.True(Utility.CheckFreeInDirection(V(1, 1), Top));
        Assert.False(Utility.CheckFreeInDirection(V(1, 1), Left));
        Assert.False(Utility.CheckForJump(V(0, 1)));
    }

    [Fact]
    public void NoEntryBlocksEmptyEntryIsFreePowerUpsDoNotBlockJumps()
    {
        StartMatch();
        // (-3,-3) has no map entry at all and counts as neither free nor jumpable.
        Assert.False(Utility.CheckIfFree(V(-3, -3)));
        Assert.False(Utility.CheckForJump(V(-3, -3)));
        // Destroying the floor at (9,2) leaves an entry with nothing in it, which reads as free,
        // including for direction None.
        Storage.Destroy(Storage.GetPrefAtCoor(V(9, 2), "Floor"));
        Assert.True(Utility.CheckIfFree(V(9, 2)));
        Assert.True(Utility.CheckFreeInDirection(V(9, 2), None));
        // The world position (1,0,2) lands on cell (1,2); the power-up there blocks walking but
        // allows a jump, and a crate on top blocks both.
        Utility.SpawnPowerUp(PowerUp.Flame, new Vector3(1, 0, 2));
        Assert.False(Utility.CheckIfFree(V(1, 2)));
        Assert.True(Utility.CheckForJump(V(1, 2)));
        Utility.SpawnCrate(V(1, 2));
        Assert.False(Utility.CheckForJump(V(1, 2)));
    }

    [Fact]
    public void ConversionFloorsAndDistancesAndMidpoints()
    {
        // Each axis is floored: x -0.3 becomes -1 and z 2.7 becomes 2, while world y is dropped.
        Assert.Equal(V(-1, 2), Utility.GetGridCoorByWorldPos(new Vector3(-0.3f, 0, 2.7f)));
        Assert.Equal(V(-2, 0), Utility.GetGridCoorByWorldPos(new Vector3(-2f, 0, 0.3f)));
        // GetGridWorldPos floors x and z the same way but keeps y, 5 here.
        Assert.Equal(new Vector3(-1, 5, 2), Utility.GetGridWorldPos(new Vector3(-0.3f, 5, 2.7f)));
        // Tile distance adds the axis gaps: |4-1| + |0-2| = 5.
        Assert.Equal(5, Utility.GetTileDistance(V(1, 2), V(4, 0)));
        // The cell midway between (0,0) and (2,0) is (1,0), and the 0.5 offsets on x and z give
        // its centre.
        Assert.Equal(new Vector3(1.5f, 0, 0.5f), Utility.GetWorlsPosBetweenTwoGridCoor(V(0, 0), V(2, 0)));
    }

    [Fact]
    public void DirectionsAndCurves()
    {
        // A diagonal step to (1,1) reports Right, so x is chosen over y, and no step gives None.
        Assert.Equal(Right, Utility.GetMovingDirection(V(0, 0), V(1, 1)));
        Assert.Equal(Bottom, Utility.GetMovingDirection(V(0, 0), V(0, -1)));
        Assert.Equal(None, Utility.GetMovingDirection(V(0, 0), V(0, 0)));
        // One step on both axes counts as a 90-degree curve, and two steps straight do not.
        Assert.True(Utility.CheckCurveIs90Degrees(V(0, 0), V(1, 1)));
        Assert.False(Utility.CheckCurveIs90Degrees(V(0, 0), V(2, 0)));
        Assert.True(Utility.CheckIs180DegreesCurve(V(1, 1), V(1, 0), Top));
        Assert.False(Utility.CheckIs180DegreesCurve(V(1, 1), V(1, 2), Top));
        // Going up and then right curves Right, going right and then up curves Left, and a
        // straight line gives None.
        Assert.Equal(Right, Utility.GetCurveDirection(V(0, 0), V(0, 1), V(1, 1)));
        Assert.Equal(Left, Utility.GetCurveDirection(V(0, 0), V(1, 0), V(1, 1)));
        Assert.Equal(None, Utility.GetCurveDirection(V(0, 0), V(0, 1), V(0, 2)));
        Assert.Equal(Bottom, Utility.GetDirectionRelativeToAnotherDirection(Top, Top));
        Assert.Equal(Top, Utility.GetDirectionRelativeToAnotherDirection(Top, Bottom));
        Assert.Equal(Left, Utility.GetDirectionRelativeToAnotherDirection(Left, Top));
        Assert.Equal(Left, Utility.GetDirectionRelativeToAnotherDirection(Bottom, Left));
        // Each direction maps to its opposite, and None stays None.
        Assert.Equal(new[] { Bottom, Top, Right, Left, None }, new[] { Top, Bottom, Left, Right, None }.Select(Utility.GetOppositeDirection));
    }

    [Fact]
    public void StorageFindsTheArenaPieces()
    {
        StartMatch();
        // Corner (0,0) holds a wall and no floor, so wall cells carry no floor under them.
        Assert.Equal("Wall", Storage.GetPrefAtCoor(V(0, 0), "Wall").ID);
        Assert.Null(Storage.GetPrefAtCoor(V(0, 0), "Floor"));
        Assert.True(Storage.TileExistsAtCoor(V(1, 1), "Spawn"));
        Assert.False(Storage.TileExistsAtCoor(V(1, 1), "Wall"));
        // (1,1) holds exactly a floor and then a spawn, in that order.
        Assert.Equal(new[] { "Floor", "Spawn" }, Storage.GetAllPrefsAtCoor(V(1, 1)).Select(pref => pref.ID));
        // 51 floors are the 63 inner cells (9 by 7) minus the 12 pillars at even x 2..8 and even y
        // 2..6.
        Assert.Equal(51, Storage.GetAllPrefsWithID("Floor").Count);
        Assert.Equal(4, Storage.GetAllPrefsWithComponent<SpawnPref>().Count);
        Assert.Equal("Floor", Storage.GetTile(new Vector3(1, 0, 1)).ID);

        // A Material registered under Prefabs, followed by a second Init, leaves the prefab count
        // unchanged.
        Host.RegisterAsset("Prefabs/Material", new Material("Material"));
        int prefabs = Storage.PrefabList.Count;
        Storage.Init<Pref>();
        Assert.Equal(prefabs, Storage.PrefabList.Count);
    }

    [Fact]
    public void UnknownCellWarnsAndRemovalsUnregister()
    {
        StartMatch();
        // A coordinate with no entry returns null and logs a warning naming the coordinates.
        Assert.Null(Storage.GetAllPrefsAtCoor(V(-3, -3)));
        Assert.Contains("Warning: NO TILE AT COOR (-3, -3)", Log.ToString());
        // Clearing the returned list does not touch the stored floor and spawn.
        Storage.GetAllPrefsAtCoor(V(1, 1)).Clear();
        Assert.Equal(2, Storage.GetAllPrefsAtCoor(V(1, 1)).Count);
        // Removing spawns clears them from both the ID lookup and their cells and keeps the floor.
        Storage.RemoveAllSpawnPrefs();
        Assert.Empty(Storage.GetAllPrefsWithID("Spawn"));
        Assert.True(Has(V(1, 1), "Floor") && !Has(V(1, 1), "Spawn"));
        var wall = Storage.GetPrefAtCoor(V(0, 0), "Wall");
        // Remove unregisters the wall from its cell and from the tile list, but the object still
        // exists.
        Storage.Remove(wall);
        Host.Frame();
        Assert.False(Has(V(0, 0), "Wall"));
        Assert.DoesNotContain(wall, Storage.MapTileList);
        Assert.True(wall != null);
        var crate = Storage.GetAllPrefsWithID("Crate")[0];
        // Destroy also destroys the object, which Unity's overloaded == then reports as null.
        Storage.Destroy(crate);
        Host.Frame();
        Assert.True(crate == null);
        Assert.DoesNotContain(crate, Storage.GetAllPrefsWithID("Crate"));
    }
}
