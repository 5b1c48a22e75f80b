/*
 * Drives one grid-based player from its physics body: each frame, Update reads keyboard or XInput
 * pad input and blocks axes toward walls and bombs. It then moves the Rigidbody, turns the model,
 * feeds the Animator, offers adjacent bombs a kick, and checks the current tile for explosions or
 * missing floor. Input, blocker flags and the grid coordinates are fields shared by the step
 * methods, so within a frame each step reads what the step before it wrote. Special actions,
 * jumps, stuns and vibration run as coroutines that toggle those same flags. Reset returns every
 * field, the body and the Animator to the round's starting state.
 */
using UnityEngine;
using System.Collections;
using QuadaTix.Framework;
using System.Collections.Generic;
using XInputDotNetPure;

public class PlayerControl : MonoBehaviour
{
    /// <summary>
    /// Base walking speed in units per second, added to half of the model's Speed stat in
    /// MovementInput.
    /// </summary>
    [SerializeField]
    private float moveSpeed = 3f;

    /// <summary>
    /// Grid tile the player occupies. MovementInput updates it from the model's world position, and
    /// Jump sets it to the landing tile as soon as the jump starts.
    /// </summary>
    private Vector2i playerCoor;
    /// <summary>
    /// Tile in front of the player, taken from the last non-zero input direction. BuildCrate places
    /// crates here.
    /// </summary>
    private Vector2i lookAtCoor;
    private bool isMoving;
    private Vector3 targetPos = Vector3.zero;
    private bool bot;
   
	/// <summary>
	/// Raw direction pressed this frame, rebuilt from zero each frame and normalized in
	/// MovementInput. It keeps the blocked axes that movement drops, so facing and jump direction
	/// follow what was pressed.
	/// </summary>
	private Vector3 input = Vector3.zero;
    private Vector3 lastPosition = Vector3.zero;
    private Transform modelTransform;
    private PlayerModel playerModel;
    private Rigidbody rigid;
    private bool dead;
    /// <summary>
    /// Constraints captured in Start, so Reset can restore them after Die has cleared them to let
    /// the body tumble.
    /// </summary>
    private RigidbodyConstraints rigidConstraints;
    private Quaternion startRot;
    private Vector3 startPos;
    /// <summary>
    /// While true, Update skips movement, rotation, animation and kicks, but damage checks still
    /// run.
    /// </summary>
    private bool isStunned = false;
    private bool isJumping = false;
    private bool shieldActive = false;
    /// <summary>
    /// Set while a Joystick bomb is being steered. It stops the player's own MovePosition and
    /// blocks SpawnBomb.
    /// </summary>
    private bool isControllingBomb = false;
    /// <summary>
    /// Set for three seconds after a stun ends, so Stun refuses a new stun during that time.
    /// </summary>
    private bool stunResistant = false;
    public Bomb kickedBomb;
    private Vector3 rotation = Vector3.zero;
    private bool remoteAllowed = true;
    /// <summary>
    /// One slot per special action, matching the children Action0 and Action1 and StartPowerUps[0]
    /// and [1]. A slot is false while its action or cooldown is running.
    /// </summary>
    private bool[] actionAllowed = new bool[2] { true, true };
    private Animator anim;
    /// <summary>
    /// Bombs that explode on their own timer. A Joystick bomb is always added last, which
    /// ControlLastBomb relies on.
    /// </summary>
    private List<Bomb> activeBombs = new List<Bomb>();
    /// <summary>
    /// Bombs placed while the Remote stat is on. ExplodeAllBombs detonates them and then empties
    /// the list.
    /// </summary>
    private List<Bomb> remoteBombs = new List<Bomb>();
    /// <summary>
    /// Animator parameter IDs are hashed once here, so the per-frame Animate calls skip the string
    /// lookup.
    /// </summary>
    private int speedHash = Animator.StringToHash("runSpeed");
    private int runningHash = Animator.StringToHash("running");
    private int jumpHash = Animator.StringToHash("Jump");
    private int punchHash = Animator.StringToHash("Punch");

    // Walls
    private bool up;
    /// <summary>
    /// Each wall flag is true only when the grid marks the neighbour tile as not free and a short
    /// ray in that direction also hits something on rayCastMask.
    /// </summary>
    private bool down;
    private bool left;
    private bool right;

    /// <summary>
    /// True when MapStorage has a "Bomb" object on the neighbour tile in that direction.
    /// </summary>
    private bool upBomb;
    private bool downBomb;
    private bool leftBomb;
    private bool rightBomb;

    /// <summary>
    /// True when the neighbour tile fails CheckForJump and the tile two steps away passes it. Only
    /// then may the player jump over in that direction.
    /// </summary>
    private bool upJump;
    private bool downJump;
    private bool leftJump;
    private bool rightJump;

    public LayerMask rayCastMask;
    /// <summary>
    /// Pad state from the end of the previous XinputControls call. Comparing against it makes each
    /// button fire once per press rather than every frame it is held.
    /// </summary>
    private GamePadState lastState;
    /// <summary>
    /// Bombs this player has placed. SpawnBomb refuses once this reaches playerModel.Bombs, and
    /// code elsewhere may lower it through CurrentBombs.
    /// </summary>
    private int currentBombs = 0;
    private Vector2i checkCoor;
    private Vector3 movement;
    /// <summary>
    /// Tile where the last explosion hit landed, so the same blast is not counted again each frame.
    /// Vector2i.zero means no tile is remembered.
    /// </summary>
    private Vector2i lastDieCoor = Vector2i.zero;
    /// <summary>
    /// Local positions of every Rigidbody under the Animator, recorded in Start.
    /// </summary>
    private List<Vector3> posList = new List<Vector3>();


    public PlayerModel Model
    {
        get
        {
            return playerModel;
        }
        set
        {
            playerModel = value;
        }
    }

    public int CurrentBombs
    {
        get
        {
            return currentBombs;
        }
        set
        {
            currentBombs = value;
        }
    }

    public bool IsDead
    {
        get
        {
            return dead;
        }
    }

    public Vector2i PlayerCoor
    {
        get
        {
            return playerCoor;
        }
    }

    public Vector2i LookAtCoor
    {
        get
        {
            return lookAtCoor;
        }
        set
        {
            lookAtCoor = value;
        }
    }

    public Vector3 MoveDirection
    {
        get
        {
            return input;
        }
    }

    /// <summary>
    /// Caches components, records the starting transform and grid tile, and tints the model with
    /// the player's colour. playerModel must already be set through Model before Start runs,
    /// because the tinting and action icons read it.
    /// </summary>
    public void Start()
    {
        anim = transform.GetComponentInChildren<Animator>();
        rigid = GetComponent<Rigidbody>();
        rigidConstraints = rigid.constraints;
        startRot = transform.rotation;
        startPos = transform.position;
        playerCoor = MonoSingleton<MapUtility>.Instance.GetGridCoorByWorldPos(transform.position);
        modelTransform = transform.Find("Model");
        lastPosition = transform.position;

        // Init colors
        Renderer[] rendererList = transform.Find("Model").GetComponentsInChildren<Renderer>();

        // Only materials whose names begin with '_' take the player colour. r.materials gives
        // per-renderer instances, so other players sharing the mesh keep their own colours.
        foreach (Renderer r in rendererList)
        {
            foreach (Material m in r.materials)
            {
                if (m.name[0] == '_')
                {
                    m.color = playerModel.Color;
                }
            }
        }

        // Each action icon shows the sprite of the power-up in the matching StartPowerUps slot, so
        // StartPowerUps needs at least two entries.
        transform.Find("Action0").GetComponentInChildren<SpriteRenderer>().sprite = Config.Instance.GetSpriteOfPowerUp(playerModel.StartPowerUps[0]);
        transform.Find("Action1").GetComponentInChildren<SpriteRenderer>().sprite = Config.Instance.GetSpriteOfPowerUp(playerModel.StartPowerUps[1]);
        // Multiplying a Color by 0.5 also halves alpha, so the shield gets a darker and more
        // see-through version of the player colour.
        transform.Find("Shield").GetComponent<Renderer>().material.color = playerModel.Color * 0.5f;

        Rigidbody[] rigidList = anim.GetComponentsInChildren<Rigidbody>();

        foreach (Rigidbody r in rigidList)
        {
            posList.Add(r.transform.localPosition);
        }
    }

    /// <summary>
    /// Puts the player back in its starting state for a new round. The position comes from
    /// Model.startPosition rather than the startPos recorded in Start.
    /// </summary>
    public void Reset()
    {
        playerModel.Reset();
        currentBombs = 0;

        isMoving = false;
        dead = false;
        transform.rotation = startRot;
        transform.position = Model.startPosition.ToVector3XZ();
        rigid.velocity = Vector3.zero;
        rigid.isKinematic = false;
        shieldActive = false;
        remoteAllowed = true;
        isControllingBomb = false;
        stunResistant = false;
        actionAllowed[0] = true;
        actionAllowed[1] = true;
        rigid.constraints = rigidConstraints;
        // Stops any pad rumble left over from a stun or death in the previous round.
        GamePad.SetVibration((PlayerIndex)playerModel.ControllerID, 0.0f, 0.0f);
        lastDieCoor = Vector2i.zero;
        lookAtCoor = Vector2i.zero;
        isStunned = false;
        transform.Find("Stunned").gameObject.SetActive(false);
        // Reset UI
        ShowActionIndicator(true, 0);
        ShowActionIndicator(true, 1);

        // Reset animation
        StopAllCoroutines();

        // StopAllCoroutines has just cut off any jump, stun or shield mid-way, so isJumping is
        // cleared again here and Rebind puts the Animator back to its default pose and parameters.
        anim.Rebind();

        isJumping = false;

        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = true;
        }
    }

    /// <summary>
    /// Runs the per-frame steps in a fixed order. CheckCollision comes first so MovementInput sees
    /// fresh blocker flags, and MovementInput comes before Rotate and Animate because both read the
    /// input and movement it writes.
    /// </summary>
    void Update()
    {
        // Recorded before the early returns, so it updates even while dead or while the map is
        // animating.
        lastPosition = rigid.position;

        if (MonoSingleton<Map>.Instance.MapAnimator.IsAnimating) return;

        if (dead)
        {
            return;
        }

		if (playerModel == null)
		{
			return;
		}

        // While the model's Shit flag is set, a bomb is attempted every frame, and SpawnBomb's
        // tile and limit checks keep it to one bomb per tile.
        if (playerModel.Shit)
        {
            SpawnBomb();
        }

        if (!isStunned && !isJumping)
        {
            CheckCollision();
            MovementInput();
			Rotate();
            Animate();
            KickBomb();
        }

        // Runs even while stunned or jumping. During a jump playerCoor already holds the landing
        // tile, so that tile is the one tested.
        CheckForDamage();

        if (Config.Instance.Vibration)
        {
        	SetVibration();
        }

        Debug.DrawRay(modelTransform.position, input, Color.red);
    }

    /// <summary>
    /// Rebuilds the twelve direction flags around playerCoor. playerCoor has not yet been updated
    /// for this frame, so the flags describe the tile held at the end of the last frame.
    /// </summary>
    void CheckCollision()
    {
        // The rays start half a unit above the model's origin. Rays and grid checks must agree
        // before a wall flag is set.
        Vector3 checkPos = modelTransform.position + Vector3.up * 0.5f;
        RaycastHit[] hits = new RaycastHit[1];

        up = !MonoSingleton<MapUtility>.Instance.CheckIfFree(playerCoor + Vector2i.up) && Physics.RaycastNonAlloc(checkPos, Vector3.forward, hits, 0.55f, rayCastMask) > 0;
        down = !MonoSingleton<MapUtility>.Instance.CheckIfFree(playerCoor + Vector2i.down) && Physics.RaycastNonAlloc(checkPos, -Vector3.forward, hits, 0.55f, rayCastMask) > 0;
        left = !MonoSingleton<MapUtility>.Instance.CheckIfFree(playerCoor + Vector2i.left) && Physics.RaycastNonAlloc(checkPos, -Vector3.right, hits, 0.55f, rayCastMask) > 0;
        right = !MonoSingleton<MapUtility>.Instance.CheckIfFree(playerCoor + Vector2i.right) && Physics.RaycastNonAlloc(checkPos, Vector3.right, hits, 0.55f, rayCastMask) > 0;

        upBomb = Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.up, "Bomb") != null;
        downBomb = Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.down, "Bomb") != null;
        leftBomb = Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.left, "Bomb") != null;
        rightBomb = Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.right, "Bomb") != null;

        upJump = !MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.up) && MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.up * 2);
        downJump = !MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.down) && MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.down * 2);
        leftJump = !MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.left) && MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.left * 2);
        rightJump = !MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.right) && MonoSingleton<MapUtility>.Instance.CheckForJump(playerCoor + Vector2i.right * 2);

        Debug.DrawRay(checkPos, Vector3.forward * 0.52f);
        Debug.DrawRay(checkPos, -Vector3.forward * 0.52f);
        Debug.DrawRay(checkPos, Vector3.right * 0.52f);
        Debug.DrawRay(checkPos, -Vector3.right * 0.52f);
    }

    /// <summary>
    /// Hands this player to the Bomb on each neighbour tile that was flagged as holding one.
    /// Whether a kick happens is decided in Bomb.CheckForKick.
    /// </summary>
    void KickBomb()
    {
        if (upBomb)
        {
            if (Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.up, "Bomb") != null)
            {
                Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.up, "Bomb").GetComponent<Bomb>().CheckForKick(this);
            }
        }

        if (downBomb)
        {
            if (Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.down, "Bomb") != null)
            {
                Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.down, "Bomb").GetComponent<Bomb>().CheckForKick(this);
            }
        }

        if (leftBomb)
        {
            if (Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.left, "Bomb") != null)
            {
                Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.left, "Bomb").GetComponent<Bomb>().CheckForKick(this);
            }
        }

        if (rightBomb)
        {
            if (Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.right, "Bomb") != null)
            {
                Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor + Vector2i.right, "Bomb").GetComponent<Bomb>().CheckForKick(this);
            }
        }
    }

    /// <summary>
    /// Applies explosion damage and falling for the tile the player stands on.
    /// </summary>
    void CheckForDamage()
    {
        // lastDieCoor stops one explosion tile from hitting again every frame while the player
        // stands on it. It is set after each hit and cleared once the tile holds no explosion, so a
        // later hit on the same tile counts again.
        bool onExplosion = MonoSingleton<MapUtility>.Instance.CheckIDOnCoor(playerCoor, "Explosion");
        if (onExplosion && lastDieCoor != playerCoor)
        {
            GetDamage(Singleton<MapStorage>.Instance.GetPrefAtCoor(playerCoor, "Explosion").GetComponent<Explosion>().Player);
            lastDieCoor = playerCoor;
        }
        else if (!onExplosion)
        {
            lastDieCoor = Vector2i.zero;
        }

        // A tile without a "Floor" object kills at once. The exception is the tile stored in
        // lastDieCoor, the tile where an explosion just hit.
        if (!MonoSingleton<MapUtility>.Instance.CheckIDOnCoor(playerCoor, "Floor") && lastDieCoor != playerCoor)
        {
            Die();
        }
    }

    /// <summary>
    /// Scans the 9 by 9 block around the player, skipping the player's own tile, and finds the
    /// smallest GetTileDistance to any tile with an explosion. Rumble strength is 0.025 × (10 −
    /// distance) on both motors, so an explosion at distance 1 gives 0.225 and one at distance 8
    /// gives 0.05. No explosion leaves distance at int.MaxValue, which turns rumble off.
    /// </summary>
    void SetVibration()
    {
        checkCoor = Vector2i.zero;
        int distance = int.MaxValue;
        int currentDistance = 0;

        for (int x = -4; x < 5; x++)
        {
            for (int y = -4; y < 5; y++)
            {
                if (x == 0 && y == 0) continue;

                checkCoor.x = playerCoor.x + x;
                checkCoor.y = playerCoor.y + y;

                currentDistance = MonoSingleton<MapUtility>.Instance.GetTileDistance(playerCoor, checkCoor);

                if (MonoSingleton<MapUtility>.Instance.CheckIDOnCoor(checkCoor, "Explosion") && distance > currentDistance)
                {
                    distance = currentDistance;
                }
            }
        }

        if (distance != int.MaxValue)
        {
            GamePad.SetVibration((PlayerIndex)playerModel.ControllerID, 0.025f * (10 - distance), 0.025f * (10 - distance));
        }
        else
        {
            GamePad.SetVibration((PlayerIndex)playerModel.ControllerID, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Works out this frame's walking step. It reads input into input, copies it to movement,
    /// zeroes any axis of movement that points into a wall or a bomb, and moves the Rigidbody by
    /// movement.
    /// </summary>
    void MovementInput()
    {
        // The tile is not updated while jumping, because Jump has already set playerCoor to the
        // landing tile.
        if (MonoSingleton<MapUtility>.Instance.GetGridCoorByWorldPos(modelTransform.position) != playerCoor && !isJumping)
        {
            playerCoor = MonoSingleton<MapUtility>.Instance.GetGridCoorByWorldPos(modelTransform.position);
        }

        input = Vector3.zero;

        if (playerModel.useXInput)
        {
            XinputControls();
        }
        else
        {
            UnityControls();
        }

        movement = input;

        if (right)
        {
            if (movement.x > 0)
            {
                movement.x = 0;
            }
        }

        if (left)
        {
            if (movement.x < 0)
            {
                movement.x = 0;
            }
        }

        if (up)
        {
            if (movement.z > 0)
            {
                movement.z = 0;
            }
        }

        if (down)
        {
            if (movement.z < 0)
            {
                movement.z = 0;
            }
        }

        // With a bomb beside the player, movement toward it continues until the absolute world
        // coordinate passes the absolute tile coordinate, and then that axis is zeroed.
        if (rightBomb)
        {
            if (Mathf.Abs(transform.position.x) > Mathf.Abs(playerCoor.x) && movement.x > 0)
            {
                movement.x = 0;
            }
        }

        if (leftBomb)
        {
            if (Mathf.Abs(transform.position.x) < Mathf.Abs(playerCoor.x) && movement.x < 0)
            {
                movement.x = 0;
            }
        }

        if (upBomb)
        {
            if (Mathf.Abs(transform.position.z) > Mathf.Abs(playerCoor.y) && movement.z > 0)
            {
                movement.z = 0;
            }
        }

        if (downBomb)
        {
            if (Mathf.Abs(transform.position.z) < Mathf.Abs(playerCoor.y) && movement.z < 0)
            {
                movement.z = 0;
            }
        }

        // Normalizing keeps diagonal and doubled input at unit length. Both keys, or the stick and
        // d-pad together, can give (1,0,1) or (0,0,2), and these become length 1 so diagonals are
        // no faster.
        input.Normalize();
        movement.Normalize();

        if (!isControllingBomb)
        {
            // Speed is moveSpeed plus half of playerModel.Speed. Speed 2 with the default 3 gives
            // 4 units per second.
            rigid.MovePosition(transform.position + movement * (playerModel.Speed * 0.5f + moveSpeed) * Time.deltaTime);
        }
    }

    /// <summary>
    /// Keyboard scheme. Opposite keys cancel to zero on their axis, and the actions use GetKeyDown,
    /// so each fires once per press.
    /// </summary>
    void UnityControls()
    {
        if (Input.GetKey(KeyCode.W))
        {
            input += Vector3.forward;
        }

        if (Input.GetKey(KeyCode.S))
        {
            input -= Vector3.forward;
        }

        if (Input.GetKey(KeyCode.A))
        {
            input -= Vector3.right;
        }

        if (Input.GetKey(KeyCode.D))
        {
            input += Vector3.right;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            SpawnBomb();
        }

        if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            if (actionAllowed[0])
            {
                StartCoroutine(StartSpecial(0));
            }
        }

        if (Input.GetKeyDown(KeyCode.LeftAlt))
        {
            if (actionAllowed[1])
            {
                StartCoroutine(StartSpecial(1));
            }
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            StartCoroutine(Jump());
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            BuildCrate();
        }


    }

    /// <summary>
    /// Gamepad scheme. The stick is read as a digital direction with a 0.1 dead zone, and stick and
    /// d-pad add together. Buttons act only on a Released-to-Pressed change against lastState.
    /// </summary>
    void XinputControls()
    {
        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).ThumbSticks.Left.Y > 0.1f)
        {
            input += Vector3.forward;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).ThumbSticks.Left.Y < -0.1f)
        {
            input -= Vector3.forward;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).ThumbSticks.Left.X < -0.1f)
        {
            input -= Vector3.right;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).ThumbSticks.Left.X > 0.1f)
        {
            input += Vector3.right;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).DPad.Up == ButtonState.Pressed)
        {
            input += Vector3.forward;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).DPad.Down == ButtonState.Pressed)
        {
            input -= Vector3.forward;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).DPad.Left == ButtonState.Pressed)
        {
            input -= Vector3.right;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).DPad.Right == ButtonState.Pressed)
        {
            input += Vector3.right;
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).Buttons.A == ButtonState.Pressed)
        {
            if (lastState.Buttons.A == ButtonState.Released)
            {
                SpawnBomb();
            }
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).Buttons.X == ButtonState.Pressed)
        {
            if (lastState.Buttons.X == ButtonState.Released && actionAllowed[0])
            {
                StartCoroutine(StartSpecial(0));
            }
        }

        if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).Buttons.B == ButtonState.Pressed)
        {
            if (lastState.Buttons.B == ButtonState.Released && actionAllowed[1])
            {
                StartCoroutine(StartSpecial(1));
            }
        }

		// The right trigger places a bomb only when it reaches exactly 1.0, after being below 1.0
		// in the previous state.
		if (GamePad.GetState((PlayerIndex)playerModel.ControllerID).Triggers.Right == 1.0f)
		{
			if (lastState.Triggers.Right < 1.0f)
            {
                SpawnBomb();
            }
        }

        // Must run after all the button checks above, because it is the "previous" state for the
        // next frame.
        lastState = GamePad.GetState((PlayerIndex)playerModel.ControllerID);
    }

    /// <summary>
    /// Turns the model and updates lookAtCoor. rotation keeps the last non-zero input, so the
    /// player keeps facing the same way when standing still.
    /// </summary>
    void Rotate()
    {
        if (input != Vector3.zero)
        {
            rotation = input;
        }

        // Kill half diagonals
        if (Mathf.Abs(rotation.z) != 1.0f)
        {
            rotation.z = 0.0f;
        }

        if (Mathf.Abs(rotation.x) != 1.0f)
        {
            rotation.x = 0.0f;
        }

        if (Mathf.Abs(rotation.z) + Mathf.Abs(rotation.x) > 1.0f)
        {
            if (left || right)
            {
                rotation.x = 0.0f;
            }

            if (up || down)
            {
                rotation.z = 0.0f;
            }
        }

        // Adding movement makes a diagonal press face the way the player actually moves. For
        // up-right with a wall on the right, rotation becomes 0 and movement becomes (0,0,1), so
        // the model faces up.
        rotation = rotation + movement;
        rotation.Normalize();

        if (rotation != Vector3.zero)
        {
            modelTransform.localRotation = Quaternion.LookRotation(rotation, Vector3.up);
        }

        if (Vector2i.FromDirectionVector3XZ(input) != Vector2i.zero)
        {
            lookAtCoor = playerCoor + Vector2i.FromDirectionVector3XZ(input);
        }
    }

    float animSpeed = 1.0f;

    /// <summary>
    /// running follows whether movement is non-zero. runSpeed is 1 plus the movement length times
    /// half of Speed, so walking with Speed 2 plays at 2.0 and standing plays at 1.0.
    /// </summary>
    void Animate()
    {
        if (movement.magnitude > 0.0f)
        {
            anim.SetBool(runningHash, true);
        }
        else
        {
            anim.SetBool(runningHash, false);
        }

        animSpeed = 1.0f + (movement.magnitude * playerModel.Speed * 0.5f);

        anim.SetFloat(speedHash, animSpeed);
        anim.SetBool(jumpHash, isJumping);
    }

    /// <summary>
    /// Runs the special action in slot index. The slot and its icon are disabled straight away. The
    /// cooldown wait happens only when the action succeeded, so a failed attempt re-enables the
    /// slot at once.
    /// </summary>
    IEnumerator StartSpecial(int index)
    {
        actionAllowed[index] = false;
        ShowActionIndicator(false, index);

        switch (playerModel.StartPowerUps[index])
        {
            case PowerUp.Football:
                if (kickedBomb != null)
                {
                    kickedBomb.Stop();
                    // Every cooldown uses ShieldCoolDown except Jump, which waits half of it.
                    yield return new WaitForSeconds(Config.Instance.ShieldCoolDown);
                }
                break;
            case PowerUp.Shield:
                if (!shieldActive)
                {
                    ShowShield(true);
                    shieldActive = true;
                    yield return new WaitForSeconds(Config.Instance.ShieldDuration);
                    ShowShield(false);
                    shieldActive = false;
                    yield return new WaitForSeconds(Config.Instance.ShieldCoolDown);
                }
                break;
            case PowerUp.Remote:
                // remoteAllowed is false during the cooldown, so bombs placed then go to
                // activeBombs with normal timers instead of waiting for a remote detonation.
                if (ExplodeAllBombs())
                {
                    remoteAllowed = false;
                    yield return new WaitForSeconds(Config.Instance.ShieldCoolDown);
                    remoteAllowed = true;
                }
                break;
            case PowerUp.Jump:
                if (CanJump())
                {
                    StartCoroutine(Jump());
                    yield return new WaitForSeconds(Config.Instance.ShieldCoolDown / 2.0f);
                }
                break;
            case PowerUp.Boxing:
                if (PunchOtherPlayer())
                {
                    yield return new WaitForSeconds(Config.Instance.ShieldCoolDown);
                }
                break;
            case PowerUp.Joystick:
                // SpawnBomb(true) adds the new bomb to the end of activeBombs, and ControlLastBomb
                // picks it up from there.
                if (SpawnBomb(true))
                {
                    StartCoroutine(ControlLastBomb());
                    yield return new WaitForSeconds(Config.Instance.ShieldCoolDown);
                }
                break;
            case PowerUp.BuildCrate:
                if (BuildCrate())
                {
                    yield return new WaitForSeconds(Config.Instance.ShieldCoolDown);
                }
                break;
        }

        actionAllowed[index] = true;
        ShowActionIndicator(true, index);
        yield return null;
    }

    /// <summary>
    /// A jump needs the player to be neither jumping nor stunned, with input pointing straight
    /// along one axis. The jump flag for that direction must also be set. Input that
    /// FromDirectionVector3XZ does not turn into one of the four unit directions returns false.
    /// </summary>
    bool CanJump()
    {
        if (isJumping) return false;
        if (isStunned) return false;

        if (Vector2i.FromDirectionVector3XZ(input) == Vector2i.right && rightJump)
        {
            return true;
        }

        if (Vector2i.FromDirectionVector3XZ(input) == Vector2i.left && leftJump)
        {
            return true;
        }

        if (Vector2i.FromDirectionVector3XZ(input) == Vector2i.up && upJump)
        {
            return true;
        }

        if (Vector2i.FromDirectionVector3XZ(input) == Vector2i.down && downJump)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Jumps two tiles in the input direction, checking CanJump again first because the E key
    /// starts this coroutine without checking.
    /// </summary>
    IEnumerator Jump()
    {
        if (!CanJump())
        {
            yield break;
        }

        isJumping = true;
        // The start and end points come from tile coordinates, not the current position, so the
        // landing is centred on the grid.
        Vector3 jumpStart = playerCoor.ToVector3XZ();
        Vector3 jumpEnd = jumpStart + Vector2i.FromDirectionVector3XZ(input).ToVector3XZ() * 2;
        playerCoor = MonoSingleton<MapUtility>.Instance.GetGridCoorByWorldPos(jumpEnd);
        Vector3 currentPos = Vector3.zero;
        float distance = float.MaxValue;
        float time = 0;
        // Kinematic mode stops gravity and collisions from acting on the body while the coroutine
        // moves the transform directly.
        rigid.isKinematic = true;

        while (distance > 0)
        {
			distance = Vector3.Distance(transform.position, jumpEnd);
			// time is half the remaining XZ distance, clamped to 0..1, and height is sin(π·time).
			// Two tiles away gives time 1 and height 0. One tile away gives 0.5 and height 1.
			// Landing gives 0 and height 0. Horizontal speed is 6 units per second.
			time = (Mathf.Abs(transform.position.x - jumpEnd.x) + Mathf.Abs(transform.position.z - jumpEnd.z)) * 0.5f;
			time = Mathf.Clamp01(time);
			currentPos = Vector3.MoveTowards(transform.position, jumpEnd, 6.0f * Time.deltaTime);
			currentPos.y = Mathf.Sin(Mathf.PI * time) * 1.0f;
			transform.position = currentPos;
            yield return null;
        }

        rigid.velocity = Vector3.zero;
        rigid.isKinematic = false;
        transform.position = jumpEnd;
        isJumping = false;
        yield return null;
    }

    /// <summary>
    /// Holds both motors at strenght for time seconds, then stops them. It does nothing when
    /// vibration is turned off in Config.
    /// </summary>
    IEnumerator Vibrate(float time, float strenght)
    {
        if (!Config.Instance.Vibration)
        {
            yield break;
        }

        while (time > 0.0f)
        {
            GamePad.SetVibration((PlayerIndex)playerModel.ControllerID, strenght, strenght);
            time -= Time.deltaTime;
            yield return null;
        }
        GamePad.SetVibration((PlayerIndex)playerModel.ControllerID, 0.0f, 0.0f);
        yield return null;
    }

    /// <summary>
    /// Always plays the punch animation. Any player on the same tile, or on the tile in front along
    /// rotation, is stunned for 2 seconds. Returns whether anyone was hit, so StartSpecial charges
    /// a cooldown only on a hit.
    /// </summary>
    bool PunchOtherPlayer()
    {
        List<PlayerModel> otherPlayerList = new List<PlayerModel>();
        anim.SetTrigger(punchHash);

        foreach (PlayerModel p in MonoSingleton<PlayerStorage>.Instance._players)
        {
            if (p.PlayerControl.playerCoor == playerCoor && p.PlayerControl != this)
            {
                otherPlayerList.Add(p);
            }

            if (p.PlayerControl.playerCoor == playerCoor + Vector2i.FromVector3XZ(rotation) && p.PlayerControl != this)
            {
                otherPlayerList.Add(p);
            }
        }

        foreach (PlayerModel p in otherPlayerList)
        {
            p.PlayerControl.StunPlayer(2);
        }

        if (otherPlayerList.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A time of 0 means Config's PlayerStunDuration. StartCoroutine runs Stun up to its first
    /// yield at once, so isStunned is set before this returns, and a second call in the same frame
    /// is ignored.
    /// </summary>
    public void StunPlayer(int time = 0)
    {
        if (isStunned) return;

        if (time == 0)
        {
            StartCoroutine(Stun(Config.Instance.PlayerStunDuration));
        }
        else
        {
            StartCoroutine(Stun(time));
        }
    }

    /// <summary>
    /// Sends this frame's input to the most recently added active bomb each frame until the bomb is
    /// destroyed. Unity's overloaded null check treats a destroyed object as null. While this runs,
    /// isControllingBomb stops the player from walking or placing bombs.
    /// </summary>
    IEnumerator ControlLastBomb()
    {
        Bomb controlBomb = activeBombs[activeBombs.Count - 1];

        while (controlBomb != null)
        {
            isControllingBomb = true;
            controlBomb.isControlledBomb = true;
            controlBomb.SetBombType(2);
            controlBomb.MoveBomb(input);
            yield return null;
        }

        isControllingBomb = false;
        yield return null;
    }

    /// <summary>
    /// An active shield or the post-stun immunity cancels the stun before any effect. Otherwise the
    /// player is frozen for time seconds with rumble at 0.25, then immune for 3 seconds.
    /// </summary>
    IEnumerator Stun(float time)
    {
        if (shieldActive) yield break;
        if (stunResistant) yield break;

        StartCoroutine(Vibrate(time, 0.25f));

        transform.Find("Stunned").gameObject.SetActive(true);
        isStunned = true;
        yield return new WaitForSeconds(time);
        transform.Find("Stunned").gameObject.SetActive(false);
        isStunned = false;
        stunResistant = true;
        yield return new WaitForSeconds(3.0f);
        stunResistant = false;
        yield return null;
    }

    /// <summary>
    /// Places a bomb on the player's tile with the normal or the control timer. Returns whether a
    /// bomb was placed.
    /// </summary>
    bool SpawnBomb(bool isControlBomb = false)
    {
        // Fails on a tile that already has a bomb, at or past the bomb limit, or while steering a bomb.
        // Each fail happens before currentBombs is increased.
        if (MonoSingleton<MapUtility>.Instance.GetWorldTileAt(playerCoor, TerrainType.Bomb) != null)
        {
            return false;
        }

        if (playerModel.Bombs <= currentBombs)
        {
            return false;
        }

        if (isControllingBomb)
        {
            return false;
        }

        currentBombs++;
        Bomb bomb;

        if (!isControlBomb)
        {
            bomb = MonoSingleton<MapUtility>.Instance.SpawnBomb(playerCoor, playerModel, Config.Instance.BombTimer);
        }
        else
        {
            bomb = MonoSingleton<MapUtility>.Instance.SpawnBomb(playerCoor, playerModel, Config.Instance.ControlBombTimer);
        }

        // With the Remote stat on and remoteAllowed set, a normal bomb is coloured red and given
        // type 1 so it waits for ExplodeAllBombs. A control bomb always goes to activeBombs.
        if (remoteAllowed && Model.Remote && !isControlBomb)
        {
            bomb.GetComponentInChildren< Renderer>().material.color = Color.red;
            bomb.SetBombType(1);
            remoteBombs.Add(bomb);
        }
        else
        {
            activeBombs.Add(bomb);
        }

        return true;
    }

    /// <summary>
    /// Fails when the Remote stat is off or currentBombs is 0. Otherwise every remote bomb that
    /// still exists explodes now, and the list is emptied, so bombs already gone are skipped and
    /// dropped.
    /// </summary>
    bool ExplodeAllBombs()
    {
        if (!Model.Remote)
        {
            return false;
        }

        if (currentBombs == 0)
        {
            return false;
        }

        foreach (Bomb b in remoteBombs)
        {
            if (b != null)
            {
                b.ExplodeNow();
            }
        }

        remoteBombs.Clear();
        return true;
    }

    /// <summary>
    /// Places a crate on the tile in front only if the grid reports it free. The result tells
    /// StartSpecial whether to run the cooldown.
    /// </summary>
    bool BuildCrate()
    {
        if (MonoSingleton<MapUtility>.Instance.CheckIfFree(lookAtCoor))
        {
            MonoSingleton<MapUtility>.Instance.SpawnCrate(lookAtCoor);
            return true;
        }

        return false;
    }

    public void ShowShield(bool state)
    {
        transform.Find("Shield").gameObject.SetActive(state);
    }

    public void ShowActionIndicator(bool state, int index)
    {
        // The name is built from index, so only indexes with a matching child, Action0 or Action1,
        // work here.
        transform.Find("Action" + index).gameObject.SetActive(state);
    }

    /// <summary>
    /// Removes one life unless the shield is up. When lives reach 0 or below, the explosion's owner
    /// gets a frag unless it is this player's own model, power-ups are dropped, and the player
    /// dies.
    /// </summary>
    void GetDamage (PlayerModel otherPlayer)
    {
        if (shieldActive)
        {
            return;
        }

        playerModel.Lives--;
        lastDieCoor = Vector2i.zero;

        if (playerModel.Lives <= 0)
        {
            if (otherPlayer != this.Model)
            {
                otherPlayer.Frags++;
            }

            DropPowerUps();
            Die();
        }
    }

    /// <summary>
    /// Runs once per life, because dead makes repeat calls return. Clearing the constraints and
    /// adding an explosion force at the tile sends the body tumbling.
    /// </summary>
    public void Die()
    {
        if (dead) return;

        rigid.constraints = RigidbodyConstraints.None;
        rigid.AddExplosionForce(1000.0f, playerCoor.ToVector3XZ(), 20.0f, 4.0f);
        dead = true;
        if (playerModel.useXInput)
        {
            StartCoroutine(Vibrate(1.0f, 1.0f));
        }
        // dead is already true here, so the win check sees this player as dead.
        MonoSingleton<GameManager>.Instance.CheckForWin();
        StartCoroutine(Deactivate());
    }

    /// <summary>
    /// Waits one second so the death tumble can be seen, then stops rumble and deactivates the
    /// player object.
    /// </summary>
    private IEnumerator Deactivate()
    {
        yield return new WaitForSeconds(1.0f);
        GamePad.SetVibration((PlayerIndex)playerModel.ControllerID, 0.0f, 0.0f);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Collects each stat above 1 as a power-up. It then drops a random remaining one on each free
    /// neighbour in the order right, left, top, bottom, and stops once none are left. With Speed 3,
    /// Range 1 and Bombs 2, the pool is Speed and Bomb, so if right and left are free both are
    /// dropped there and top gets nothing.
    /// </summary>
    void DropPowerUps()
    {
        List<PowerUp> powerUps = new List<PowerUp>();

        if (Model.Speed > 1)
        {
            powerUps.Add(PowerUp.Speed);
        }

        if (Model.Range > 1)
        {
            powerUps.Add(PowerUp.Flame);
        }

        if (Model.Bombs > 1)
        {
            powerUps.Add(PowerUp.Bomb);
        }

        int currentPowerup = 0;

        if (MonoSingleton<MapUtility>.Instance.CheckFreeInDirection(playerCoor, Direction.Right))
        {
            if (powerUps.Count == 0)
            {
                return;
            }

            currentPowerup = UnityEngine.Random.Range(0, powerUps.Count);
            MonoSingleton<GameManager>.Instance.SpawnPowerUp(playerCoor.ToVector3XZ() + Vector3.right, powerUps[currentPowerup]);
            powerUps.RemoveAt(currentPowerup);
        }

        if (MonoSingleton<MapUtility>.Instance.CheckFreeInDirection(playerCoor, Direction.Left))
        {
            if (powerUps.Count == 0)
            {
                return;
            }

            currentPowerup = UnityEngine.Random.Range(0, powerUps.Count);
            MonoSingleton<GameManager>.Instance.SpawnPowerUp(playerCoor.ToVector3XZ() - Vector3.right, powerUps[currentPowerup]);
            powerUps.RemoveAt(currentPowerup);
        }

        if (MonoSingleton<MapUtility>.Instance.CheckFreeInDirection(playerCoor, Direction.Top))
        {
            if (powerUps.Count == 0)
            {
                return;
            }

            currentPowerup = UnityEngine.Random.Range(0, powerUps.Count);
            MonoSingleton<GameManager>.Instance.SpawnPowerUp(playerCoor.ToVector3XZ() + Vector3.forward, powerUps[currentPowerup]);
            powerUps.RemoveAt(currentPowerup);
        }

        if (MonoSingleton<MapUtility>.Instance.CheckFreeInDirection(playerCoor, Direction.Bottom))
        {
            if (powerUps.Count == 0)
            {
                return;
            }

            currentPowerup = UnityEngine.Random.Range(0, powerUps.Count);
            MonoSingleton<GameManager>.Instance.SpawnPowerUp(playerCoor.ToVector3XZ() - Vector3.forward, powerUps[currentPowerup]);
            powerUps.RemoveAt(currentPowerup);
        }
    }

    /// <summary>
    /// Stops rumble if the object is destroyed while a vibration is running. Without a model there
    /// is no controller to address.
    /// </summary>
    void OnDestroy()
    {
		if (playerModel == null) return;
        GamePad.SetVibration((PlayerIndex)playerModel.ControllerID, 0.0f, 0.0f);
    }

    /// <summary>
    /// Editor drawing: yellow is the current tile, magenta is the look-at tile, red marks wall
    /// flags and green marks jump targets. The half-unit offset centres each cube on a tile whose
    /// coordinate is its corner.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(playerCoor.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);

        Gizmos.color = Color.magenta;
        Gizmos.DrawWireCube(lookAtCoor.ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);

        Gizmos.color = Color.red;

        if (up)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.up).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        if (down)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.down).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        if (left)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.left).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        if (right)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.right).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        Gizmos.color = Color.green;

        if (upJump)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.up * 2).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        if (downJump)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.down * 2).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        if (leftJump)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.left * 2).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }

        if (rightJump)
        {
            Gizmos.DrawWireCube((playerCoor + Vector2i.right * 2).ToVector3XZ() + Vector3.one * 0.5f, Vector3.one);
        }
    }

    // Bounce method
    public static float Bounce(float x)
    {
        // A sine whose frequency grows with (x + 1)², scaled by (1 − x) and made non-negative. It
        // is 0 at x = 1, and at x = 0 it is |sin(6.28)|, about 0.003.
        return Mathf.Abs(Mathf.Sin(6.28f * (x + 1f) * (x + 1f)) * (1f - x));
    }
}
