using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsReadyOnTheSavedPlatform()
    {
        TestGame.Start();
        Assert.Equal(1, SaveGame.Instance.LanderPlatform);
        TestGame.Land(2);
        TestGame.Restart();

        Lander lander = Game.Instance.CurrentLander;
        Assert.True(Game.Instance.Ready);
        Assert.Equal(2, SaveGame.Instance.LanderPlatform);
        Assert.Equal(WorldGenerator.Instance.PlatformGenerator.GetInstance(2).transform.position.x, lander.transform.position.x);
    }
}
