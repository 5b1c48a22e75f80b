/*
 * Holds the scene containers and owns one MapAnimator and one MapLoader, which are created in
 * Start. ResetMap points MapUtility at this scene's containers and clears the map. BuildMap loads
 * the named map with tiles raised to the spawn height, hands them to the animator to drop to 0,
 * and then randomizes crates. GetSpawnPositions collects the positions of the loaded spawn prefs,
 * shuffled when asked.
 */
using UnityEngine;
using System.Collections.Generic;
using QuadaTix.Framework;

public class Map : MonoSingleton<Map>
{
    [SerializeField]
    private Transform WorldContainer;
    [SerializeField]
    private Transform UnitContainer;

    public Transform MovementGrid;
    
    [SerializeField]
    private string _sceneName = string.Empty;

    public MapAnimator MapAnimator { get; private set; }
    public MapLoader MapLoader { get; private set; }
    
    private void Start()
    {
        MapAnimator = new MapAnimator();
        MapLoader = new MapLoader();
    }

    public void ResetMap()
    {
        MapUtility.Instance.WorldContainer = this.WorldContainer;
        // The item container is looked up by the object name "Items" on every reset.
        MapUtility.Instance.ItemContainer = GameObject.Find("Items").transform;
        MapUtility.Instance.ClearMap();
    }

    public List<Vector2i> GetSpawnPositions(bool random)
    {
        List<Vector2i> positions = new List<Vector2i>();

        var prefList = MapStorage.Instance.GetAllPrefsWithComponent<SpawnPref>();

        foreach (var pref in prefList)
        {
            positions.Add(pref.Position);
        }

        if (random)
        {
            // Fisher–Yates shuffle: index i swaps with a random index in [i, Count), because the
            // int Range upper bound is exclusive.
            for (int i = 0; i < positions.Count; i++)
            {
                Vector2i temp = positions[i];
                int randomIndex = Random.Range(i, positions.Count);
                positions[i] = positions[randomIndex];
                positions[randomIndex] = temp;
            }
        }
        return positions;
    }

    public void BuildMap(string mapName)
    {
        // An empty name only logs a warning, so nothing is loaded or animated.
        if (mapName == string.Empty)
        {
            Debug.LogWarning("No Map Name set :'(");
            return;
        }
        // Tiles are placed at Config.SpawnHeight and wait there; MapAnimator then drops each to
        // height 0 after its random delay.
        MapLoader.SpawnHeight = Config.Instance.SpawnHeight;
        MapLoader.LoadMap(mapName);
        var objList = MapStorage.Instance.GetMapTileListAsArray();
        MapAnimator.Animate(objList, 0f);

        MapStorage.Instance.RandomizeCrates();
    }

}
