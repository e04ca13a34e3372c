using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game as the example does: the example's scenes and data, with scenarios that a test writes.</summary>
public static class Play
{
    /// <summary>
    /// Game data as built next to the tests. It is only read; each launch works on a copy.
    /// </summary>
    static readonly string Data = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    /// <summary>
    /// Every folder a run makes is under here, so the next run's static constructor removes them
    /// all.
    /// </summary>
    static readonly string Temp = Path.Combine(Path.GetTempPath(), "vn-tests");
    public static string SaveFolder { get; private set; }

    static Play()
    {
        if (Directory.Exists(Temp)) Directory.Delete(Temp, true);   // what the last run left
    }

    /// <summary>A new folder under this run's temporary folder.</summary>
    public static string NewFolder(string kind) { return Path.Combine(Temp, kind + "-" + Guid.NewGuid().ToString("N")); }

    /// <summary>
    /// Copies the game data, puts the given scenario listings (script name → listing, see Scenario) in place,
    /// launches and runs to the title. A save folder given again keeps what the last run saved.
    /// </summary>
    public static void Launch(string main = null, string sub = null, string saveFolder = null, bool release = false)
    {
        // Each launch gets a fresh copy, so written scripts never touch the shipped ones or an
        // earlier launch's.
        var data = NewFolder("data");
        foreach (var file in Directory.GetFiles(Data, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(data, Path.GetRelativePath(Data, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        var scripts = Path.Combine(data, "GameResources", "gameresources");
        // A null listing keeps the shipped script.
        if (main != null) File.WriteAllBytes(Path.Combine(scripts, "main.bytes"), Scenario.Compile(main));
        if (sub != null) File.WriteAllBytes(Path.Combine(scripts, "sub.bytes"), Scenario.Compile(sub));
        // No folder given means a new, empty one: no saves, no auto-save, default config.
        SaveFolder = saveFolder ?? NewFolder("save");
        Player.Launch(data, SaveFolder, release);
        // Runs 14 seconds of game time to reach the title.
        Wait(14);
    }

    /// <summary>Carries out each command as the example does, one frame after each.</summary>
    public static void Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            // Player.Do is false for a refused command, and the command text becomes the failure
            // message.
            Assert.True(Player.Do(command), command);
            Host.Step();
        }
        // Host errors are checked once, after all commands have run.
        Assert.Empty(Host.Errors);
    }

    public static void Wait(float seconds)
    {
        Host.Run(seconds);
        Assert.Empty(Host.Errors);
    }

    /// <summary>New game from the title, run until the scenario's first stop.</summary>
    public static void NewGame()
    {
        Do("StartButton.OnSubmit");
        Wait(2);
    }

    /// <summary>Start on the title when an auto-save exists, answering the resume question (DialogYes or DialogNo).</summary>
    public static void StartAnswering(string answer)
    {
        Do("StartButton.OnSubmit");
        Wait(1);
        Do(answer + ".OnSubmit");
        Wait(3);
    }

    /// <summary>
    /// The screen is rendered again on each read, so it shows the latest step.
    /// </summary>
    public static string Screen { get { return Host.Render(); } }

    /// <summary>The lines of the screen that start with this (e.g. "Text Message").</summary>
    public static string[] Lines(string start) { return Screen.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(start)).ToArray(); }

    public static T Find<T>(string name) where T : Component
    {
        // First throws when no component has the name. FindObjectsOfType finds only active
        // objects.
        return UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);
    }
}

/// <summary>
/// Compiles a scenario listing (the plain words of example/StreamingAssets/GameResources/gameresources/main.txt)
/// to a pvm program: "NAME arg ..." pushes the arguments ("text" pushes a string constant's index) and calls
/// ScriptController's FUNCTION_ID API_NAME; "label:", push N, pop, dup, add … not, jmp/jz/jnz L, end.
/// </summary>
public static class Scenario
{
    /// <summary>
    /// These are the FUNCTION_ID names without their first four characters. The position here is
    /// the call id, which equals the enum value only while the values run 0, 1, 2 … in order.
    /// </summary>
    static readonly string[] Functions = Enum.GetNames(typeof(ScriptController).GetNestedType("FUNCTION_ID", BindingFlags.NonPublic)).Select(n => n.Substring(4)).ToArray();
    static readonly Dictionary<string, byte> Ops = new Dictionary<string, byte>
    {
        ["end"] = Asm.END, ["pop"] = Asm.POP, ["dup"] = Asm.DUP, ["add"] = Asm.ADD, ["sub"] = Asm.SUB, ["mul"] = Asm.MUL, ["div"] = Asm.DIV, ["mod"] = Asm.MOD,
        ["eq"] = Asm.EQ, ["ne"] = Asm.NE, ["lt"] = Asm.LT, ["le"] = Asm.LE, ["gt"] = Asm.GT, ["ge"] = Asm.GE, ["not"] = Asm.NOT,
    };

    public static byte[] Compile(string listing)
    {
        var code = new Asm.Code();
        var strings = new Dictionary<string, int>();
        foreach (var raw in listing.Split('\n'))
        {
            var line = raw.Trim();
            // Blank and '#' lines are skipped, so tokens[0] always exists below.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line.EndsWith(":")) { code.Label(line.TrimEnd(':')); continue; }
            // A quoted string is one token, spaces included, and keeps its quotes. A string cannot
            // hold a quote.
            var tokens = System.Text.RegularExpressions.Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value).ToArray();
            var args = tokens.Skip(1).ToArray();
            switch (tokens[0])
            {
                // push, jmp, jz and jnz without an argument throw on args[0].
                case "push": code.Push(int.Parse(args[0])); break;
                case "jmp": code.Jmp(args[0]); break;
                case "jz": code.Jz(args[0]); break;
                case "jnz": code.Jnz(args[0]); break;
                default:
                    if (Ops.TryGetValue(tokens[0], out var op)) { code.Op(op); break; }
                    // Arguments are pushed in order, so the last one is on top. Equal strings
                    // share one constant; the dictionary key keeps the quotes, the constant does
                    // not.
                    foreach (var a in args) code.Push(!a.StartsWith("\"") ? int.Parse(a) : strings.TryGetValue(a, out var index) ? index : strings[a] = code.Str(a.Trim('"')));
                    int fn = Array.IndexOf(Functions, tokens[0]);
                    Assert.True(fn >= 0, "unknown function " + tokens[0]);
                    code.Call(fn);
                    break;
            }
        }
        return code.ToBytes();
    }
}
