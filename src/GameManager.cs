/*
 * Runs a match as a chain of rounds. StartMatch builds the chosen map and starts StartRound, which
 * waits for the tile drop animation, spawns players and starts the round timer. CheckForWin is
 * called from outside and counts the living players. With one or none left it starts
 * EndRoundCheck, which scores the round, looks for a match winner, and then either returns to the
 * match settings or rebuilds the map and starts the next round. SuddenDeath starts at the timer
 * threshold, on F1, or when two players are left, and clears the floor ring by ring. The flags
 * roundRunning and suddenDeathRunning gate these entry points.
 */
using UnityEngine;
using UnityEngine.UI;
using QuadaTix.Framework;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameManager : MonoSingleton<GameManager>
{
    /// <summary>
    /// The selected option's text becomes mapName, which StartMatch reads once and every later
    /// rebuild in the match reuses.
    /// </summary>
    public Dropdown map;

    public List<Text> playerScores;
    public Text WinText;
    public RoundTimer roundTimer;
    public Transform SuddenDeathLayer;
    public List<Toggle> PowerUpToggles;

    /// <summary>
    /// Set when StartRound has spawned the players, and cleared by EndRoundCheck after its 2 s wait
    /// or by Escape. While it is false, CheckForWin, F1 and the timer check do nothing.
    /// </summary>
    private bool roundRunning;
    /// <summary>
    /// Keeps Update and CheckForWin from starting a second SuddenDeath while one is active. It is
    /// cleared only at round end or on Escape.
    /// </summary>
    private bool suddenDeathRunning;
    private bool hasWinner;

    /// <summary>
    /// Written by CheckForWin and read by EndRoundCheck to choose between a win and a draw.
    /// </summary>
    private int alivePlayers;
    private int round;

    /// <summary>
    /// The last living player in list order as of the latest CheckForWin. EndRoundCheck credits
    /// this player with the round and may then overwrite it with the match winner.
    /// </summary>
    private PlayerModel lastplayer;

    /// <summary>
    /// Handle to the latest SuddenDeath, which EndRoundCheck stops so the floor is no longer
    /// cleared once the round is decided.
    /// </summary>
    private Coroutine countdownCoroutine;
    /// <summary>
    /// Together with currentEndroundCheck, this lets a draw override a win. The last two players
    /// die one after the other, and the first death starts check A for one survivor. The second
    /// death moves A into lastEndRoundCheck and starts check B with zero alive, which stops A
    /// during its 0.25 s wait.
    /// </summary>
    private Coroutine lastEndRoundCheck;
    private Coroutine currentEndroundCheck;

    string mapName;

	private void Start ()
    {
	}


	private void Update ()
    {
        // F1 forces sudden death during a round. It is ignored while one is already running.
        if (Input.GetKeyDown(KeyCode.F1) && roundRunning)
        {
            if (suddenDeathRunning)
            {
                return;
            }

            countdownCoroutine = StartCoroutine(SuddenDeath());
        }
        
        // Escape aborts the match. StopAllCoroutines ends every coroutine on this component: the
        // round, the end checks, sudden death and message display. The map and players are then
        // reset and the match settings shown.
        if (Input.GetKeyDown(KeyCode.Escape) && roundRunning)
        {
            StopAllCoroutines();
            roundRunning = false;
            suddenDeathRunning = false;
            SuddenDeathLayer.gameObject.SetActive(false);
            Map.Instance.ResetMap();
            PlayerStorage.Instance.DespawnPlayers();
            PlayerStorage.Instance.ResetPlayers();
            UIManager.Instance.Switch(Layer.InGame, UIAction.Hide);
            UIManager.Instance.Switch(Layer.MatchSettings, UIAction.Show);
        }

        // This runs every frame. The suddenDeathRunning check starts SuddenDeath only once after
        // the timer drops to the threshold.
        if (roundTimer.SecondsLeft <= Config.Instance.SecondsLeftCountdownStart && roundRunning && !suddenDeathRunning)
        {
            countdownCoroutine = StartCoroutine(SuddenDeath());
        }

    }

    public void StartMatch()
    {
        // Reseeds UnityEngine.Random with a value drawn from its own current state, in the range
        // 12345 to 99998, since the int upper bound is exclusive.
        int seed = UnityEngine.Random.Range(12345, 99999);
        UnityEngine.Random.InitState(seed);

        mapName = map.options[map.value].text;

        // Clears whatever the previous match left before the new map's tiles are loaded.
        Map.Instance.ResetMap();
        
        Map.Instance.BuildMap(mapName);

        // StartRound runs up to its first yield now and keeps yielding while the tiles started by
        // BuildMap are still falling.
        StartCoroutine(StartRound());

        UIManager.Instance.Switch(Layer.InGame, UIAction.Show);
        UpdateScoreBoard();
        round = 0;
    }

    /// <summary>
    /// Pairs shuffled spawn positions with players by index. With 4 spawns and 2 players, the
    /// players get positions[0] and positions[1] and the other spawns stay unused. Players beyond
    /// the spawn count and null slots keep their old startPosition.
    /// </summary>
    private void SetStartPositions()
    {
        print("set start positions");

        List<Vector2i> positions = Map.Instance.GetSpawnPositions(true);
        List<PlayerModel> players = PlayerStorage.Instance._players;

        for (int i = 0; i < positions.Count; i++)
        {
            if (i >= players.Count)
            {
                break;
            }

            if (players[i] != null)
            {
                players[i].startPosition = positions[i];
            }
        }
    }

    private IEnumerator StartRound()
    {
        // Players are spawned only once every tile has reached its rest height.
        while (Map.Instance.MapAnimator.IsAnimating)
        {
            yield return null;
        }

        round++;
        print("Round started " + round);

        // Later rounds keep these unless EndRoundCheck draws new ones (RandomStartPosEveryRound).
        if (round == 1)
        {
            SetStartPositions();
        }

        PlayerStorage.Instance.SpawnAllPlayers();

        // RoundTime is multiplied by 60, so a setting of 3 is passed as 180.
        roundTimer.StartRoundTimer(DateTime.Now, Config.Instance.RoundTime * 60);

        roundRunning = true;

        // Clears the end-round handles, so the first EndRoundCheck of this round has no earlier
        // check to stop.
        lastEndRoundCheck = null;
        currentEndroundCheck = null;

        yield return null;
    }

    private IEnumerator EndRoundCheck()
    {
        print("EndRound " + alivePlayers);
        string message = string.Empty;

        // Stops the floor clearing so it cannot destroy tiles or kill players once the round is
        // being decided.
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
        }

        if (alivePlayers == 1)
        {
            // This 0.25 s pause is the window in which a zero-alive check can stop this coroutine
            // before the point is given.
            yield return new WaitForSeconds(0.25f);

            if (lastplayer != null)
            {
                lastplayer.Score++;
                message = ">>>>>>>>>>>>>>>>>>>>>>>>>>> WIN: " + lastplayer.Name;
            }            
        }
        else if(alivePlayers == 0)
        {
            // Stops the one-survivor check still in its pause, so only the draw is counted.
            if (lastEndRoundCheck != null)
            {
                StopCoroutine(lastEndRoundCheck);
            }

            message = ">>>>>>>>>>>>>>>>>>>>>>>>>>> DRAW";
        }


        // Uses scaled time, so the pause is measured with Time.timeScale as it stands at this
        // point.
        yield return new WaitForSeconds(2f);
        roundRunning = false;
        suddenDeathRunning = false;
        SuddenDeathLayer.gameObject.SetActive(false);

        UpdateScoreBoard();

        // The message stays empty when one player was alive but lastplayer was null.
        StartCoroutine(ShowMessage(3f, message));

        hasWinner = false;
        // Every player at or above WinsNeeded counts as a winner, by Frags when KillsDecide is set
        // and by Score otherwise. When several qualify, the last one in list order is named. With
        // WinsNeeded 3 and two players at 3, the second player wins.
        foreach (var player in PlayerStorage.Instance.GetPlayerModels())
        {
            if (Config.Instance.KillsDecide)
            {
                if (player.Frags >= Config.Instance.WinsNeeded)
                {
                    lastplayer = player;
                    hasWinner = true;
                }
            }
            else
            {
                if (player.Score >= Config.Instance.WinsNeeded)
                {
                    lastplayer = player;
                    hasWinner = true;
                }
            }
        }

        print("reset map");
        // The map is cleared and the players despawned in both outcomes. Only the branch below
        // decides whether the map is built again.
        Map.Instance.ResetMap();
        PlayerStorage.Instance.DespawnPlayers();

        if (hasWinner)
        {
            StartCoroutine(ShowMessage(3f, lastplayer.Name + " wins the match!"));

            UIManager.Instance.Switch(Layer.MatchSettings, UIAction.Show);
            // Players are reset only when the match ends, so Score and Frags carry over from round
            // to round.
            PlayerStorage.Instance.ResetPlayers();
        }
        else
        {
            print("rebuild map "+alivePlayers);
            // The same map is rebuilt, and its tiles start falling right away.
            Map.Instance.BuildMap(mapName);
            // Without RandomStartPosEveryRound, players keep the positions drawn in round 1.
            if (Config.Instance.RandomStartPosEveryRound)
            {
                SetStartPositions();
            }

            UIManager.Instance.Switch(Layer.InGame, UIAction.Show);

            // WaitForSeconds uses scaled time, and ShowMessage has set timeScale to 0. This wait
            // therefore runs only after the 3 s message ends. The tile drop also uses
            // Time.deltaTime and stays paused during the message.
            yield return new WaitForSeconds(1f);
            StartCoroutine(StartRound());
        }

        yield return null;
    }

    /// <summary>
    /// Blinks the layer three times, 0.5 s off and 0.5 s on, for 3 s in all. It then removes floor
    /// tiles ring by ring from the outside in. Each removal also destroys everything else in that
    /// cell, kills any player standing there and leaves an InvisibleBlock.
    /// </summary>
    private IEnumerator SuddenDeath()
    {
        print("SUDDEN DEATH!");
        suddenDeathRunning = true;
        SuddenDeathLayer.gameObject.SetActive(true);

        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForSeconds(0.5f);
            SuddenDeathLayer.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.5f);
            SuddenDeathLayer.gameObject.SetActive(true);
        }

        // The two passes find the floor's bounding box, which the ring loops below walk inward
        // from.
        List<Pref> floorTiles = MapStorage.Instance.GetAllPrefsWithID("Floor");

        int minX = int.MaxValue;
        int minZ = int.MaxValue;
        int maxX = 0;
        int maxZ = 0;
        int tileCount = floorTiles.Count;

        for (int i = 0; i < floorTiles.Count; i++)
        {
            if (floorTiles[i].Position.x <= minX)
            {
                minX = floorTiles[i].Position.x;
            }

            if (floorTiles[i].Position.y <= minZ)
            {
                minZ = floorTiles[i].Position.y;
            }
        }

        for (int i = 0; i < floorTiles.Count; i++)
        {
            if (floorTiles[i].Position.x >= maxX)
            {
                maxX = floorTiles[i].Position.x;
            }

            if (floorTiles[i].Position.y >= maxZ)
            {
                maxZ = floorTiles[i].Position.y;
            }
        }

        // Spreads the removal over SecondsLeftCountdownStart. With 30 s and 120 floor tiles, each
        // removal waits 0.25 s. Cells without floor cost no wait.
        WaitForSeconds wait = new WaitForSeconds((float)Config.Instance.SecondsLeftCountdownStart / tileCount);

        // Pass i clears the ring i cells in from the edges, in four sweeps. The top row at maxZ -
        // i runs left to right. The right column at maxX - i runs down to just above minZ. The
        // bottom row at minZ + i runs right to left. The left column at minX + i runs upward. At
        // most 50 passes run.
        for (int i = 0; i < 50; i++)
        {            
            for (int x = minX; x < maxX + 1; x++)
            {
                Vector2i tileCoor;
                Pref currentPref;
                tileCoor.x = x;
                tileCoor.y = maxZ - i;
                currentPref = MapStorage.Instance.GetPrefAtCoor(tileCoor, "Floor");
                if (currentPref != null)
                {
                    // The floor goes first. The rest of the cell's contents are then looked up and
                    // destroyed.
                    MapStorage.Instance.Destroy(currentPref);

                    var otherPrefs = MapStorage.Instance.GetAllPrefsAtCoor(tileCoor);
                    foreach (var pref in otherPrefs)
                    {
                        MapStorage.Instance.Destroy(pref);
                    }

                    // Counts only floor tiles that were actually removed, so reaching 0 means the
                    // whole floor is gone.
                    tileCount--;

                    PlayerModel player = PlayerStorage.Instance.GetPlayerAtPos(tileCoor);

                    if (player != null)
                    {
                        // A player on a removed tile dies, and that death can in turn trigger
                        // CheckForWin.
                        player.PlayerControl.Die();
                    }

                    // Fills the cleared cell with an InvisibleBlock.
                    MapUtility.Instance.Instantiate("InvisibleBlock", tileCoor.ToVector3XZ(), MapUtility.Instance.WorldContainer);
                    yield return wait;
                }
            }

            // The column stops above minZ because the bottom-row sweep covers that corner.
            for (int z = maxZ; z > minZ; z--)
            {
                Vector2i tileCoor;
                Pref currentPref;
                tileCoor.x = maxX - i;
                tileCoor.y = z;
                currentPref = MapStorage.Instance.GetPrefAtCoor(tileCoor, "Floor");
                if (currentPref != null)
                {
                    MapStorage.Instance.Destroy(currentPref);

                    var otherPrefs = MapStorage.Instance.GetAllPrefsAtCoor(tileCoor);
                    foreach (var pref in otherPrefs)
                    {
                        MapStorage.Instance.Destroy(pref);
                    }

                    tileCount--;

                    PlayerModel player = PlayerStorage.Instance.GetPlayerAtPos(tileCoor);

                    if (player != null)
                    {
                        player.PlayerControl.Die();
                    }

                    MapUtility.Instance.Instantiate("InvisibleBlock", tileCoor.ToVector3XZ(), MapUtility.Instance.WorldContainer);
                    yield return wait;
                }
            }

            for (int x = maxX; x >= minX; x--)
            {
                Vector2i tileCoor;
                Pref currentPref;
                tileCoor.x = x;
                tileCoor.y = minZ + i;
                currentPref = MapStorage.Instance.GetPrefAtCoor(tileCoor, "Floor");
                if (currentPref != null)
                {
                    MapStorage.Instance.Destroy(currentPref);

                    var otherPrefs = MapStorage.Instance.GetAllPrefsAtCoor(tileCoor);
                    foreach (var pref in otherPrefs)
                    {
                        MapStorage.Instance.Destroy(pref);
                    }

                    tileCount--;

                    PlayerModel player = PlayerStorage.Instance.GetPlayerAtPos(tileCoor);

                    if (player != null)
                    {
                        player.PlayerControl.Die();
                    }

                    MapUtility.Instance.Instantiate("InvisibleBlock", tileCoor.ToVector3XZ(), MapUtility.Instance.WorldContainer);
                    yield return wait;
                }

            }

            for (int z = minZ; z < maxZ + 1; z++)
            {
                Vector2i tileCoor;
                Pref currentPref;
                tileCoor.x = minX + i;
                tileCoor.y = z;
                currentPref = MapStorage.Instance.GetPrefAtCoor(tileCoor, "Floor");
                if (currentPref != null)
                {
                    MapStorage.Instance.Destroy(currentPref);

                    var otherPrefs = MapStorage.Instance.GetAllPrefsAtCoor(tileCoor);
                    foreach (var pref in otherPrefs)
                    {
                        MapStorage.Instance.Destroy(pref);
                    }

                    tileCount--;

                    PlayerModel player = PlayerStorage.Instance.GetPlayerAtPos(tileCoor);

                    if (player != null)
                    {
                        player.PlayerControl.Die();
                    }

                    MapUtility.Instance.Instantiate("InvisibleBlock", tileCoor.ToVector3XZ(), MapUtility.Instance.WorldContainer);
                    yield return wait;
                }
            }

            // Ends the passes early once every floor tile counted at the start has been removed.
            if (tileCount == 0)
            {
                break;
            }
        }

        yield return null;
    }

    public void CheckForWin()
    {
        // Deaths outside a running round, for example during the end-round pause, do not start
        // another check.
        if (!roundRunning)
        {
            return;
        }

        if (PlayerStorage.Instance.GetPlayerModels().Count == 0)
        {
            return;
        }

        print("CheckForWin");

        alivePlayers = 0;

        // A full recount each call. lastplayer ends as the last living player in list order.
        foreach (var player in PlayerStorage.Instance.GetPlayerModels())
        {
            if (!player.PlayerControl.IsDead)
            {
                lastplayer = player;
                alivePlayers++;
            }
        }

        // One or no survivors starts a new EndRoundCheck. The previous handle is kept so a draw
        // check can stop a pending win.
        if (alivePlayers <= 1)
        {
            lastEndRoundCheck = currentEndroundCheck;
            currentEndroundCheck = StartCoroutine(EndRoundCheck());
        }
        else if (alivePlayers == 2)
        {
            // Exactly two survivors start sudden death, unless it is already running.
            if (suddenDeathRunning)
            {
                return;
            }

            countdownCoroutine = StartCoroutine(SuddenDeath());
        }

        UpdateScoreBoard();
    }

    /// <summary>
    /// Setting timeScale to 0 freezes scaled-time game logic, while WaitForSecondsRealtime still
    /// counts down. Afterwards the scale is set back to 1, not to a saved value.
    /// </summary>
    private IEnumerator ShowMessage(float time, string message)
    {
        Time.timeScale = 0f;
        UIManager.Instance.Switch(Layer.InGame, UIAction.Hide);
        WinText.text = message;
        UIManager.Instance.Switch(Layer.ServerMessage, UIAction.Show);

        yield return new WaitForSecondsRealtime(time);

        UIManager.Instance.Switch(Layer.ServerMessage, UIAction.Hide);
        Time.timeScale = 1f;
    }

    private void UpdateScoreBoard()
    {
        // Each slot is first cleared and hidden, so slots beyond the player count stay hidden.
        for (int i = 0; i < playerScores.Count; i++)
        {
            playerScores[i].text = string.Empty;
            playerScores[i].transform.parent.gameObject.SetActive(false);

            if (i >=  PlayerStorage.Instance.GetPlayerModels().Count)
            {
                continue;
            }

            playerScores[i].transform.parent.gameObject.SetActive(true);
            PlayerModel player = PlayerStorage.Instance.GetPlayerModels()[i];
            // Shows the score and then the frags in brackets. Score 2 with 5 frags reads "Name - 2
            // (5)".
            playerScores[i].text = player.Name + " - " + player.Score + " (" + player.Frags + ")";
            playerScores[i].transform.parent.GetComponent<Image>().color = player.Color;
        }
    }

    /// <summary>
    /// A type other than None spawns at once with no roll.
    /// </summary>
    public void SpawnPowerUp(Vector3 position, PowerUp type = PowerUp.None)
    {
        int seed = UnityEngine.Random.Range(12345, 99999);
        UnityEngine.Random.InitState(seed);

        if (type != PowerUp.None)
        {
            MapUtility.Instance.SpawnPowerUp(type, position);
            return;
        }
        
        // A roll from 1 to 100, so dropChance is the drop's percentage and 0 never drops.
        int chance = UnityEngine.Random.Range(1, 101);

        if (chance <= Config.Instance.dropChance)
        {
            // A second roll splits 0 to 100 into one equal slice per allowed power-up, and slice i
            // covers the half-open range (step*i, step*(i+1)]. With 4 allowed the step is 25, and
            // a value of 60 picks index 2. A value of exactly 0 matches no slice. If the chosen
            // slice's toggle is off, nothing spawns and there is no reroll.
            float value = RandomGenerator.Instance.NextFloat(0f, 100f);
            float valueStep = 100f / Config.Instance.allowedPowerUps.Count;

            for (int i = 0; i < Config.Instance.allowedPowerUps.Count; i++)
            {
                if (value <= valueStep * (i + 1) && value > valueStep * i && PowerUpToggles[i].isOn)
                {
                    MapUtility.Instance.SpawnPowerUp(Config.Instance.allowedPowerUps[i], position);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies a picked-up power-up to the player's stats. Flame, Bomb and Speed add one; BombDown
    /// and FlameDown take one away.
    /// </summary>
    public void AddPowerUpToPlayer(PlayerModel player, PowerUp pUp)
    {
        switch (pUp)
        {
            case PowerUp.Flame:
                player.Range += 1;
                break;
            case PowerUp.Bomb:
                player.Bombs += 1;
                break;
            case PowerUp.Speed:
                player.Speed += 1;
                break;
            case PowerUp.Shit:
                player.Shit = true;
                break;
            case PowerUp.Football:
                player.Football = true;
                break;
            case PowerUp.Shield:
                player.Shield = true;
                break;
            // Sets the speed, bomb and range values to 99 outright and turns on the Shield, Remote
            // and Football flags.
            case PowerUp.ChuckNorris:
                player.Shield = true;
                player.Remote = true;
                player.Speed = 99;
                player.Bombs = 99;
                player.Range = 99;
                player.Football = true;
                break;
            case PowerUp.Remote:
                player.Remote = true;
                break;
            case PowerUp.Glitch:
                // Rolls 0 to 100 and checks slices of 20 with both bounds included. The first
                // match wins, so a boundary such as 20 goes to the lower slice. The ranges are:
                // 0–20 speed 99, 21–40 speed 1, 41–60 no bombs, 61–80 Shit, 81–100 range 99.
                int value = UnityEngine.Random.Range(0, 101);
                int valueStep = 20;

                for (int i = 0; i < 5; i++)
                {
                    if (value <= valueStep * (i + 1) && value >= valueStep * i)
                    {
                        switch (i)
                        {
                            case 0:
                                player.Speed = 99;
                                break;
                            case 1:
                                player.Speed = 1;
                                break;
                            case 2:
                                player.Bombs = 0;
                                break;
                            case 3:
                                player.Shit = true;
                                break;
                            case 4:
                                player.Range = 99;
                                break;
                        }
                        break;
                    }
                }
                break;
            case PowerUp.BombDown:
                player.Bombs -= 1;
                break;
            case PowerUp.FlameDown:
                player.Range -= 1;
                break;
        }
    }

    /// <summary>
    /// Turns the PlayerControl component of every current player on or off.
    /// </summary>
    public void SetPlayerController(bool state)
    {
        foreach (var player in PlayerStorage.Instance.GetPlayerModels())
        {
            player.PlayerControl.enabled = state;
        }
    }
}
