/*
 * Keeps the placed map objects of a level in two collections: MapTileList, a flat list in
 * placement order, and MapDictionary, which groups objects by grid coordinate. Remove takes an
 * object out of both, while AddPref appends to the list alone, so list scans and coordinate
 * lookups can see different sets. Destroy, RandomizeCrates and RemoveAllSpawnPrefs unregister
 * objects and also destroy them in the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using QuadaTix.Framework;
using QuadaTixInternal.Framework;

public class MapStorage : BaseStorage<MapStorage>
{
    public List<Pref> MapTileList { get; protected set; }
    public Dictionary<Vector2i, List<Pref>> MapDictionary = new Dictionary<Vector2i, List<Pref>>();

    public MapStorage()
    {
        MapTileList = new List<Pref>();
        Init<Pref>();
    }

    public Tile GetTile(Vector3 pos)
    {
        return Singleton<TileManagement>.Instance.Get(pos);
    }

    public bool TileExistsAtCoor(Vector2i coor, string ID)
    {
        foreach (var tile in MapTileList)
        {
            if (tile.ID == ID && tile.Position == coor)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Indexes MapDictionary directly, so a coordinate with no entry throws KeyNotFoundException;
    /// null is returned only when the coordinate exists but holds no pref with that ID.
    /// </summary>
    public Pref GetPrefAtCoor(Vector2i coor, string ID)
    {
        foreach (var pref in MapDictionary[coor])
        {
            if (pref.ID == ID)
            {
                return pref;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a copy of the coordinate's list, so callers can remove prefs while iterating it.
    /// </summary>
    public List<Pref> GetAllPrefsAtCoor(Vector2i coor)
    {
        if (!MapDictionary.ContainsKey(coor))
        {
            Debug.LogWarning("NO TILE AT COOR " + coor);
            return null;
        }
        List<Pref> prefs = new List<Pref>();
        prefs.AddRange(MapDictionary[coor]);
        return prefs;
    }

    public Transform[] GetMapTileListAsArray()
    {
        Transform[] array = new Transform[MapTileList.Count];

        for (int i = 0; i < MapTileList.Count; i++)
        {
            array[i] = MapTileList[i].transform;
        }
        return array;
    }

    /// <summary>
    /// Throws if pref.Position has no MapDictionary entry; a pref absent from MapTileList is simply
    /// not removed from it.
    /// </summary>
    public void Remove(Pref pref)
    {
        MapDictionary[pref.Position].Remove(pref);
        MapTileList.Remove(pref);

    }

    /// <summary>
    /// Objects carrying BoxPhysicsTest are passed to its BlowUp instead of being destroyed here.
    /// </summary>
    public void Destroy(Pref pref)
    {
        Remove(pref);
        if(pref.GetComponent<BoxPhysicsTest>() != null)
        {
            pref.GetComponent<BoxPhysicsTest>().BlowUp();
        }
        else
        {
            GameObject.Destroy(pref.gameObject);
        }
    }

    public void AddPref(Pref pref)
    {
        MapTileList.Add(pref);
    }

    public void RandomizeCrates()
    {
        // Iterates a copy because Remove shrinks MapTileList, which would break enumeration of the
        // list itself.
        List<Pref> allMapPrefs = new List<Pref>();
        allMapPrefs.AddRange(MapTileList);

        foreach (var mapPref in allMapPrefs)
        {
            if (mapPref.TerrainType == TerrainType.Destroyable)
            {
                // The integer Random.Range excludes its upper bound, so the roll is 0 to 100, and
                // 31 of those 101 values (about 30.7%) remove the crate.
                if (Random.Range(0, 101) <= 30)
                {
                    GameObject.Destroy(mapPref.gameObject);
                    Singleton<MapStorage>.Instance.Remove(mapPref);
                }
            }
        }
    }

    public void RemoveAllSpawnPrefs()
    {
        List<Pref> spawnPrefs = GetAllPrefsWithComponent<SpawnPref>();
        foreach (var spawnPref in spawnPrefs)
        {
            Singleton<MapStorage>.Instance.Remove(spawnPref);
            GameObject.Destroy(spawnPref.gameObject);
        }
    }

    public List<Pref> GetAllPrefsWithComponent<T>()
    {
        List<Pref> prefs = new List<Pref>();
        foreach (var pref in MapTileList)
        {
            if (pref.GetComponent<T>() != null)
            {
                prefs.Add(pref);
            }
        }
        return prefs;
    }

    public List<Pref> GetAllPrefsWithID(string ID)
    {
        List<Pref> prefs = new List<Pref>();
        foreach (var pref in MapTileList)
        {
            if (pref.ID == ID)
            {
                prefs.Add(pref);
            }
        }
        return prefs;
    }
}
