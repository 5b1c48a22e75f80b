/*
 * Reads a map's XML into TileManagement and then instantiates each tile's prefab at SpawnHeight in
 * the world container, registering its Pref in MapStorage.MapTileList. SpawnHeight has to be set
 * before LoadMap is called, as Map.BuildMap does.
 */
using UnityEngine;
using System;
using System.IO;
using QuadaTix.Framework;

public class MapLoader
{
    public float SpawnHeight;

    public MapLoader()
    {
        
    }

    public void LoadMap(string mapName)
    {
        // Names shorter than 3 characters are rejected before any lookup.
        if (mapName.Length < 3)
        {
            Debug.LogWarning("Map name '" + mapName + "' defect");
            return;
        }

        TextAsset ta = null;
        string path = Application.persistentDataPath + "/maps/" + mapName + ".xml";

        // The bundled resource is used when no saved file exists or when debug is on. Otherwise the
        // saved file is read in its place.
        if (!DataStorage.Instance.FileExists(path) || GameConfig.Instance.Debug)
        {
            ta = (TextAsset)Resources.Load(Config.MapPath + mapName);
        }
        else
        {
            ta = new TextAsset(File.ReadAllText(path));
        }

        TileManagement.Instance.SetTextAsset(ta);
        TileManagement.Instance.SetSerializeInstantly(false);
        // Clears old tiles so the deserialized collection holds only this map.
        TileManagement.Instance.Clear();
        TileManagement.Instance.SetSaveMethod(SaveMethod.TextAsset);
        TileManagement.Instance.Deserialize<TileCollection>(typeof(Tile));

        SpawnMap();
    }

    private void SpawnMap()
    {
        Tile tile = null;

        // Restarts iteration so the loop below begins at the first tile.
        TileManagement.Instance.ResetTileLoopIndex();

        while ((tile = TileManagement.Instance.GetNextTile<Tile>()) != null)
        {
            // The camera tile moves the main camera and then still goes through the prefab lookup
            // like any other tile.
            if (tile.ID == "Camera")
            {
                Debug.Log("Camera settings found. Setting Camera Position.");
                Debug.Log(Camera.main);
                Debug.Log(Camera.main.gameObject.name);

                Camera.main.transform.rotation = tile.Rotation;
                Camera.main.transform.position = tile.Position;
            }

            GameObject go = MapUtility.Instance.GetMapTileAsGameObject(tile);

            if (go == null)
            {
                Debug.LogWarning("Object " + tile.ID + " not found");
                continue;
            }

            Vector3 localPos = tile.Position;
            // Only the height is raised. MapAnimator later drops the object to 0.
            localPos.y = SpawnHeight;

            GameObject element = MapUtility.Instance.Instantiate(go, localPos, tile.Rotation, tile.Scale, MapUtility.Instance.WorldContainer);

            Pref p = element.GetComponent<Pref>();
            SpawnPref spawn = element.GetComponent<SpawnPref>();

            if (spawn != null)
            {
                spawn.Direction = tile.SpawnDirection;
            }

            // The Pref keeps the tile's real position, so grid lookups use it while the object is
            // still in the air.
            p.SetPosition(tile.Position);
            MapStorage.Instance.MapTileList.Add(p);
        }
    }
}
