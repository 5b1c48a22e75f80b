/*
 * Keeps the player models and their scene objects. SpawnAllPlayers creates a player the first time
 * and links model and PlayerControl both ways, then reuses that object on later calls.
 * DespawnPlayers only deactivates, so the link survives, and GetPlayerAtPos skips inactive
 * players.
 */
using System.Collections.Generic;
using QuadaTix.Framework;
using UnityEngine;

public class PlayerStorage : MonoSingleton<PlayerStorage>
{
    public List<PlayerModel> _players = new List<PlayerModel>();
    public GameObject playerPrefab;

    public List<PlayerModel> GetPlayerModels()
    {
        return _players;
    }

    /// <summary>
    /// The first time, a player is created at its start position; later it is reactivated and reset.
    /// </summary>
    public void SpawnAllPlayers()
    {
        foreach (PlayerModel model in _players)
        {
            if (model.PlayerControl == null)
            {
                model.Reset();
                // startPosition (x, y) is placed at world (x, 0, y), the corner of that cell.
                GameObject player = Instantiate(playerPrefab, model.startPosition.ToVector3XZ(), Quaternion.identity);
                model.PlayerControl = player.GetComponent<PlayerControl>();
                model.PlayerControl.Model = model;
            }
            else
            {
                model.PlayerControl.gameObject.SetActive(true);
                model.PlayerControl.Reset();
            }
        }
    }

    public void DespawnPlayers()
    {
        foreach (PlayerModel model in _players)
        {
            // Call only after SpawnAllPlayers: a model whose PlayerControl is still null would
            // throw here.
            model.PlayerControl.gameObject.SetActive(false);
        }
    }

    public void ResetPlayers()
    {
        foreach (PlayerModel model in _players)
        {
            model.Score = 0;
            model.Frags = 0;
        }
    }

    public PlayerModel GetPlayerAtPos(Vector2i position)
    {
        foreach (PlayerModel model in _players)
        {
            // List order decides: with two active players on one cell, only the earlier one is
            // returned.
            if (model.PlayerControl != null && model.PlayerControl.gameObject.activeSelf && model.PlayerControl.PlayerCoor == position)
            {
                return model;
            }
        }
        return null;
    }

    public bool IsPlayerAtPos(Vector2i position)
    {
        return GetPlayerAtPos(position) != null;
    }
}
