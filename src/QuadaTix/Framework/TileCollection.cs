/*
 * Root of the XML map document: the list of tiles it holds.
 */
using System.Collections.Generic;

namespace QuadaTix.Framework
{
    public class TileCollection
    {
        public List<Tile> Tiles = new List<Tile>();
    }
}
