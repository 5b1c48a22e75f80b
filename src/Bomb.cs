/*
 * Models a grid bomb that follows its tile from the model's world position each frame and, once
 * StartTimer has set a range and fuse, grows its model until it detonates. Detonation builds a
 * cross-shaped blast list that walks outward in four directions, then sets off bombs in it, clears
 * power-ups and destroyable tiles, spawns explosion effects and destroys itself. Kicks and
 * MoveBomb go through StartMovement, which runs the Move coroutine one tile at a time. The moving
 * and stopped flags are shared by CheckForMovement, Move and CheckForKick.
 */
using System.Collections;
using System.Collections.Generic;
using QuadaTix.Framework;
using UnityEngine;

public class Bomb : MonoBehaviour
{
    public GameObject explosionPrefab;
    public PlayerControl playerControl;
    Vector2i coor;
    /// <summary>
    /// Blast reach in tiles beyond the bomb's own tile; CheckDirection loops 0..range inclusive, so
    /// range 2 covers the centre plus two tiles each way.
    /// </summary>
    int range = 0;

    bool timerStarted = false;
    float currentTime = 0f;
    float bombTime = 0f;
    /// <summary>
    /// The setter also moves the Pref to the new tile, so the Update refresh keeps MapStorage's
    /// view of this bomb current.
    /// </summary>
    public Vector2i Coor
    {
        get
        {
            return coor;
        }
        set
        {
            coor = value;
            GetComponent<Pref>().SetPosition(value);
        }
    }
    Transform model;
    Vector2i checkCoor = Vector2i.zero;
    public LayerMask layerMask;

    /// <summary>
    /// Tiles the blast reaches; true marks the tile where a direction stopped on a destroyable, a
    /// bomb or a power-up, false a free tile passed through.
    /// </summary>
    Dictionary<Vector2i, bool> explodeList = new Dictionary<Vector2i, bool>();

    public Vector2i movementDirection = Vector2i.zero;
    bool moving = false;
    bool stopped = false;

    public bool isControlledBomb = false;
    Vector3 targetPos = Vector3.zero;
    bool bombcollision = false;
    BoxCollider collider;

    Transform bombType;
    private void Awake()
    {
        // Awake runs before Start, so SetBombType has to look up Model itself.
        SetBombType(0);
    }
    private void Start()
    {
        model = transform.Find("Model");
        collider = GetComponent<BoxCollider>();
    }

    void Update()
    {
      
            Coor = MonoSingleton<MapUtility>.Instance.GetGridCoorByWorldPos(model.transform.position);
        
        if (timerStarted)
        {
            currentTime += Time.deltaTime;
            // Scale runs from 0.5 to 1 over the fuse; with bombTime 3 and currentTime 1.5 it is
            // 0.5 + 0.5 * 0.5 = 0.75.
            float percentage = 0.5f + currentTime / bombTime * 0.5f;
            model.localScale = Vector3.one * percentage;

            // While the collider is a trigger, it turns solid once a unit box at the model
            // overlaps no non-trigger collider in layerMask.
            if(collider.isTrigger)
            if(!Physics.CheckBox(model.transform.position, Vector3.one * .5f, Quaternion.identity, layerMask, QueryTriggerInteraction.Ignore))
            {
                GetComponent<BoxCollider>().isTrigger = false;
            }
        }
    }
    /// <summary>
    /// Shows only the child of Model at index type and keeps it in bombType, which Move rotates; an
    /// out-of-range index hides every child and leaves bombType unchanged.
    /// </summary>
    public void SetBombType(int type)
    {
        if (model == null)
            model = transform.Find("Model");
        int length = model.childCount;
        for (int i = 0;i< length;i++ )
        {
            model.GetChild(i).gameObject.SetActive(false);

            if (i == type)
            {
                bombType = model.GetChild(i);
                model.GetChild(i).gameObject.SetActive(true);
            }

        }

    }

    /// <summary>
    /// If Move is already running, only movementDirection changes, which Move reads on its next
    /// step.
    /// </summary>
    public void MoveBomb(Vector3 input)
    {
        Vector2i dir = Vector2i.FromDirectionVector3XZ(input);
        if (dir == Vector2i.zero)
            return;
        
        if (!CheckForMovement(dir))
            return;

        movementDirection = dir;

        if (!moving )
            StartMovement(movementDirection);

    }

    /// <summary>
    /// A zero timer stores the range but starts no fuse or growth, so the bomb goes off only when
    /// ExplodeNow is called.
    /// </summary>
    public void StartTimer(int range, float bombTimer)
    {
        this.range = range;
        bombTime = bombTimer;
        if (bombTimer == 0)
            return;
        
        StartCoroutine(Explode(bombTimer));
        timerStarted = true;
    }

    IEnumerator Explode(float time)
    {
        
        yield return new WaitForSeconds(time);

        
        ExplodeNow();


    }

    /// <summary>
    /// Move reacts by pulling its target back to the current tile.
    /// </summary>
    public void Stop()
    {
        print("force stop" + Coor);

        stopped = true;
    }
    /// <summary>
    /// Needs a Football player facing this tile, and ignores controlled bombs. Direction is bomb
    /// minus player, e.g. bomb (3,3) and player (2,3) give (1,0). A kick from another side halts a
    /// moving bomb instead.
    /// </summary>
    public void CheckForKick(PlayerControl collidingPlayer)
    {
        if (!collidingPlayer.Model.Football)
            return;  
        if (collidingPlayer.LookAtCoor != coor)
            return;

        if (isControlledBomb)
            return;

        if(movementDirection != coor - collidingPlayer.PlayerCoor && moving)
        {
            moving = false;
            stopped = true;

            return;
        }


        if(!moving)
        if(!stopped)
        {
            movementDirection = coor - collidingPlayer.PlayerCoor;
            collidingPlayer.kickedBomb = this;
            StartMovement(movementDirection);
        }

    }
    public void ExplodeNow()
    {
        // Writes the field directly, so the Pref's position is not updated here.
        coor = MonoSingleton<MapUtility>.Instance.GetGridCoorByWorldPos(model.transform.position);

        // Done before chaining into nearby bombs, whose own blast lists can include this tile.
        Singleton<MapStorage>.Instance.Remove(this.transform.GetComponent<Pref>());

        PrepareExplodeList();

        // Each tile other than its own sets off any bomb there. Every tile loses its power-up and
        // its destroyable, which may first spawn a power-up. An explosion effect appears only when
        // an owner is set.
        foreach (var item in explodeList)
        {
            if (item.Key != Coor)
            {
                Pref pref = Singleton<MapStorage>.Instance.GetPrefAtCoor(item.Key, "Bomb");
                if(pref != null)
                {
                    pref.transform.GetComponent<Bomb>().ExplodeNow();
                }
            }




            if (MonoSingleton<MapUtility>.Instance.GetWorldTileAt(item.Key, TerrainType.PowerUp) != null)
            {
                Singleton<MapStorage>.Instance.Destroy(MonoSingleton<MapUtility>.Instance.GetWorldTileAt(item.Key, TerrainType.PowerUp));
            }


            if (MonoSingleton<MapUtility>.Instance.GetWorldTileAt(item.Key, TerrainType.Destroyable) != null)
            {
                if(MonoSingleton<MapUtility>.Instance.GetWorldTileAt(item.Key, TerrainType.Destroyable).SpawnPowerUps)
                {
                    MonoSingleton<GameManager>.Instance.SpawnPowerUp(item.Key.ToVector3XZ());
                }
                Singleton<MapStorage>.Instance.Destroy(MonoSingleton<MapUtility>.Instance.GetWorldTileAt(item.Key, TerrainType.Destroyable));

            }
            if(playerControl != null)
            {
                MonoSingleton<MapUtility>.Instance.SpawnExplosion(item.Key.ToVector3XZ(), playerControl.Model);
            }
            
        }
        // Shake only when the blast covered at least one tile.
        if (explodeList.Count > 0)
        {
            Camera.main.GetComponent<CameraShake>().StartShake(.5f);
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Runs on every destruction path, so the owner's bomb count drops even if the bomb was removed
    /// without exploding.
    /// </summary>
    private void OnDestroy()
    {
        if (playerControl != null)
            playerControl.CurrentBombs--;
    }
    /// <summary>
    /// Rebuilds the list from scratch; each direction starts at i = 0, and the exists checks stop
    /// the own tile from being added four times.
    /// </summary>
    public Dictionary<Vector2i, bool> PrepareExplodeList()
    {
        explodeList.Clear();

        CheckDirection(Direction.Top);
        CheckDirection(Direction.Bottom);
        CheckDirection(Direction.Left);
        CheckDirection(Direction.Right);

        return explodeList;
    }

    /// <summary>
    /// Top is +y, Bottom -y, Left +x, Right -x. With range 2 going Top past a free tile onto a
    /// destroyable, it adds own tile false, +1 false, +2 true, then breaks. Undestroyable tiles
    /// stop the walk without being added.
    /// </summary>
    void CheckDirection(Direction dir)
    {
        for (int i = 0; i <= range; i++)
        {
            switch (dir)
            {
                case Direction.Top:
                    checkCoor = Coor + new Vector2i(0, i);
                    break;
                case Direction.Bottom:
                    checkCoor = Coor - new Vector2i(0, i);
                    break;

                case Direction.Left:
                    checkCoor = Coor + new Vector2i(i, 0);
                    break;
                case Direction.Right:
                    checkCoor = Coor - new Vector2i(i, 0);
                    break;
                default:
                    break;
            }


            bool exists = explodeList.ContainsKey(checkCoor);

            if (MonoSingleton<MapUtility>.Instance.CheckIfFree(checkCoor) && !exists)
                explodeList.Add(checkCoor, false);

            if (MonoSingleton<MapUtility>.Instance.CheckTerrainTypeOnCoor(checkCoor, TerrainType.Destroyable))
            {
                if(!exists)
                    explodeList.Add(checkCoor, true);

                break;
            }
            else if (MonoSingleton<MapUtility>.Instance.CheckTerrainTypeOnCoor(checkCoor, TerrainType.Bomb))
            {
                if (!exists)
                    explodeList.Add(checkCoor, true);

                break;
            }
            else if (MonoSingleton<MapUtility>.Instance.CheckTerrainTypeOnCoor(checkCoor, TerrainType.PowerUp) && MonoSingleton<Config>.Instance.DestroyPowerUps)
            {
                if (!exists)
                    explodeList.Add(checkCoor, true);
                break;
            }
            else if (MonoSingleton<MapUtility>.Instance.CheckTerrainTypeOnCoor(checkCoor, TerrainType.Undestroyable))
            {
                break;
            }

        }
    }


    /// <summary>
    /// Has side effects and is called every frame by Move. A living player on the target blocks
    /// movement and is stunned unless the bomb is controlled. A power-up on a blocked tile still
    /// allows movement.
    /// </summary>
    bool CheckForMovement(Vector2i dir)
    {
        bool canMove = MonoSingleton<MapUtility>.Instance.CheckIfFree(Coor + dir);

        PlayerModel playerAtCoor = MonoSingleton<PlayerStorage>.Instance.GetPlayerAtPos(Coor + dir);

        if(playerAtCoor != null)
        if(!playerAtCoor.PlayerControl.IsDead)
        {
            canMove = false;
            if(!isControlledBomb)
            playerAtCoor.PlayerControl.StunPlayer();
        }
            
        if (bombcollision)
            return false;

        if (!canMove)
        {
            Pref PowerUpAtCoor = Singleton<MapStorage>.Instance.GetPrefAtCoor((Coor + dir), "PowerUp");

            if (PowerUpAtCoor != null)
                return true;
        }
        // While moving, any other bomb closer than one unit on the same row or column stops this
        // one.
        if (moving)
        {
            List<Pref> otherBombs = Singleton<MapStorage>.Instance.GetAllPrefsWithComponent<Bomb>();
            otherBombs.Remove(this.GetComponent<Pref>());

            foreach (var item in otherBombs)
            {
                if (Vector3.Distance(this.transform.position, item.transform.position) < 1)
                {
                    if (item.Position.x == Coor.x || item.Position.y == Coor.y)
                    {
                        Stop();
                    }
                }
            }
        }
        {
            Pref bombAtCoor = Singleton<MapStorage>.Instance.GetPrefAtCoor((Coor + dir), "Bomb");

            if(!isControlledBomb)
            {
                Bomb bombController = null;

                if (bombAtCoor != null)
                    bombController = bombAtCoor.GetComponent<Bomb>();


                // An uncontrolled, unstopped bomb running into a resting bomb with no player on it
                // passes the motion on and halts itself.
                if (bombController != null)
                    if (!bombController.moving)
                        if (!stopped)
                        
                            if(!MonoSingleton<PlayerStorage>.Instance.IsPlayerAtPos(Coor+ dir))
                    {
                        print("otherbomb start " + dir + " ____coor: "+ bombController.Coor);
                        bombController.StartMovement(dir);
                        return false;
                    }
            }
            
        }        

        return canMove;
    }

    public void StartMovement(Vector2i dir)
    {
        movementDirection = dir;

        // Only unit steps pass: (1,0) sums to 1, a diagonal (1,1) sums to 2 and is rejected after
        // movementDirection was already set.
        if (Mathf.Abs(movementDirection.x) + Mathf.Abs(movementDirection.y) != 1)
            return;

        if (CheckForMovement(movementDirection) && !moving)
        {
            print("start bomb movement!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            StartCoroutine(Move());
        }
    }

    /// <summary>
    /// The target is recomputed each frame as the next tile from the current coor, so the bomb
    /// keeps gliding tile after tile. Once a check fails it heads back to its current tile's centre
    /// and ends when MoveTowards reaches it exactly.
    /// </summary>
    public IEnumerator Move()
    {
        moving = true;
        model = transform.Find("Model");


        targetPos = (coor + movementDirection).ToVector3XZ();

        print("MOVING DIR: " + movementDirection);

        while(Vector3.Distance(this.transform.position, targetPos) > 0f)
        {
            if (CheckForMovement(movementDirection) && !stopped)
            {
                targetPos = MonoSingleton<MapUtility>.Instance.GetGridWorldPos(coor + movementDirection);
                if (targetPos != Vector3.zero)
                    bombType.localRotation = Quaternion.LookRotation(movementDirection.ToVector3XZ(), Vector3.up);
            }
            else if (!stopped)
            {
                targetPos = MonoSingleton<MapUtility>.Instance.GetGridWorldPos(coor);
                print("stop");
                stopped = true;
            }
            else
            {
                targetPos = MonoSingleton<MapUtility>.Instance.GetGridWorldPos(coor);
                print("stop");
            }
            Debug.DrawRay(model.position, movementDirection.ToVector3XZ(), Color.cyan);
            transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * MonoSingleton<Config>.Instance.BombMovementSpeed);

            // Power-ups on the tile the bomb passes over are destroyed.
            Pref powerUp = Singleton<MapStorage>.Instance.GetPrefAtCoor(Coor, "PowerUp");
            if(powerUp != null)
            {
                Singleton<MapStorage>.Instance.Destroy(powerUp);
            }

            yield return null;
        }
        print("MOVEMENT END");

        // Reset so a later kick or push can start a new Move.
        moving = false;
        stopped = false;
        yield return null;
    }

    /// <summary>
    /// Red outline when stopped, blue otherwise; yellow marks the next tile in movementDirection.
    /// </summary>
    private void OnDrawGizmos()
    {
        if(stopped)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(coor.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }
        else
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(coor.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((coor + movementDirection).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
    }

}
