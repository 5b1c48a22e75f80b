/*
 * Checks how maps are built from XML layouts and how the drop-in animation holds back the round
 * and the players. The arena test walks the 11 by 9 grid to confirm walls and floors, then checks
 * spawn facings, the camera pose and the crate count. Other tests write small XML files into the
 * build's Resources maps folder or the persistent maps folder, build from them, and delete them in
 * finally blocks. The last two tests show the animator keeping tiles raised until it stops, with
 * no round start and no player movement meanwhile.
 */
using System.IO;
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class MapTests : SceneTest
{
    [Fact]
    public void StartBuildsEveryTileMovesCameraSetsSpawnDirectionsAndClearsSomeCrates()
    {
        StartMatch();

        for (int x = 0; x <= 10; x++)
        {
            for (int y = 0; y <= 8; y++)
            {
                // Ring cells lie on x 0 or 10 or y 0 or 8; pillars sit where both coordinates are
                // even.
                bool ring = x == 0 || y == 0 || x == 10 || y == 8, pillar = x % 2 == 0 && y % 2 == 0;
                Assert.Equal(ring || pillar, Has(V(x, y), "Wall"));
                Assert.Equal(!ring && !pillar, Has(V(x, y), "Floor"));
            }
        }
        // ToDictionary throws on a repeated key, so this also shows that the spawns sit on
        // distinct cells.
        var spawns = MapStorage.Instance.GetAllPrefsWithComponent<SpawnPref>().ToDictionary(spawn => spawn.Position, spawn => spawn.GetComponent<SpawnPref>().Direction);
        Assert.Equal(Direction.Right, spawns[V(1, 7)]);
        Assert.Equal(Direction.Left, spawns[V(9, 1)]);
        Assert.Equal(4, spawns.Count);
        // The camera sits above the grid centre (5.5, 4.5) at height 10, and the rotation is 90
        // degrees about x, looking straight down.
        Assert.Equal(new Vector3(5.5f, 10, 4.5f), Camera.main.transform.position);
        Assert.Equal(new Quaternion(0.7071068f, 0, 0, 0.7071068f), Camera.main.transform.rotation);
        int crates = MapStorage.Instance.GetAllPrefsWithID("Crate").Count;
        // Crate placement is random, so only a range is checked; the sum shows that the same
        // crates are found cell by cell as by ID.
        Assert.InRange(crates, 17, 31);
        Assert.Equal(crates, MapStorage.Instance.MapDictionary.Values.Sum(prefs => prefs.Count(pref => pref.ID == "Crate")));
    }

    [Fact]
    public void EmptyOrShortMapNameWarnsAndBuildsNothing()
    {
        // An empty name and a two-letter name each log a warning and build nothing.
        Map.Instance.ResetMap();
        Map.Instance.BuildMap("");
        Map.Instance.BuildMap("Ar");

        Assert.Contains("Warning: No Map Name set", Log.ToString());
        Assert.Contains("Warning: Map name 'Ar' defect", Log.ToString());
        Assert.Empty(MapStorage.Instance.MapTileList);
    }

    [Fact]
    public void UnknownIdWarnsWhileTheRestLoads()
    {
        // Written under the build output's Resources/Maps, where BuildMap("Test") reads it.
        string file = Path.Combine(System.AppContext.BaseDirectory, "Resources/Maps/Test.xml");
        // Tiles sit at x 1, 2 and 3 on z 1, and Position z becomes grid y.
        string tile = "<Tile><ID>{0}</ID><Position><x>{1}</x><z>1</z></Position></Tile>";
        File.WriteAllText(file, "<TileCollection><Tiles>" + string.Format(tile, "Floor", 1) + string.Format(tile, "Ghost", 2) + string.Format(tile, "Wall", 3) + "</Tiles></TileCollection>");
        try
        {
            Map.Instance.ResetMap();
            Map.Instance.BuildMap("Test");
            Assert.Contains("Warning: Object Ghost not found", Log.ToString());
            // Ghost is skipped with a warning, while Floor and Wall still load.
            Assert.Equal(2, MapStorage.Instance.MapTileList.Count);
            Assert.True(Has(V(1, 1), "Floor") && Has(V(3, 1), "Wall"));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void SavedMapFileTakesTheResourcesPlaceUnlessDebug()
    {
        // A file with the arena's name under the persistent maps folder is built instead of the
        // built-in arena.
        string file = Application.persistentDataPath + "/maps/Arena.xml";
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "<TileCollection><Tiles><Tile><ID>Wall</ID><Position><x>2</x><z>1</z></Position></Tile></Tiles></TileCollection>");
        try
        {
            Map.Instance.ResetMap();
            Map.Instance.BuildMap("Arena");
            Assert.Single(MapStorage.Instance.MapTileList);
            Assert.True(Has(V(2, 1), "Wall"));

            // With Debug on, the same name loads the built-in arena again, with its corner wall
            // and the spawn at (9,7).
            GameConfig.Instance.Debug = true;
            Map.Instance.BuildMap("Arena");
            Assert.True(Has(V(10, 8), "Wall") && Has(V(9, 7), "Spawn"));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void DropInLandsEveryTileBeforeRoundOneStarts()
    {
        // After 0.3 s of the drop-in, every tile is still above ground and no round has started.
        ArenaScene.StartButton.onClick.Invoke();
        Host.Run(0.3f);

        var tiles = MapStorage.Instance.GetMapTileListAsArray();
        Assert.True(Map.Instance.MapAnimator.IsAnimating);
        Assert.All(tiles, tile => Assert.True(tile.position.y > 0));
        Assert.DoesNotContain("Round started", Log.ToString());
        Host.Run(1f);
        Assert.False(Map.Instance.MapAnimator.IsAnimating);
        Assert.All(tiles, tile => Assert.Equal(0f, tile.position.y));
        Assert.Contains("Round started 1", Log.ToString());

        // Animate's second argument is the height the tiles end at, 0.5 here.
        Map.Instance.MapAnimator.Animate(MapStorage.Instance.GetMapTileListAsArray(), 0.5f);
        Host.Run(1f);
        Assert.False(Map.Instance.MapAnimator.IsAnimating);
        Assert.All(tiles, tile => Assert.Equal(0.5f, tile.position.y));
    }

    [Fact]
    public void AnimationHoldsPlayersUntilItEnds()
    {
        StartMatch();
        var control = Player(0).PlayerControl;
        Clear(V(4, 3));
        Put(0, 3, 3);
        // Animating to height 0 holds players: D for 0.3 s moves nothing until the animation ends
        // within the next second.
        Map.Instance.MapAnimator.Animate(MapStorage.Instance.GetMapTileListAsArray(), 0f);

        Hold(0.3f, KeyCode.D);
        Assert.Equal(V(3, 3), control.PlayerCoor);
        Host.Run(1f);
        Hold(0.3f, KeyCode.D);
        Assert.Equal(V(4, 3), control.PlayerCoor);
    }
}
