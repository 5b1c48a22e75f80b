// The editor's part: the prefabs and the scene objects that the scripts look up or reference,
// built in code. The example and the tests load the scene from here.
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using QuadaTix.TinyLytics;
using QuadaTixInternal.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class ArenaScene
{
    /// <summary>
    /// Player objects go on layer 8; the bomb's layerMask is built from it as 1 &lt;&lt; 8 = 256,
    /// so the bomb's checks see players only.
    /// </summary>
    public const int PlayerLayer = 8;
    /// <summary>
    /// Solid prefabs go on layer 9, and the player's rayCastMask is 1 &lt;&lt; 9 = 512, so its ray
    /// casts hit only those.
    /// </summary>
    public const int WallLayer = 9;

    public static AnalyticsServer Analytics { get; private set; }
    public static Button StartButton { get; private set; }

    /// <summary>
    /// Null until the first Load, and it doubles as the marker that the one-time work (prefabs,
    /// analytics server, proxy) has run. Keys are prefab names, which equal each Pref.ID.
    /// </summary>
    static Dictionary<string, GameObject> prefabs;

    /// <summary>
    /// Each call builds and wires a new set of scene objects. Only the first call also builds and
    /// registers the prefabs and starts the analytics server; later calls reuse them.
    /// </summary>
    public static void Load()
    {
        if (prefabs == null)
        {
            BuildPrefabs();
            Analytics = AnalyticsServer.Start();
            // Points the process-wide default proxy at the local analytics server's port, so
            // HttpClient instances that use the default proxy, as RequestManager's do, send their
            // requests through it.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Analytics.Port);
        }

        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();

        var config = new GameObject("Config").AddComponent<Config>();
        config.bombPrefab = prefabs["Bomb"];
        config.ControlBombTimer = 5f;
        config.BombBlastDuration = 0.5f;
        config.BombMovementSpeed = 5f;
        config.MaxDelayTime = 0.5f;
        config.SpawnHeight = 5f;
        config.WinsNeeded = 3;
        config.RandomStartPosEveryRound = true;
        config.dropChance = 30;
        config.allowedPowerUps = new List<PowerUp> { PowerUp.Flame, PowerUp.Bomb, PowerUp.Speed, PowerUp.Football, PowerUp.Remote, PowerUp.Shield };
        config.DestroyPowerUps = true;
        config.Vibration = true;
        config.ShieldDuration = 3f;
        config.ShieldCoolDown = 5f;
        config.PlayerStunDuration = 2f;
        // Adds one empty sprite per PowerUp value, in the enum's order, filling powerUpSprites for
        // GetSpriteOfPowerUp to index into.
        foreach (PowerUp powerUp in System.Enum.GetValues(typeof(PowerUp)))
        {
            config.powerUpSprites.Add(new Sprite());
        }
        new GameObject("GameConfig").AddComponent<GameConfig>();

        var world = new GameObject("World").transform;
        new GameObject("Items");
        var map = new GameObject("Map");
        // Map's WorldContainer field is non-public, so it is set through reflection; if GetField
        // found no such field it would return null, and SetValue would then throw.
        typeof(Map).GetField("WorldContainer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map.AddComponent<Map>(), world);
        map.AddComponent<MapUtility>();
        map.AddComponent<MapControl>();
        // A thin 200 by 200 box collider centred 0.05 below the origin, so its top face lies
        // exactly at y = 0 (-0.05 + 0.1 / 2).
        var plane = new GameObject("ControlPlane");
        plane.transform.position = new Vector3(0, -0.05f, 0);
        plane.AddComponent<BoxCollider>().size = new Vector3(200, 0.1f, 200);

        var ui = new GameObject("UIManager");
        var uiManager = ui.AddComponent<UIManager>();
        uiManager.MatchSettings = Child(ui, "MatchSettings");
        uiManager.InGame = Child(ui, "InGame");
        uiManager.ServerMessage = Child(ui, "ServerMessage");
        // Only the match settings panel starts visible; the other two panels exist but stay hidden
        // until they are switched on.
        uiManager.InGame.SetActive(false);
        uiManager.ServerMessage.SetActive(false);

        var gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.map = Child(uiManager.MatchSettings, "MapDropdown").AddComponent<Dropdown>();
        gameManager.map.options.Add(new Dropdown.OptionData("Arena"));
        gameManager.playerScores = new List<Text>();
        // Four score slots, one for each player added below; each Text sits on a child of an Image
        // named Score0 to Score3.
        for (int i = 0; i < 4; i++)
        {
            var image = Child(uiManager.InGame, "Score" + i);
            image.AddComponent<Image>();
            gameManager.playerScores.Add(Child(image, "Text").AddComponent<Text>());
        }
        gameManager.WinText = Child(uiManager.ServerMessage, "WinText").AddComponent<Text>();
        gameManager.roundTimer = uiManager.InGame.AddComponent<RoundTimer>();
        gameManager.SuddenDeathLayer = Child(uiManager.InGame, "SuddenDeathLayer").transform;
        gameManager.SuddenDeathLayer.gameObject.SetActive(false);
        gameManager.PowerUpToggles = new List<Toggle>();
        // One toggle per allowed power-up, named after it (e.g. "FlameToggle") and switched on.
        // They are added in allowedPowerUps order, so PowerUpToggles[i] matches
        // allowedPowerUps[i].
        foreach (var powerUp in config.allowedPowerUps)
        {
            var toggle = Child(uiManager.MatchSettings, powerUp + "Toggle").AddComponent<Toggle>();
            toggle.isOn = true;
            gameManager.PowerUpToggles.Add(toggle);
        }

        StartButton = Child(uiManager.MatchSettings, "Start").AddComponent<Button>();
        // Listeners run in the order they were added: StartMatch first, then the settings panel is
        // hidden.
        StartButton.onClick.AddListener(gameManager.StartMatch);
        StartButton.onClick.AddListener(() => uiManager.Switch(Layer.MatchSettings, UIAction.Hide));
        var slider = Child(uiManager.MatchSettings, "Rounds").AddComponent<Slider>();
        // The Rounds slider goes up to 9, SliderToText links it to its input field, and the field
        // starts at "3", the same count as WinsNeeded.
        slider.maxValue = 9;
        var field = Child(slider.gameObject, "Field").AddComponent<InputField>();
        field.text = "3";
        slider.gameObject.AddComponent<SliderToText>().inputfield = field;
        var unitButton = Child(uiManager.MatchSettings, "Unit").AddComponent<Button>();
        unitButton.gameObject.AddComponent<ChooseUnitButton>().UnitID = "Bomber";
        // Links the three settings controls into a vertical chain, with Start above Rounds above
        // Unit, so selection can step between them.
        StartButton.selectOnDown = slider;
        slider.selectOnUp = StartButton;
        slider.selectOnDown = unitButton;
        unitButton.selectOnUp = slider;

        var players = new GameObject("PlayerStorage").AddComponent<PlayerStorage>();
        players.playerPrefab = prefabs["Player"];
        // Builds four players, named "Player 1" to "Player 4", with controller IDs 0 to 3. Only
        // the first has useXInput off, and each starts with the power-up pair at its own index in
        // specials.
        Color[] colors = { Color.red, Color.blue, Color.green, Color.yellow };
        PowerUp[][] specials =
        {
            new[] { PowerUp.Shield, PowerUp.Remote },
            new[] { PowerUp.Boxing, PowerUp.Jump },
            new[] { PowerUp.Joystick, PowerUp.BuildCrate },
            new[] { PowerUp.Football, PowerUp.Shield }
        };
        for (int i = 0; i < 4; i++)
        {
            players._players.Add(new PlayerModel { Name = "Player " + (i + 1), Color = colors[i], ControllerID = i, useXInput = i > 0, StartPowerUps = specials[i] });
        }

        var events = new GameObject("EventSystem");
        // Start is the selected object when the scene opens.
        events.AddComponent<EventSystem>().SetSelectedGameObject(StartButton.gameObject);
        events.AddComponent<XinputToEventSystem>().forceSelectedButton = true;

        var analytics = new GameObject("TinyLytics").AddComponent<TinyLytics>();
        analytics.ProductHash = "arena";
        analytics.RunInEditor = true;
    }

    /// <summary>
    /// With worldPositionStays false, the child's local transform stays at zero, so it sits at its
    /// parent's position until a caller sets a local offset.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // Registered under Prefabs/<ID> before anything touches MapStorage, whose constructor loads them.
    static void BuildPrefabs()
    {
        // Prefab names each GameObject after its ID and registers it, so the dictionary key, the
        // GameObject name and Pref.ID agree. Bomb and Player are built by hand below and
        // registered the same way.
        prefabs = new Dictionary<string, GameObject>();
        Prefab("Floor", TerrainType.Free);
        Prefab("Wall", TerrainType.Undestroyable, true);
        Prefab("InvisibleBlock", TerrainType.Undestroyable, true);
        Prefab("Crate", TerrainType.Destroyable, true).AddComponent<BoxPhysicsTest>();
        // Only crates have SpawnPowerUps set; the special box is also destroyable but leaves that
        // flag off.
        prefabs["Crate"].GetComponent<Pref>().SpawnPowerUps = true;
        Prefab("SpecialBox", TerrainType.Destroyable, true);
        Prefab("Spawn", TerrainType.Free).AddComponent<SpawnPref>();
        Prefab("PowerUp", TerrainType.PowerUp).AddComponent<PowerUpPref>();
        Prefab("Explosion", TerrainType.Free).AddComponent<Explosion>();

        var bomb = new GameObject("Bomb");
        var model = Child(bomb, "Model");
        // Positions are cell corners, so the 0.5 offsets on models and colliders centre them in
        // their unit cell; a bomb at (2, 0, 3) shows its model at (2.5, 0, 3.5).
        model.transform.localPosition = new Vector3(0.5f, 0, 0.5f);
        for (int i = 0; i < 3; i++)
        {
            Child(model, "Type" + i).AddComponent<Renderer>();
        }
        bomb.AddComponent<Pref>().ID = "Bomb";
        bomb.GetComponent<Pref>().TerrainType = TerrainType.Bomb;
        bomb.AddComponent<Bomb>().layerMask = 1 << PlayerLayer;
        var trigger = bomb.AddComponent<BoxCollider>();
        trigger.center = new Vector3(0.5f, 0.5f, 0.5f);
        // Being a trigger, the bomb's collider reports overlaps without blocking movement.
        trigger.isTrigger = true;
        Register(bomb);

        var player = new GameObject("Player");
        player.layer = PlayerLayer;
        var body = Child(player, "Model");
        body.transform.localPosition = new Vector3(0.5f, 0, 0.5f);
        body.AddComponent<Renderer>().material = new Material("_Body");
        body.AddComponent<Animator>();
        for (int i = 0; i < 2; i++)
        {
            Child(Child(player, "Action" + i), "Icon").AddComponent<SpriteRenderer>();
        }
        Child(player, "Shield").AddComponent<Renderer>().gameObject.SetActive(false);
        Child(player, "Stunned").SetActive(false);
        player.AddComponent<PlayerControl>().rayCastMask = 1 << WallLayer;
        // Freezing rotation lets collisions move the player but never tip it over or turn it.
        player.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
        var box = player.AddComponent<BoxCollider>();
        box.center = new Vector3(0.5f, 0.5f, 0.5f);
        // The box is 0.6 wide on x and z, narrower than the 1-unit cell, and centred at 0.5 like
        // the other colliders, leaving 0.2 free on each side.
        box.size = new Vector3(0.6f, 1, 0.6f);
        Register(player);
    }

    /// <summary>
    /// Non-solid pieces get no collider and keep the default layer; solid ones get layer 9 and a
    /// unit box collider filling their cell.
    /// </summary>
    static GameObject Prefab(string id, TerrainType terrainType, bool solid = false)
    {
        var go = new GameObject(id);
        var pref = go.AddComponent<Pref>();
        pref.ID = id;
        pref.TerrainType = terrainType;
        if (solid)
        {
            go.layer = WallLayer;
            go.AddComponent<BoxCollider>().center = new Vector3(0.5f, 0.5f, 0.5f);
        }
        return Register(go);
    }

    static GameObject Register(GameObject prefab)
    {
        // A repeated name overwrites the dictionary entry. The host path joins PrefabPath and the
        // name, e.g. "Prefabs/Crate".
        prefabs[prefab.name] = prefab;
        Host.RegisterPrefab(Config.PrefabPath + "/" + prefab.name, prefab);
        return prefab;
    }
}
