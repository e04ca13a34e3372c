using System.IO;
using Xunit;

public class ExampleScenarioTests
{
    [Fact]
    public void ExampleMainIsItsListingCompiled()
    {
        var folder = Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets", "GameResources", "gameresources");
        foreach (var script in new[] { "main", "sub" })
            Assert.Equal(Scenario.Compile(File.ReadAllText(Path.Combine(folder, script + ".txt"))), File.ReadAllBytes(Path.Combine(folder, script + ".bytes")));
    }

    [Fact]
    public void MessagesShowWithKinsokuAndGoOnWithPresses()
    {
        Play.Launch("MESSAGE \"ここは海辺の小さな町。潮風吹くこの小さな町で、物語は今始まります。\" \"ナレーション\"\nMESSAGE \"次\" \"B\"\nend");
        Play.NewGame();
        Play.Do("Game.OnPressNext");
        Assert.Contains("Text Message: ここは海辺の小さな町。潮風吹くこの小さな町で、⏎物語は今始まります。", Play.Screen);
        Play.Do("Game.OnPressNext");
        Play.Wait(1);
        Assert.Contains("Text Message: 次", Play.Screen);
    }
}
