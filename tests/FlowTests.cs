/*
 * Plays short scenarios through Play and checks the screen and sound lines after each press or
 * wait. The tests cover sound channels and volumes, fades, movies, choices, local and global flags
 * and work, calling a sub script, returning to the title, timed and input waits, auto and skip
 * modes, and the long-press pause. Each test launches fresh data, starts a new game, then
 * alternates Next, Wait and Do. Wait takes seconds, while the listings' times are in milliseconds.
 * Listing turns single quotes into double quotes so that listings fit inside C# strings.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FlowTests
{
    // A listing from its lines, with ' for "
    static string Listing(params string[] lines) { return string.Join("\n", lines).Replace('\'', '"'); }

    /// <summary>
    /// Presses next once, then lets the game run for the given seconds so the press has time to
    /// take effect before the checks.
    /// </summary>
    static void Next(float seconds = 1) { Play.Do("Game.OnPressNext"); Play.Wait(seconds); }

    /// <summary>
    /// Passes only when exactly one message line is on screen and it holds this text.
    /// </summary>
    static void Shows(string message) { Assert.Equal(new[] { "Text Message: " + message }, Play.Lines("Text Message:")); }

    [Fact]
    public void SoundPlaysIntroThenLoopStopsAndFollowsTheConfig()
    {
        // In the expected lines a script volume v shows as v/200, so 128 gives 0.64 and 64 gives
        // 0.32. bgm01 is heard as bgm01_intro on BGMIntro0, while bgm02 plays under its own name.
        Play.Launch(Listing("PLAYBGM 0 'bgm01' 128 0", "PLAYBGM 1 'bgm02' 64 0", "PLAYSE 0 'se02' 128 64", "MESSAGE 'a' 'n'",
            "CHANGEVOLUMEOFBGM 0 64 0", "STOPBGM 1", "STOPSE 0", "MESSAGE 'b' 'n'", "end"));
        Play.NewGame();
        Assert.Equal(new[] { "Sound BGM1 bgm02 volume 0.32", "Sound BGMIntro0 bgm01_intro volume 0.64", "Sound SE0 se02 volume 0.64" }, Play.Lines("Sound"));
        Play.Do("BGMVolume.value 5", "SEMute.isOn true");
        // With BGMVolume at 5, the BGM levels are scaled by 0.625 (0.64 to 0.4, 0.32 to 0.2).
        // Muting SE drops SE0 to 0 while it is still listed.
        Assert.Equal(new[] { "Sound BGM1 bgm02 volume 0.2", "Sound BGMIntro0 bgm01_intro volume 0.4", "Sound SE0 se02 volume 0" }, Play.Lines("Sound"));
        Next(2);
        Shows("b");
        // After the second message, BGM1 and SE0 are stopped and BGM0 has moved to its loop part.
        // Its new script volume of 64 gives 0.32 * 0.625 = 0.2 under the config.
        Assert.Equal(new[] { "Sound BGM0 bgm01_loop volume 0.2" }, Play.Lines("Sound"));
    }

    [Fact]
    public void FadeOutsLowerTheSoundAndTheScriptWaitsForTheSeToFinish()
    {
        Play.Launch(Listing("PLAYBGM 0 'bgm02' 128 0", "PLAYSE 0 'se02' 128 64", "MESSAGE 'a' 'n'", "FADEOUTBGM 0 1000 0", "FADEOUTSE 0 1000",
            "PLAYSE 1 'se01' 128 64", "WAITTOFINISHSEPLAYING 1", "MESSAGE 'b' 'n'", "end"));
        Play.NewGame();
        Next(0.5f);
        Shows("a");
        // Half a second into the 1000 ms fades, BGM0 and SE0 are at half of 0.64. The se01 that
        // has just started is at the full 0.64.
        Assert.Equal(new[] { "Sound BGM0 bgm02 volume 0.32", "Sound SE0 se02 volume 0.32", "Sound SE1 se01 volume 0.64" }, Play.Lines("Sound"));
        Play.Wait(1);
        Shows("b");
        // Message b comes only after WAITTOFINISHSEPLAYING 1. By then both fades have ended and
        // se01 is done, so no sound lines are left.
        Assert.Empty(Play.Lines("Sound"));
    }

    [Fact]
    public void BgmStoppedOrAskedAgainWhileItLoadsEndsAsLastAsked()
    {
        Play.Launch(Listing("PLAYBGM 0 'bgm02' 128 0", "STOPBGM 0", "PLAYBGM 1 'bgm02' 128 0", "FADEOUTBGM 1 500 0", "MESSAGE 'a' 'n'",
            "PLAYBGM 0 'bgm02' 128 0", "PLAYBGM 0 'bgm02' 64 0", "MESSAGE 'b' 'n'", "end"));
        Play.NewGame();
        // STOPBGM right after PLAYBGM on channel 0, plus a 500 ms fade-out on channel 1, leave
        // nothing playing once NewGame's two seconds have run.
        Assert.Empty(Play.Lines("Sound"));
        Next();
        // Of the two PLAYBGM calls on channel 0, the later one with volume 64 is the one heard.
        Assert.Equal(new[] { "Sound BGM0 bgm02 volume 0.32" }, Play.Lines("Sound"));
    }

    [Fact]
    public void SeOverAFadingOneKeepsItsVolumeAndAMissingOneIsSkipped()
    {
        Play.Launch(Listing("PLAYSE 0 'se02' 128 64", "MESSAGE 'a' 'n'", "FADEOUTSE 0 1000", "PLAYSE 0 'se02' 128 64", "PLAYSE 1 'none' 128 64", "MESSAGE 'b' 'n'", "end"));
        Play.NewGame();
        Next(0.5f);
        Play.Wait(1);
        Shows("b");
        // The new se02 on SE0 starts at the full 0.64 even though the previous one was fading. The
        // missing 'none' gives no SE1 line and does not stop the script before b.
        Assert.Equal(new[] { "Sound SE0 se02 volume 0.64" }, Play.Lines("Sound"));
    }

    [Fact]
    public void ChangeVolumeOfBgmFadesFromTheVolumeHeard()
    {
        Play.Launch(Listing("PLAYBGM 0 'bgm02' 128 0", "MESSAGE 'a' 'n'", "CHANGEVOLUMEOFBGM 0 64 1000", "MESSAGE 'b' 'n'", "end"));
        Play.NewGame();
        Next(0.5f);
        // CHANGEVOLUMEOFBGM fades from 0.64 to 0.32 over 1000 ms, so halfway the level is 0.64 +
        // (0.32 - 0.64) * 0.5 = 0.48.
        Assert.Equal(new[] { "Sound BGM0 bgm02 volume 0.48" }, Play.Lines("Sound"));
        Play.Wait(1);
        Assert.Equal(new[] { "Sound BGM0 bgm02 volume 0.32" }, Play.Lines("Sound"));
    }

    [Fact]
    public void PlayMoviePlaysTheMovieSkippableOrNot()
    {
        var printed = new List<string>();
        var output = Host.Output;
        // Movie playback shows only in Host's printed output, so the printer is swapped for a list
        // during the launch and the new game.
        Host.Output = printed.Add;
        try
        {
            Play.Launch(Listing("PLAYMOVIE 'ending' 1", "PLAYMOVIE 'op' 0", "MESSAGE 'a' 'n'", "end"));
            Play.NewGame();
        }
        finally
        {
            // Restoring the printer in finally means a failed launch cannot leave later tests
            // printing into this list.
            Host.Output = output;
        }
        // A second PLAYMOVIE argument of 1 gives CancelOnInput and 0 gives Hidden. After both
        // movies the script still reaches message a.
        Assert.Contains("Movie: ending.mp4 (CancelOnInput)", printed);
        Assert.Contains("Movie: op.mp4 (Hidden)", printed);
        Shows("a");
    }

    [Fact]
    public void SelectShowsTheItemsAndThePressedOneBranchesTheScript()
    {
        Play.Launch(Listing("SETSELECTITEM 'A'", "pop", "SETSELECTITEM 'B'", "pop", "SELECT", "jnz b", "MESSAGE 'chose A' 'n'", "end", "b:", "MESSAGE 'chose B' 'n'", "end"));
        Play.NewGame();
        Next();
        // Each SETSELECTITEM leaves a value, which the listing pops. Once the press reaches
        // SELECT, both items show as Choice0Text and Choice1Text.
        Assert.Equal(new[] { "Text Choice0Text: A", "Text Choice1Text: B" }, Play.Lines("Text Choice"));
        // Pressing Choice1 makes SELECT leave a nonzero value, so jnz takes the branch to b. The
        // choices are then removed from the screen.
        Play.Do("Choice1.OnSubmit");
        Play.Wait(1);
        Shows("chose B");
        Assert.Empty(Play.Lines("Text Choice"));
    }

    [Fact]
    public void ClearSelectItemDropsTheItemsSetBeforeAndIndexesStartAgain()
    {
        // The value left by SETSELECTITEM 'B' is compared with 1, and jnz jumps to 'wrong' unless
        // it equals 1. So after CLEARSELECTITEM, B must get index 1, and X must not show among the
        // choices.
        Play.Launch(Listing("SETSELECTITEM 'X'", "pop", "CLEARSELECTITEM", "SETSELECTITEM 'A'", "pop", "SETSELECTITEM 'B'", "push 1", "ne", "jnz b",
            "SELECT", "jnz b", "MESSAGE 'chose A' 'n'", "end", "b:", "MESSAGE 'wrong' 'n'", "end"));
        Play.NewGame();
        Assert.Equal(new[] { "Text Choice0Text: A", "Text Choice1Text: B" }, Play.Lines("Text Choice"));
        Play.Do("Choice0.OnSubmit");
        Play.Wait(1);
        Shows("chose A");
    }

    [Fact]
    public void LocalWorkAndFlagsStartClearedGlobalOnesAreKeptAcrossLaunches()
    {
        // If local flag 5 or local work 2 is set on entry, the script goes to stale. The steps
        // push 1, LOADVALUEFROMGLOBALWORK 1, push 1, add leave 1 and the old value plus one on the
        // stack for STOREVALUETOGLOBALWORK, so each run adds one to global work 1. Global flag 40
        // selects first on the first run and again on later runs.
        var main = Listing("GETLOCALFLAG 5", "jnz stale", "LOADVALUEFROMLOCALWORK 2", "jnz stale", "SETLOCALFLAG 5 1", "STOREVALUETOLOCALWORK 2 7",
            "push 1", "LOADVALUEFROMGLOBALWORK 1", "push 1", "add", "STOREVALUETOGLOBALWORK",
            "GETGLOBALFLAG 40", "jnz again", "SETGLOBALFLAG 40 1", "MESSAGE 'first' 'n'", "end",
            "again:", "MESSAGE 'again' 'n'", "end", "stale:", "MESSAGE 'stale' 'n'", "end");
        Play.Launch(main);
        Play.NewGame();
        Shows("first");
        Assert.True(FlagManager.Instance.GetLocalFlag(5));
        Assert.Equal(7, FlagManager.Instance.LoadValueFromLocalWork(2));
        Next(3);
        // The scenario has ended three seconds after the last press. Answering no to the resume
        // question runs main again from the start on the same launch, with local values cleared
        // but global flag 40 kept.
        Play.StartAnswering("DialogNo");
        Shows("again");
        // Two runs, each adding one from 0, give 0 + 1 + 1 = 2.
        Assert.Equal(2, FlagManager.Instance.LoadValueFromGlobalWork(1));
        // Relaunching onto the same save folder keeps global flag 40 and global work 1, and the
        // third run raises the work to 3.
        Play.Launch(main, null, Play.SaveFolder);
        Play.StartAnswering("DialogNo");
        Shows("again");
        Assert.Equal(3, FlagManager.Instance.LoadValueFromGlobalWork(1));
    }

    [Fact]
    public void GlobalValuesSetAfterTheLastMessageAreKeptToo()
    {
        // The global flag and work are set after the only message, between the press and the end,
        // yet must still be read back after a relaunch on the same save folder.
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "SETGLOBALFLAG 41 1", "STOREVALUETOGLOBALWORK 3 9", "end"));
        Play.NewGame();
        Next(3);
        Play.Launch(null, null, Play.SaveFolder);
        Assert.True(FlagManager.Instance.GetGlobalFlag(41));
        Assert.Equal(9, FlagManager.Instance.LoadValueFromGlobalWork(3));
    }

    [Fact]
    public void CallScriptRunsSubAndComesBackAndTheEndGoesToTheTitle()
    {
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "CALLSCRIPT 'sub'", "MESSAGE 'm2' 'n'", "end"), Listing("MESSAGE 's1' 'n'", "end"));
        Play.NewGame();
        Shows("m1");
        Next();
        Shows("s1");
        Next();
        Shows("m2");
        Next(3);
        // After main's end, no message line is left and the title's start button label is back.
        Assert.Empty(Play.Lines("Text Message:"));
        Assert.Contains("Text StartButtonLabel: はじめから", Play.Screen);
    }

    [Fact]
    public void WaitHoldsForItsTimeAndWaitForInputForAPress()
    {
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "WAIT 2000", "MESSAGE 'm2' 'n'", "WAITFORINPUT", "MESSAGE 'm3' 'n'", "end"));
        Play.NewGame();
        // WAIT 2000 starts after the press, so m1 still shows at 1.5 seconds and m2 shows at 3
        // seconds.
        Next(1.5f);
        Shows("m1");
        Play.Wait(1.5f);
        Shows("m2");
        // The press on m2 only moves the script into WAITFORINPUT, so m2 stays until a second
        // press.
        Next(3);
        Shows("m2");
        Next();
        Shows("m3");
    }

    [Fact]
    public void APressCutsAWaitShort()
    {
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "WAIT 5000", "MESSAGE 'm2' 'n'", "end"));
        Play.NewGame();
        Next(0.5f);
        Shows("m1");
        // A press during the 5000 ms wait ends the wait at once, so m2 shows one second later
        // rather than after the full wait.
        Next();
        Shows("m2");
    }

    [Fact]
    public void AutoModeAdvancesMessagesByThemselves()
    {
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "MESSAGE 'm2' 'n'", "MESSAGE 'm3' 'n'", "end"));
        Play.NewGame();
        Play.Do("AutoToggle.isOn true");
        Play.Wait(0.5f);
        // With auto mode on, the game moves to m2 within half a second and to m3 within 1.5
        // seconds more, with no press.
        Shows("m2");
        Play.Wait(1.5f);
        Shows("m3");
    }

    [Fact]
    public void SkipModeFliesOverReadMessagesAndStopsAtUnreadOnes()
    {
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "MESSAGE 'm2' 'n'", "end"));
        Play.NewGame();
        Next();
        Shows("m2");
        // s1 is sub's message 0, as m1 is main's: read is kept per script
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "MESSAGE 'm2' 'n'", "CALLSCRIPT 'sub'", "end"), Listing("MESSAGE 's1' 'n'", "MESSAGE 's2' 'n'", "end"), Play.SaveFolder);
        // The first run read m1 and m2 of main. With skip on after the relaunch, the game passes
        // them, stops at s1, which was never shown, and turns the skip toggle off.
        Play.StartAnswering("DialogNo");
        Play.Do("SkipToggle.isOn true");
        Play.Wait(2);
        Shows("s1");
        Assert.False(Play.Find<UnityEngine.UI.Toggle>("SkipToggle").isOn);
    }

    [Fact]
    public void LongPressPausesAndHidesTheUiUntilTheNextPress()
    {
        Play.Launch(Listing("MESSAGE 'm1' 'n'", "MESSAGE 'm2' 'n'", "end"));
        Play.NewGame();
        // A long press sets the time scale to 0 and hides the menu button label. The next press
        // only undoes this and does not advance, so m1 shows until one more press.
        Play.Do("Game.OnLongPress");
        Play.Wait(1);
        Assert.Equal(0, Time.timeScale);
        Assert.Empty(Play.Lines("Text MenuButtonLabel"));
        Next();
        Assert.Equal(1, Time.timeScale);
        Assert.NotEmpty(Play.Lines("Text MenuButtonLabel"));
        Shows("m1");
        Next();
        Shows("m2");
    }
}
