using System.Collections.Generic;
using QuadaTix.Framework;
using UnityEngine;

/// <summary>
/// A placed map piece. SetPosition keeps its entry in MapStorage.MapDictionary under its coordinate.
/// </summary>
public class Pref : BasePref
{
    public TerrainType TerrainType;
    public bool SpawnPowerUps;

    public Vector2i Position { get; private set; }

    public void SetPosition(Vector3 position)
    {
        SetPosition(MapUtility.Instance.GetGridCoorByWorldPos(position));
    }

    public void SetPosition(Vector2i position)
    {
        Dictionary<Vector2i, List<Pref>> map = MapStorage.Instance.MapDictionary;
        List<Pref> prefs;

        if (map.TryGetValue(Position, out prefs))
        {
            prefs.Remove(this);
        }
        if (!map.TryGetValue(position, out prefs))
        {
            prefs = new List<Pref>();
            map.Add(position, prefs);
        }
        prefs.Add(this);
        Position = position;
    }

    private void OnDestroy()
    {
        // A bomb's Update can register it again after ExplodeNow removed it in the same frame.
        List<Pref> prefs;
        if (MapStorage.Instance.MapDictionary.TryGetValue(Position, out prefs))
        {
            prefs.Remove(this);
        }
    }
}
