using UnityEngine;

namespace QuadaTix.Framework
{
    /// <summary>
    /// One map entry: the prefab ID and where it goes. Position is the grid corner (x, 0, z).
    /// </summary>
    public class Tile
    {
        public string ID;
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;
        public Vector3 Scale = Vector3.one;
        public Direction SpawnDirection;
    }
}
