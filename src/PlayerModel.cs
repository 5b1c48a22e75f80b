/*
 * Holds one player's setup, scene link and match scores, plus round stats that Reset returns to
 * one life, speed, range and bomb with every flag off.
 */
using System;
using QuadaTix.Framework;
using UnityEngine;

[Serializable]
public class PlayerModel
{
    public string Name;
    public Color Color;
    public int ControllerID;
    public bool useXInput;
    public PowerUp[] StartPowerUps = new PowerUp[2];
    public Vector2i startPosition;
    public PlayerControl PlayerControl;

    /// <summary>
    /// Reset leaves these alone; PlayerStorage.ResetPlayers is what zeroes them.
    /// </summary>
    public int Score;
    public int Frags;

    public int Lives;
    public int Speed;
    public int Range;
    public int Bombs;
    public bool Shit;
    public bool Football;
    public bool Shield;
    public bool Remote;

    /// <summary>
    /// Puts the round values back.
    /// </summary>
    public void Reset()
    {
        Lives = 1;
        Speed = 1;
        Range = 1;
        Bombs = 1;
        Shit = false;
        Football = false;
        Shield = false;
        Remote = false;
    }
}
