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
}
