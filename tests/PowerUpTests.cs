/*
 * Checks power-ups both on the map and on player stats: pickup by walking, drops from broken
 * crates, the drop roll with its allowed list and toggles, each type's stat change, the random
 * Glitch effect, and how blasts treat power-ups. At finds the power-up type on a cell through its
 * component and gives null for a cell without one. Random tests seed Unity's generator across a
 * range of seeds and assert only on the set of outcomes.
 */
using System.Collections.Generic;
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class PowerUpTests : SceneTest
{
    static PowerUp? At(int x, int y)
    {
        var pref = MapStorage.Instance.GetAllPrefsWithComponent<PowerUpPref>().FirstOrDefault(powerUp => powerUp.Position == V(x, y));
        return pref == null ? null : pref.GetComponent<PowerUpPref>().PowerUpType;
    }

    [Fact]
    public void WalkingOntoPowerUpAppliesAndRemovesIt()
    {
        StartMatch();
        // Holding D for 0.3 s walks player 0 onto (2,7), raising Bombs from 1 to 2 and removing
        // the power-up.
        Game.SpawnPowerUp(new Vector3(2, 0, 7), PowerUp.Bomb);
        Host.SetKey(KeyCode.D, true);
        Host.Run(0.3f);

        Assert.Equal(V(2, 7), Player(0).PlayerControl.PlayerCoor);
        Assert.Equal(2, Player(0).Bombs);
        Assert.Null(At(2, 7));
    }

    [Fact]
    public void BrokenCrateRollsDropChance()
    {
        StartMatch();
        // A drop chance of 100 with only Speed allowed makes each broken crate leave Speed; the
        // bomb at (3,7) breaks crates at (4,7) and (3,6).
        Config.Instance.dropChance = 100;
        Config.Instance.allowedPowerUps = new List<PowerUp> { PowerUp.Speed };
        MapUtility.Instance.SpawnBomb(V(3, 7), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.False(Has(V(4, 7), "Crate"));
        Assert.Equal(PowerUp.Speed, At(4, 7));
        Assert.Equal(PowerUp.Speed, At(3, 6));

        // A chance of -1 drops nothing, and crates still break.
        Config.Instance.dropChance = -1;
        MapUtility.Instance.SpawnBomb(V(5, 6), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.False(Has(V(5, 7), "Crate") || Has(V(5, 5), "Crate"));
        Assert.Null(At(5, 7) ?? At(5, 5));
    }

    [Fact]
    public void DropPicksBandOfAllowedPowerUpAndToggleOffDropsNothing()
    {
        Map.Instance.ResetMap();
        Config.Instance.dropChance = 100;
        Config.Instance.allowedPowerUps = new List<PowerUp> { PowerUp.Flame, PowerUp.Shit };
        // With the first toggle off, 20 seeds give both Shit and empty rolls, yet Flame never
        // appears although it is allowed.
        Game.PowerUpToggles[0].isOn = false;
        var drops = new List<PowerUp?>();
        for (int seed = 0; seed < 20; seed++)
        {
            // Each seed drops on its own cell at x 20 + seed, so the drops never share a cell.
            Random.InitState(seed);
            Game.SpawnPowerUp(new Vector3(20 + seed, 0, 20));
            drops.Add(At(20 + seed, 20));
        }

        Assert.Contains(PowerUp.Shit, drops);
        Assert.Contains(null, drops);
        Assert.DoesNotContain(PowerUp.Flame, drops);
    }

    [Fact]
    public void PowerUpsRaiseOrLowerTheirStats()
    {
        var model = new PlayerModel();
        // After Reset, range, bombs and speed are 1, so each up brings its stat to 2 and BombDown
        // and FlameDown bring it back to 1.
        model.Reset();
        foreach (var powerUp in new[] { PowerUp.Flame, PowerUp.Bomb, PowerUp.Speed, PowerUp.Shit, PowerUp.Football, PowerUp.Shield, PowerUp.Remote })
        {
            Game.AddPowerUpToPlayer(model, powerUp);
        }
        Assert.Equal((2, 2, 2, true, true, true, true), (model.Range, model.Bombs, model.Speed, model.Shit, model.Football, model.Shield, model.Remote));
        Game.AddPowerUpToPlayer(model, PowerUp.BombDown);
        Game.AddPowerUpToPlayer(model, PowerUp.FlameDown);
        Assert.Equal((1, 1), (model.Range, model.Bombs));

        model.Reset();
        // ChuckNorris sets the three stats to 99 and turns on every flag except Shit.
        Game.AddPowerUpToPlayer(model, PowerUp.ChuckNorris);
        Assert.Equal((99, 99, 99, false, true, true, true), (model.Range, model.Bombs, model.Speed, model.Shit, model.Football, model.Shield, model.Remote));
    }

    [Fact]
    public void GlitchRollsOneOfFiveEffects()
    {
        var seen = new HashSet<string>();
        for (int seed = 0; seed < 40; seed++)
        {
            var model = new PlayerModel();
            model.Reset();
            // Speed starts at 2 so that a Glitch lowering speed to 1 can be told apart from one
            // that leaves it alone.
            model.Speed = 2;
            Random.InitState(seed);
            Game.AddPowerUpToPlayer(model, PowerUp.Glitch);
            seen.Add($"{model.Speed} {model.Bombs} {model.Shit} {model.Range}");
        }

        // Each string differs from the base "2 1 False 1" in one field: speed to 1, bombs to 0,
        // range to 99, Shit on, or speed to 99; ordinal sorting fixes the order.
        Assert.Equal(new[] { "1 1 False 1", "2 0 False 1", "2 1 False 99", "2 1 True 1", "99 1 False 1" }, seen.OrderBy(effect => effect, System.StringComparer.Ordinal));
    }

    [Fact]
    public void BlastDestroysPowerUpAndStopsOnlyWithDestroyPowerUps()
    {
        StartMatch();
        // With range 2 the blast from (9,4) could reach (9,2), but it destroys the power-up at
        // (9,3) and stops there.
        Player(0).Range = 2;
        Game.SpawnPowerUp(new Vector3(9, 0, 3), PowerUp.Flame);
        MapUtility.Instance.SpawnBomb(V(9, 4), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.Null(At(9, 3));
        Assert.False(Has(V(9, 2), "Explosion"));

        Host.Run(0.6f);
        // With DestroyPowerUps off, the same layout keeps the power-up and the blast passes on to
        // (9,2).
        Config.Instance.DestroyPowerUps = false;
        Game.SpawnPowerUp(new Vector3(9, 0, 3), PowerUp.Flame);
        MapUtility.Instance.SpawnBomb(V(9, 4), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.Equal(PowerUp.Flame, At(9, 3));
        Assert.True(Has(V(9, 2), "Explosion"));
    }
}
