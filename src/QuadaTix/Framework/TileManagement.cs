/*
 * Loads one map's tiles from the XML text of a set asset and hands them out one at a time through
 * a cursor. Calls go SetTextAsset, Deserialize, ResetTileLoopIndex, then GetNextTile until it
 * returns null; Get finds a tile by its position instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace QuadaTix.Framework
{
    /// <summary>
    /// Reads a map's tiles from an XML text asset and hands them out one by one.
    /// </summary>
    public class TileManagement : Singleton<TileManagement>
    {
        private TextAsset textAsset;
        private List<Tile> tiles = new List<Tile>();
        private int tileLoopIndex;

        public void SetTextAsset(TextAsset asset)
        {
            textAsset = asset;
        }

        // Tiles are only read here, never written, so the save settings change nothing.
        public void SetSerializeInstantly(bool instantly)
        {
        }

        public void SetSaveMethod(SaveMethod method)
        {
        }

        public void Clear()
        {
            tiles.Clear();
        }

        public void Deserialize<T>(params Type[] extraTypes) where T : TileCollection
        {
            // Without an asset the tile list is emptied, so GetNextTile returns null at once.
            if (textAsset == null)
            {
                Debug.LogWarning("TileManagement: no map asset to deserialize");
                tiles.Clear();
                return;
            }

            // extraTypes lets the XML hold tile subclasses alongside the root type T.
            XmlSerializer serializer = new XmlSerializer(typeof(T), extraTypes);
            using (StringReader reader = new StringReader(textAsset.text))
            {
                // The list is replaced, but the cursor keeps its old value until
                // ResetTileLoopIndex is called.
                tiles = ((T)serializer.Deserialize(reader)).Tiles;
            }
        }

        public void ResetTileLoopIndex()
        {
            tileLoopIndex = 0;
        }

        public T GetNextTile<T>() where T : Tile
        {
            // With three tiles, successive calls return tiles 0, 1 and 2, then null; a stored tile
            // that isn't a T throws InvalidCastException.
            return tileLoopIndex < tiles.Count ? (T)tiles[tileLoopIndex++] : null;
        }

        public Tile Get(Vector3 position)
        {
            foreach (Tile tile in tiles)
            {
                if (tile.Position == position)
                {
                    return tile;
                }
            }
            return null;
        }
    }
}
