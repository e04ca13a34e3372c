/*
 * Scenarios on the title screen. They cover start-up logos, a release launch with and without the
 * expansion file, new game with an offer to resume, the load window, config settings, and
 * how-to-play. Printed collects the lines sent to Host.Output during an action and puts the
 * previous output back even if the action throws. AtTitle recognises the title by its BGM and the
 * start button label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The title screen: start-up, new game and resume, the load window, config, how to play.</summary>
public class TitleTests
{
    const string Two = "MESSAGE \"one\" \"A\"\nMESSAGE \"two\" \"A\"\nend";

    static List<string> Printed(Action act)
    {
        var printed = new List<string>();
        var output = Host.Output;
        Host.Output = printed.Add;
        try { act(); }
        finally { Host.Output = output; }
        return printed;
    }

    static void AtTitle()
    {
        Assert.Contains("Sound BGM0 title", Play.Screen);
        Assert.Contains("Text StartButtonLabel: はじめから", Play.Screen);
    }

    [Fact]
    public void StartupFadesItsLogosAndGoesToTheTitle()
    {
        // Player.Launch is called directly, with the built StreamingAssets and a new save folder,
        // so the logos can be watched before the title appears.
        Player.Launch(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), Play.NewFolder("save"));
        Host.Run(3);
        Assert.Contains("Image StudioLogo", Play.Screen);
        Assert.DoesNotContain("EngineLogo", Play.Screen);
        Host.Run(6);
        Assert.Contains("Image EngineLogo", Play.Screen);
        Assert.DoesNotContain("StudioLogo", Play.Screen);
        Assert.DoesNotContain("Title", Play.Screen);
        Play.Wait(5);
        Assert.DoesNotContain("Logo", Play.Screen);
        Assert.True(ResourceManager.IsInitialized);
        AtTitle();
    }

    [Fact]
    public void ReleaseRunChecksTheExpansionFileAndStillReachesTheTitle()
    {
        var folder = Play.NewFolder("save");
        // With no expansion file in the save folder, the release launch prints that a download
        // starts. An empty main.1.obb under the folder's obb directory stops that message.
        Assert.Contains("GooglePlayDownloader: the expansion file download starts", Printed(() => Play.Launch(saveFolder: folder, release: true)));
        AtTitle();
        File.WriteAllText(Path.Combine(folder, "obb", "main.1.obb"), "");
        Assert.DoesNotContain("GooglePlayDownloader: the expansion file download starts", Printed(() => Play.Launch(saveFolder: folder, release: true)));
        AtTitle();
    }

    [Fact]
    public void NewGameOffersToResumeTheAutoSave()
    {
        Play.Launch(Two);
        Play.Do("StartButton.OnSubmit");
        Play.Wait(2);
        Assert.Contains("Text Message: one", Play.Screen);
        Assert.DoesNotContain("DialogMessage", Play.Screen);
        Play.Do("Game.OnPressNext");
        Play.Wait(1);
        Assert.Contains("Text Message: two", Play.Screen);

        var folder = Play.SaveFolder;
        // Reaching the second message has written the auto save that the next launches find.
        Assert.True(File.Exists(Path.Combine(folder, "Save", "autosave")));
        // DialogYes resumes at the second message, and DialogNo starts over at the first.
        foreach (var (answer, message) in new[] { ("DialogYes", "two"), ("DialogNo", "one") })
        {
            Play.Launch(Two, saveFolder: folder);
            Play.Do("StartButton.OnSubmit");
            Play.Wait(1);
            Assert.Contains("Text DialogMessage: 中断データがあります。⏎ロードしますか？", Play.Screen);
            Assert.Contains("Image TitleImage", Play.Screen);
            Play.Do(answer + ".OnSubmit");
            Play.Wait(2);
            Assert.Contains("Text Message: " + message, Play.Screen);
            Assert.DoesNotContain("DialogMessage", Play.Screen);
        }
    }

    [Fact]
    public void LoadWindowLoadsAndDeletesASavedSlot()
    {
        Play.Launch(Two);
        Play.NewGame();
        Play.Do("Game.OnPressNext", "MenuButton.OnSubmit");
        Play.Wait(1);
        Play.Do("MenuSave.OnSubmit");
        Play.Wait(1);
        // Slot 0 is written as save001 and is shown as SlotId 001.
        Play.Do("SavePageSlot0.OnPress");
        var folder = Play.SaveFolder;
        Assert.True(File.Exists(Path.Combine(folder, "Save", "save001")));

        Play.Launch(Two, saveFolder: folder);
        Play.Do("LoadButton.OnSubmit");
        Play.Wait(1);
        Assert.Contains("Text SlotId: 001", Play.Screen);
        Assert.Contains("Text Message: two", Play.Screen);
        Play.Do("LoadWindowSlot0.OnPress");
        Play.Wait(2);
        Assert.Contains("Text Message: two", Play.Screen);
        Assert.Contains("Image MessageBG", Play.Screen);

        Play.Launch(Two, saveFolder: folder);
        Play.Do("LoadButton.OnSubmit");
        Play.Wait(1);
        // A long press on a slot asks for confirmation before deleting it.
        Play.Do("LoadWindowSlot0.OnLongPress");
        Play.Wait(1);
        Assert.Contains("Text DialogMessage: データを削除します。⏎よろしいですか？", Play.Screen);
        Play.Do("DialogYes.OnSubmit");
        Play.Wait(1);
        Assert.False(File.Exists(Path.Combine(folder, "Save", "save001")));
        Assert.DoesNotContain("Text Message: two", Play.Screen);
        Play.Do("LoadWindowClose.OnSubmit");
        Play.Wait(1);
        Assert.DoesNotContain("LoadWindowClose", Play.Screen);
    }

    [Fact]
    public void ConfigSettingsAreKeptAndInitializeResetsThem()
    {
        var c = () => ConfigManager.Instance;
        var settings = new (string, Func<float>)[]
        {
            ("MessageSpeed.value 3", () => c().messageSpeed), ("AutoMessageSpeed.value 2", () => c().autoModeMessageSpeed),
            ("AutoForwardingSpeed.value 1", () => c().autoModeTextForwardingSpeed), ("ReadColorR.value 3", () => c().alreadyReadColorR),
            ("ReadColorG.value 5", () => c().alreadyReadColorG), ("ReadColorB.value 2", () => c().alreadyReadColorB),
            ("WindowTransparency.value 4", () => c().textBoxTransparency), ("MasterVolume.value 6", () => c().GetMasterVolumeRaw()),
            ("BGMVolume.value 5", () => c().GetBGMVolumeRaw()), ("SEVolume.value 4", () => c().GetSEVolumeRaw()),
            ("MasterMute.isOn true", () => c().GetMasterVolumeMute() ? 1 : 0), ("BGMMute.isOn true", () => c().GetBGMVolumeMute() ? 1 : 0),
            ("SEMute.isOn true", () => c().GetSEVolumeMute() ? 1 : 0),
        };
        // Each slider value maps to a tenth of it: "MessageSpeed.value 3" gives 0.3. A toggle set
        // to true gives 1.
        Func<string, float> expected = s => s.EndsWith("true") ? 1 : float.Parse(s.Split(' ')[1]) / 10;
        Play.Launch();
        Play.Do("ConfigButton.OnSubmit");
        Play.Wait(1);
        Assert.Contains("Image ReadColorPreview - at (0,-360)\n", Play.Screen.Replace("\r", ""));
        foreach (var (command, value) in settings)
        {
            Play.Do(command);
            Assert.Equal(expected(command), value(), 3);
        }
        Assert.Contains("Image ReadColorPreview - at (0,-360) rgb(0.3,0.5,0.2)", Play.Screen);
        // With the master volume muted, the title BGM plays at volume 0.
        Assert.Equal(new[] { "Sound BGM0 title volume 0" }, Play.Lines("Sound BGM0"));

        Play.Launch(saveFolder: Play.SaveFolder);
        // The settings are still in place after a relaunch on the same save folder, and the
        // sliders show them again.
        foreach (var (command, value) in settings) Assert.Equal(expected(command), value(), 3);
        Play.Do("ConfigButton.OnSubmit");
        Play.Wait(1);
        Assert.Equal(3, Play.Find<UnityEngine.UI.Slider>("MessageSpeed").value, 3);
        Assert.True(Play.Find<UnityEngine.UI.Toggle>("SEMute").isOn);
        // Initialize restores the defaults: message speed 0.75, no mute, and a title BGM volume of
        // 0.64. Those defaults also survive the next relaunch.
        Play.Do("ConfigWindowInitialize.OnSubmit");
        Assert.Equal(0.75f, c().messageSpeed);
        Assert.False(c().GetMasterVolumeMute());
        Assert.Contains("Image ReadColorPreview - at (0,-360)\n", Play.Screen.Replace("\r", ""));
        Assert.Equal(new[] { "Sound BGM0 title volume 0.64" }, Play.Lines("Sound BGM0"));
        Play.Launch(saveFolder: Play.SaveFolder);
        Assert.Equal(0.75f, c().messageSpeed);
    }

    [Fact]
    public void HowToPlayOpensAndClosesAndTheSiteLinkOpens()
    {
        Play.Launch();
        Play.Do("HowToPlayButton.OnSubmit");
        Play.Wait(1);
        Assert.Contains("Text HowToPlayText: 画面をタップすると", Play.Screen);
        Assert.Contains("Text HowToPlayCloseLabel: 閉じる\n", Play.Screen.Replace("\r", ""));
        Play.Do("HowToPlayClose.OnSubmit");
        Play.Wait(1);
        // The title button's own label is removed first, so only the how-to-play window's parts
        // are checked.
        Assert.DoesNotContain("HowToPlay", Play.Screen.Replace("HowToPlayButtonLabel", ""));
        // The site button only prints one OpenURL line.
        Assert.Equal(new[] { "OpenURL: https://studio-site.example/13h/" }, Printed(() => Play.Do("OfficialSiteButton.OnSubmit")));
        AtTitle();
    }
}
