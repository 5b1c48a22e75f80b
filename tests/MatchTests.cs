using System.Linq;
using QuadaTix.Framework;
using UnityEngine;
using Xunit;

public class MatchTests : SceneTest
{
    [Fact]
    public void StartBuildsArenaAndSpawnsFourPlayersOnSpawnCells()
    {
        StartMatch();

        var spawns = MapStorage.Instance.GetAllPrefsWithComponent<SpawnPref>().Select(p => p.Position).ToList();
        Assert.Equal(4, spawns.Count);
        Assert.All(PlayerStorage.Instance.GetPlayerModels(), p => Assert.Contains(p.PlayerControl.PlayerCoor, spawns));
        Assert.True(UIManager.Instance.InGame.activeSelf);
        Assert.Equal("Player 1 - 0 (0)", GameManager.Instance.playerScores[0].text);
        Assert.Contains("Round started 1", Log.ToString());
    }
}
