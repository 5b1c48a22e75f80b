/*
 * Connects grid coordinates with world positions, spawns map objects under two scene containers
 * and registers them with MapStorage, and answers occupancy and movement questions about cells.
 * Integer coordinates map to the X and Z axes; going from world to grid floors the values, and
 * going back to cell centers adds playerFix. The spawners clone a prefab, set its Pref position,
 * parent it and append the Pref with AddPref. Occupancy checks read MapStorage, some through
 * MapDictionary by coordinate and some by scanning MapTileList, and several direction helpers do
 * arithmetic on numeric Direction values.
 */
using UnityEngine;
using System.Collections.Generic;

using QuadaTix.Framework;
using System;

public class MapUtility : MonoSingleton<MapUtility>
{
    public int LevelIndex { get; set; }
    public int PointItemValues { get; set; }

    public Transform WorldContainer;
    public Transform ItemContainer;

    Vector2i startCoor;
    Direction startDirection;

    public Vector3 BasePos = Vector3.zero;
    public Vector2 tileSize = new Vector2(8, 10);
    /// <summary>
    /// Offset added by GetWorldPosByGridCoor; 0.5 on both axes lands in the middle of a unit cell.
    /// </summary>
    public Vector2 playerFix = new Vector2(0.5f, 0.5f);

    void Start()
    {
    }

    /// <summary>
    /// Destroying children while enumerating a container works because Object.Destroy is deferred
    /// to the end of the frame. Both MapStorage collections are cleared so no lookup returns
    /// objects that are about to vanish.
    /// </summary>
    public void ClearMap()
    {
        //Destroy every Gameobject except the container itself
        foreach (Transform child in WorldContainer)
        {
            if (child.name != WorldContainer.name)
                Destroy(child.gameObject);
        }
        foreach (Transform child in ItemContainer)
        {
            if (child.name != ItemContainer.name)
                Destroy(child.gameObject);
        }
        Singleton<MapStorage>.Instance.MapTileList.Clear();
        Singleton<MapStorage>.Instance.MapDictionary.Clear();
    }

    public Tile GetTile(Vector3 coor)
    {
        return Singleton<TileManagement>.Instance.Get(coor);
    }
   
    public Pref GetMapTile(Tile tile)
    {
        return GetMapTile(tile.ID);
    }

    public GameObject GetMapTileAsGameObject(Tile tile)
    {
        Pref tileAsGameObject = GetMapTile(tile.ID);
        return tileAsGameObject != null ? tileAsGameObject.gameObject : null;
    }

    /// <summary>
    /// Searches the prefab templates in MapStorage.PrefabList, not placed objects, and returns the
    /// first match cast to Pref, or null.
    /// </summary>
    public Pref GetMapTile(string id)
    {
        foreach (var prefab in Singleton<MapStorage>.Instance.PrefabList)
        {
            if (prefab.ID == id)
            {
                return (Pref)prefab;
            }
        }
        return null;
    }

    public void SpawnPowerUp(PowerUp type, Vector3 position)
    {
        GameObject powerUp = this.Instantiate("PowerUp", position);
        powerUp.GetComponent<PowerUpPref>().PowerUpType = type;
        powerUp.transform.SetParent(ItemContainer);
        powerUp.GetComponent<Pref>().SetPosition(position);
        Singleton<MapStorage>.Instance.AddPref(powerUp.GetComponent<Pref>());
    }

    public void SpawnExplosion(Vector3 position, PlayerModel player)
    {
        GameObject explosion = this.Instantiate("Explosion", position);
        explosion.GetComponent<Pref>().SetPosition(position);
        explosion.GetComponent<Explosion>().Player = player;
        Singleton<MapStorage>.Instance.AddPref(explosion.GetComponent<Pref>());
        explosion.transform.SetParent(ItemContainer);
    }

    public Bomb SpawnBomb(Vector2i pos, PlayerModel playerModel, float bombTimer)
    {
        // Produces (x, 0, y) without playerFix, so the bomb sits at the cell's minimum X/Z corner
        // rather than its center.
        Vector3 gridWorldPos = MonoSingleton<MapUtility>.Instance.GetGridWorldPos(pos);
        GameObject bomb = Instantiate(MonoSingleton<Config>.Instance.bombPrefab, gridWorldPos, Quaternion.identity);
        bomb.GetComponent<Bomb>().playerControl = playerModel.PlayerControl;
        bomb.GetComponent<Bomb>().Coor = pos;
        bomb.GetComponent<Bomb>().StartTimer(playerModel.Range, bombTimer);
        bomb.transform.SetParent(ItemContainer);
        bomb.GetComponent<Pref>().SetPosition(gridWorldPos);
        Singleton<MapStorage>.Instance.AddPref(bomb.GetComponent<Pref>());

        return bomb.GetComponent<Bomb>();
    }

    public void SpawnCrate(Vector2i pos)
    {
        Vector3 gridWorldPos = MonoSingleton<MapUtility>.Instance.GetGridWorldPos(pos);
        // Spawns at pos.ToVector3XZ() but records gridWorldPos through SetPosition; both come from
        // the same coordinate.
        GameObject crate = Instantiate("SpecialBox", pos.ToVector3XZ());
        crate.transform.SetParent(ItemContainer);
        crate.GetComponent<Pref>().SetPosition(gridWorldPos);
        Singleton<MapStorage>.Instance.AddPref(crate.GetComponent<Pref>());
    }

    public GameObject Instantiate(string id, Vector3 position, Transform parentContainer = null, bool worldPosStays = true)
    {
        // Throws NullReferenceException when the ID matches no prefab, since GetMapTile then
        // returns null.
        return Instantiate(GetMapTile(id).gameObject, position, Quaternion.identity, Vector3.one, parentContainer, worldPosStays);
    }

    public GameObject Instantiate(GameObject obj, Vector3 position, Transform parentContainer = null, bool worldPosStays = true)
    {
        return Instantiate(obj, position, Quaternion.identity, Vector3.one, parentContainer, worldPosStays);
    }

    /// <summary>
    /// The prefab must carry a Pref component, or SetPosition throws; parenting happens only when a
    /// container is given.
    /// </summary>
    public GameObject Instantiate(GameObject obj, Vector3 position, Quaternion rotation, Vector3 scale, Transform parentContainer = null, bool worldPosStays = true)
    {
        // None of the class's own overloads accepts a rotation as third argument, so this resolves
        // to the engine's Object.Instantiate rather than recursing.
        GameObject go = Instantiate(obj, position, rotation);
        if (go == null)
            return null;

        //basic transform methods
        go.transform.localScale = scale;
        go.GetComponent<Pref>().SetPosition(position);

        if (parentContainer != null)
            go.transform.SetParent(parentContainer, worldPosStays);


        return go;
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so 2.75 gives 0.75 but -0.25 gives -0.25.
    /// </summary>
    public Vector2 GetGridCenter(Vector3 pos)
    {
        float x = (pos.x) % 1;
        float z = (pos.z) % 1;
        return new Vector2(x, z);
    }

    /// <summary>
    /// Floors X and Z and leaves Y untouched: (2.7, 1.2, -0.4) becomes (2, 1.2, -1).
    /// GetGridWorldPosUnit does the same.
    /// </summary>
    public Vector3 GetGridWorldPos(Vector3 pos)
    {
        pos.x = GetRoundedPos(pos.x);
        pos.z = GetRoundedPos(pos.z);

        return pos;
    }

    public Vector3 GetGridWorldPosUnit(Vector3 pos)
    {
        pos.x = GetRoundedPos(pos.x);
        pos.z = GetRoundedPos(pos.z);

        return pos;
    }

    /// <summary>
    /// Puts the coordinate's y on the world Z axis at height 0, without the playerFix offset.
    /// </summary>
    public Vector3 GetGridWorldPos(Vector2i coor)
    {
        Vector3 vec = Vector3.zero;
        vec.x = coor.x;
        vec.z = coor.y;

        return vec;
    }

    public Vector2i GetGridCoorByWorldPos(Vector3 pos)
    {
        return new Vector2i(GetRoundedPos(pos.x), GetRoundedPos(pos.z));
    }

    /// <summary>
    /// Floors to an int: the cast truncates toward zero, which is already floor for non-negative
    /// values, so negative non-integers are lowered by one first. Traces: 3.7 gives 3, -1.3 becomes
    /// -2.3 and gives -2, -2.0 stays -2.
    /// </summary>
    private int GetRoundedPos(float val)
    {
        if (val < 0)
        {
            if ((val % 1) != 0)
            {
                val--;
            }
        }

        return (int)val;
    }

    /// <summary>
    /// With the default playerFix, (2, 3) gives (2.5, 0, 3.5), which GetGridCoorByWorldPos floors
    /// back to (2, 3).
    /// </summary>
    public Vector3 GetWorldPosByGridCoor(Vector2i gridCoor)
    {
        return new Vector3(gridCoor.x + playerFix.x, 0, gridCoor.y + playerFix.y);
    }

    /// <summary>
    /// X changes are tested first, so a diagonal step reports Left or Right; equal coordinates give
    /// None.
    /// </summary>
    public Direction GetMovingDirection(Vector2i lastCoor, Vector2i newCoor)
    {
        Direction dir = Direction.None;
        if (newCoor.x < lastCoor.x)
        {
            dir = Direction.Left;
        }
        else if (newCoor.x > lastCoor.x)
        {
            dir = Direction.Right;
        }
        else if (newCoor.y < lastCoor.y)
        {
            dir = Direction.Bottom;
        }
        else if (newCoor.y > lastCoor.y)
        {
            dir = Direction.Top;
        }

        return dir;
    }

    /// <summary>
    /// Manhattan distance: (0,0) to (2,1) is 3.
    /// </summary>
    public int GetTileDistance(Vector2i lastCoor, Vector2i newCoor)
    {
        int x = Mathf.Abs(lastCoor.x - newCoor.x);
        int y = Mathf.Abs(lastCoor.y - newCoor.y);
        return x + y;
    }

    /// <summary>
    /// False only when an axis difference is exactly 2, as in (0,0) to (2,0); (0,0) to (1,1) gives
    /// true, and so does a difference of 3.
    /// </summary>
    public bool CheckCurveIs90Degrees(Vector2i lastCoor, Vector2i newCoor)
    {
        int x = Mathf.Abs(lastCoor.x - newCoor.x);
        int y = Mathf.Abs(lastCoor.y - newCoor.y);
        return !(x == 2 || y == 2);
    }

    /// <summary>
    /// True when newCoor is one step back along the axis of curDirection; the other axis is not
    /// compared. Moving Top from (4,4), (4,3) gives true.
    /// </summary>
    public bool CheckIs180DegreesCurve(Vector2i lastCoor, Vector2i newCoor, Direction curDirection)
    {
        switch (curDirection)
        {
            case Direction.Top: return lastCoor.y - 1 == newCoor.y;
            case Direction.Bottom: return lastCoor.y + 1 == newCoor.y;
            case Direction.Left: return lastCoor.x + 1 == newCoor.x;
            case Direction.Right: return lastCoor.x - 1 == newCoor.x;
            default: return false;
        }
    }

    /// <summary>
    /// The first four tests cover a step along y followed by one along x, the last four a step
    /// along x followed by one along y; only the step offsets are compared. Start (0,0), curve
    /// (0,1), end (1,1) gives Right; a straight line gives None.
    /// </summary>
    public Direction GetCurveDirection(Vector2i start, Vector2i curve, Vector2i end)
    {
        if (start.y + 1 == curve.y && curve.x + 1 == end.x)
            return Direction.Right;
        if (start.y + 1 == curve.y && curve.x - 1 == end.x)
            return Direction.Left;
        if (start.y - 1 == curve.y && curve.x - 1 == end.x)
            return Direction.Right;
        if (start.y - 1 == curve.y && curve.x + 1 == end.x)
            return Direction.Left;

        if (start.x + 1 == curve.x && curve.y + 1 == end.y)
            return Direction.Left;
        if (start.x + 1 == curve.x && curve.y - 1 == end.y)
            return Direction.Right;
        if (start.x - 1 == curve.x && curve.y + 1 == end.y)
            return Direction.Right;
        if (start.x - 1 == curve.x && curve.y - 1 == end.y)
            return Direction.Left;
        
        return Direction.None;
    }

    public Direction GetDirectionRelativeToAnotherDirection(Direction direction1, Direction direction2)
    {
        // Relies on the numeric Direction values; -1, 0, 1 and 2 are the values
        // GetOppositeDirection maps. A difference below -1 or above 2 wraps by 4, so 0 - 2 = -2
        // becomes 2, and then 0 and 2 are swapped.
        int val = direction1 - direction2;

        // Further traces: 2 - (-1) = 3 wraps to -1; equal directions give 0, which is swapped to
        // 2.
        if (val < -1)
            val += 4;
        else if (val > 2)
            val -= 4;

        if (val == 0)
            val = 2;
        else if (val == 2)
            val = 0;

        return (Direction)val;
    }

    /// <summary>
    /// Swaps 0 with 2 and 1 with -1; any other value is returned unchanged.
    /// </summary>
    public Direction GetOppositeDirection(Direction direction)
    {
        int val = (int)direction;

        if (val == 0)
            val = 2;
        else if (val == 2)
            val = 0;
        else if (val == 1)
            val = -1;
        else if (val == -1)
            val = 1;

        return (Direction)(val);
    }

    /// <summary>
    /// Midpoint of two cell centers: (0,0) and (1,0) give (1.0, 0, 0.5).
    /// </summary>
    public Vector3 GetWorlsPosBetweenTwoGridCoor(Vector2i prevCoor, Vector2i nextCoor)
    {
        Vector3 a = GetWorldPosByGridCoor(prevCoor);
        Vector3 b = GetWorldPosByGridCoor(nextCoor);

        Vector3 between = a + (b - a) / 2;
    
        return between;
    }

    /// <summary>
    /// Scans MapTileList and returns the first pref at pos in list order, so on a stacked cell the
    /// result depends on insertion order.
    /// </summary>
    public Pref GetWorldTileAt(Vector2i pos)
    {
        for (int i = 0; i < Singleton<MapStorage>.Instance.MapTileList.Count; i++)
        {
            var pref = Singleton<MapStorage>.Instance.MapTileList[i];
            if (pref.Position == pos)
            {
                return pref;
            }
        }
        return null;
    }

    public Pref GetWorldTileAt(Vector2i pos, TerrainType terrainType)
    {
        foreach (var pref in Singleton<MapStorage>.Instance.MapTileList)
        {
            if (pref.Position == pos && pref.TerrainType == terrainType)
            {
                return pref;
            }
        }
        return null;
    }

    //DONT REMOVE THIS IN FAVOR OF CheckIDOnCoor !!!
    public bool CheckTerrainTypeOnCoor(Vector2i coor, TerrainType searchedTerrainType)
    {
        // Scans MapTileList instead of MapDictionary, so it also sees prefs added only through
        // AddPref, which CheckIDOnCoor cannot find.
        for (int i = 0; i < Singleton<MapStorage>.Instance.MapTileList.Count; i++)
        {
            var pref = Singleton<MapStorage>.Instance.MapTileList[i];
            if (pref.Position == coor && pref.TerrainType == searchedTerrainType)
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckIDOnCoor(Vector2i coor, string searchID)
    {
        List<Pref> prefs;
        // A coordinate without an entry counts as holding no such ID instead of throwing.
        if (!Singleton<MapStorage>.Instance.MapDictionary.TryGetValue(coor, out prefs))
        {
            return false;
        }

        Pref pref = null;
        var count = prefs.Count;
        for (int i = 0; i < count; i++)
        {
            pref = prefs[i];
            if (pref.ID == searchID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A coordinate absent from MapDictionary counts as blocked, while one with an empty list
    /// counts as free; otherwise every non-null pref must be TerrainType.Free.
    /// </summary>
    public bool CheckIfFree(Vector2i coor)
    {
        List<Pref> prefs;
        if (!Singleton<MapStorage>.Instance.MapDictionary.TryGetValue(coor, out prefs))
        {
            return false;
        }

        Pref pref = null;
        var count = prefs.Count;
        for (int i = 0; i < count; i++)
        {
            pref = prefs[i];

            if (pref == null)
            {
                // Logs a null entry and skips it.
                Debug.LogError("tile is null o.O");
                continue;
            }

            if (pref.TerrainType != TerrainType.Free)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Like CheckIfFree, but PowerUp prefs also pass, so a cell holding only free ground and
    /// power-ups returns true.
    /// </summary>
    public bool CheckForJump(Vector2i coor)
    {

        if (!Singleton<MapStorage>.Instance.MapDictionary.ContainsKey(coor))
        {
            return false;
        }

        Pref pref = null;
        var prefs = Singleton<MapStorage>.Instance.MapDictionary[coor];
        var count = prefs.Count;
        for (int i = 0; i < count; i++)
        {
            pref = prefs[i];


            if (pref.TerrainType != TerrainType.Free)
            {
                if (pref.TerrainType == TerrainType.PowerUp)
                    continue;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Top and Bottom shift y, Left and Right shift x; any other direction leaves coor unchanged,
    /// so the cell itself is checked.
    /// </summary>
    public bool CheckFreeInDirection(Vector2i coor, Direction dir)
    {
        switch (dir)
        {
            case Direction.Top: coor.y++;
                break;
            case Direction.Left: coor.x--;
                break;
            case Direction.Right: coor.x++;
                break;
            case Direction.Bottom: coor.y--;
                break;
        }

        if (CheckIfFree(coor))
            return true;

        return false;
    }

    /// <summary>
    /// Draws only MapDictionary contents. The checks are independent, so a pref matching more than
    /// one gets several overlapping cubes.
    /// </summary>
    void OnDrawGizmos()
    {
        
        foreach (var prefs in Singleton<MapStorage>.Instance.MapDictionary.Values)
        {
            foreach (var pref in prefs)
            {
                if (pref.TerrainType == TerrainType.PowerUp)
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawWireCube(pref.Position.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
                }
                if (pref.TerrainType == TerrainType.Bomb)
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawWireCube(pref.Position.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
                }
                if (pref.TerrainType == TerrainType.Destroyable)
                {
                    Gizmos.color = Color.blue;
                    Gizmos.DrawWireCube(pref.Position.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
                }
                if (pref.ID == "Explosion")
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawWireCube(pref.Position.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
                }
            }
        }
    }
    
}
