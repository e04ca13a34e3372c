/*
 * Checks that the shipped main and sub programs are exactly what Scenario.Compile makes of their
 * listings. Also checks that the player refuses a command that lacks an argument or has one of the
 * wrong kind.
 */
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
    public void ACommandWithAMissingOrBadArgumentIsRefused()
    {
        Play.Launch();
        Assert.False(Player.Do("wait"));
        Assert.False(Player.Do("wait soon"));
        Assert.False(Player.Do("Title.enabled maybe"));
        Assert.True(Player.Do("Title.enabled true"));
    }
}
