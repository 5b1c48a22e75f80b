/*
 * Holds the match settings as public fields on one scene singleton; fields with initializers keep
 * those values unless set, and the others start at zero, false or null.
 */
using System.Collections.Generic;
using QuadaTix.Framework;
using UnityEngine;

public class Config : MonoSingleton<Config>
{
    public const string PrefabPath = "Prefabs";
    /// <summary>
    /// MapPath carries its trailing slash but PrefabPath doesn't, so users of PrefabPath add "/"
    /// themselves, as ArenaScene.Register does.
    /// </summary>
    public const string MapPath = "Maps/";

    public float BombTimer = 2f;
    public float ControlBombTimer;
    public float BombBlastDuration;
    public float BombMovementSpeed;
    public float MaxDelayTime;
    public float FallDownSpeed = 2f;
    public float SpawnHeight;
    // Minutes.
    public int RoundTime = 3;
    public int SecondsLeftCountdownStart = 10;
    public int WinsNeeded;
    public bool KillsDecide;
    public bool RandomStartPosEveryRound;
    public int dropChance;
    public List<PowerUp> allowedPowerUps = new List<PowerUp>();
    public bool DestroyPowerUps;
    public bool Vibration;
    public float ShieldDuration;
    public float ShieldCoolDown;
    public float PlayerStunDuration;
    public GameObject bombPrefab;
    // One sprite per PowerUp value, in the enum's order.
    public List<Sprite> powerUpSprites = new List<Sprite>();

    public Sprite GetSpriteOfPowerUp(PowerUp powerUp)
    {
        // Indexes by the enum's integer value, so a list shorter than that value plus one throws
        // ArgumentOutOfRangeException.
        return powerUpSprites[(int)powerUp];
    }
}
