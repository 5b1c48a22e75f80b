using System.Collections.Generic;
using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class PowerUpTests : MatchPlayTest
{
    static PowerUp? At(int x, int y)
    {
        var pref = MapStorage.Instance.GetAllPrefsWithComponent<PowerUpPref>().FirstOrDefault(p => p.Position == new Vector2i(x, y));
        return pref == null ? null : pref.GetComponent<PowerUpPref>().PowerUpType;
    }

    [Fact]
    public void WalkingOntoPowerUpAppliesAndRemovesIt()
    {
        StartMatch();
        Game.SpawnPowerUp(new Vector3(2, 0, 7), PowerUp.Bomb);
        Host.SetKey(KeyCode.D, true);
        Host.Run(0.3f);

        Assert.Equal(new Vector2i(2, 7), Player(0).PlayerControl.PlayerCoor);
        Assert.Equal(2, Player(0).Bombs);
        Assert.Null(At(2, 7));
    }

    [Fact]
    public void BrokenCrateRollsDropChance()
    {
        StartMatch();
        Config.Instance.dropChance = 100;
        Config.Instance.allowedPowerUps = new List<PowerUp> { PowerUp.Speed };
        MapUtility.Instance.SpawnBomb(new Vector2i(3, 7), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.False(Has(new Vector2i(4, 7), "Crate"));
        Assert.Equal(PowerUp.Speed, At(4, 7));
        Assert.Equal(PowerUp.Speed, At(3, 6));

        Config.Instance.dropChance = -1;
        MapUtility.Instance.SpawnBomb(new Vector2i(5, 6), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.False(Has(new Vector2i(5, 7), "Crate") || Has(new Vector2i(5, 5), "Crate"));
        Assert.Null(At(5, 7) ?? At(5, 5));
    }

    [Fact]
    public void DropPicksBandOfAllowedPowerUpAndToggleOffDropsNothing()
    {
        Map.Instance.ResetMap();
        Config.Instance.dropChance = 100;
        Config.Instance.allowedPowerUps = new List<PowerUp> { PowerUp.Flame, PowerUp.Shit };
        Game.PowerUpToggles[0].isOn = false;
        var drops = new List<PowerUp?>();
        for (int s = 0; s < 20; s++)
        {
            Random.InitState(s);
            Game.SpawnPowerUp(new Vector3(20 + s, 0, 20));
            Random.InitState(s);
            Game.SpawnPowerUp(new Vector3(20 + s, 0, 21));
            Assert.Equal(At(20 + s, 20), At(20 + s, 21));
            drops.Add(At(20 + s, 20));
        }

        Assert.Contains(PowerUp.Shit, drops);
        Assert.Contains(null, drops);
        Assert.DoesNotContain(PowerUp.Flame, drops);
    }

    [Fact]
    public void PowerUpsRaiseOrLowerTheirStats()
    {
        var m = new PlayerModel();
        m.Reset();
        foreach (var p in new[] { PowerUp.Flame, PowerUp.Bomb, PowerUp.Speed, PowerUp.Shit, PowerUp.Football, PowerUp.Shield, PowerUp.Remote })
        {
            Game.AddPowerUpToPlayer(m, p);
        }
        Assert.Equal((2, 2, 2, true, true, true, true), (m.Range, m.Bombs, m.Speed, m.Shit, m.Football, m.Shield, m.Remote));
        Game.AddPowerUpToPlayer(m, PowerUp.BombDown);
        Game.AddPowerUpToPlayer(m, PowerUp.FlameDown);
        Assert.Equal((1, 1), (m.Range, m.Bombs));

        m.Reset();
        Game.AddPowerUpToPlayer(m, PowerUp.ChuckNorris);
        Assert.Equal((99, 99, 99, false, true, true, true), (m.Range, m.Bombs, m.Speed, m.Shit, m.Football, m.Shield, m.Remote));
    }

    [Fact]
    public void GlitchRollsOneOfFiveEffects()
    {
        var seen = new HashSet<string>();
        for (int s = 0; s < 40; s++)
        {
            var m = new PlayerModel();
            m.Reset();
            m.Speed = 2;
            Random.InitState(s);
            Game.AddPowerUpToPlayer(m, PowerUp.Glitch);
            seen.Add($"{m.Speed} {m.Bombs} {m.Shit} {m.Range}");
        }

        Assert.Equal(new[] { "1 1 False 1", "2 0 False 1", "2 1 False 99", "2 1 True 1", "99 1 False 1" }, seen.OrderBy(s => s, System.StringComparer.Ordinal));
    }

    [Fact]
    public void BlastDestroysPowerUpAndStopsOnlyWithDestroyPowerUps()
    {
        StartMatch();
        Player(0).Range = 2;
        Game.SpawnPowerUp(new Vector3(9, 0, 3), PowerUp.Flame);
        MapUtility.Instance.SpawnBomb(new Vector2i(9, 4), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.Null(At(9, 3));
        Assert.False(Has(new Vector2i(9, 2), "Explosion"));

        Host.Run(0.6f);
        Config.Instance.DestroyPowerUps = false;
        Game.SpawnPowerUp(new Vector3(9, 0, 3), PowerUp.Flame);
        MapUtility.Instance.SpawnBomb(new Vector2i(9, 4), Player(0), 0.1f);
        Host.Run(0.2f);
        Assert.Equal(PowerUp.Flame, At(9, 3));
        Assert.True(Has(new Vector2i(9, 2), "Explosion"));
    }
}
