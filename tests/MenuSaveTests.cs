/*
 * Drives the menu, log, save, load, quick-save, auto-save, config and title dialogs through
 * presses and horizontal drags. It checks the resulting screen lines, time scale, save data and
 * files. Two is a short scenario with a scene name and two messages, used where the content does
 * not matter. Menu opens the menu and presses one item, waiting a second after each step. Drag
 * sends a begin, a move by the given horizontal offset and an end, then waits a second. Several
 * tests relaunch onto Play.SaveFolder to check what survives in the kept data.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MenuSaveTests
{
    /// <summary>
    /// The scene name and first message appear on a save slot, and the second message tells a save
    /// at the first message apart from the game after one press.
    /// </summary>
    const string Two = "SETSCENENAME \"第一話\"\nMESSAGE \"一\" \"A\"\nMESSAGE \"二\" \"B\"\nend";

    static void Menu(string item)
    {
        Play.Do("MenuButton.OnSubmit");
        Play.Wait(1);
        Play.Do(item + ".OnSubmit");
        Play.Wait(1);
    }

    static void Drag(int x)
    {
        Play.Do("Game.OnBeginDrag", "Game.OnDrag " + x, "Game.OnEndDrag");
        Play.Wait(1);
    }

    [Fact]
    public void MenuOpensClosesTurnsPagesAndResumesWithTheConfig()
    {
        Play.Launch(Two);
        Play.NewGame();
        Play.Do("MenuButton.OnSubmit");
        Play.Wait(1);
        // The open menu shows its Log label and holds time at scale 0 until MenuClose is pressed.
        Assert.Contains("Text MenuLogLabel: Log", Play.Screen);
        Assert.Equal(0, Time.timeScale);
        Play.Do("MenuClose.OnSubmit");
        Play.Wait(1);
        Assert.Empty(Play.Lines("Text MenuLogLabel"));
        Assert.Equal(1, Time.timeScale);
        // A left drag of 400 opens the log showing the first message and stops time. A right drag
        // of 400 brings time back to scale 1.
        Drag(-400);
        Assert.Contains("Text LogMessage: 一", Play.Screen);
        Assert.Equal(0, Time.timeScale);
        Drag(400);
        Assert.Equal(1, Time.timeScale);
        Menu("MenuConfig");
        // The expected line shows transparency 5 as an alpha of 0.5 on the message background.
        Play.Do("WindowTransparency.value 5");
        Drag(-400);
        // The left drag made after the config page leaves time at scale 1, unlike the one made
        // from the game.
        Assert.Equal(1, Time.timeScale);
        Assert.Contains("Image MessageBG - at (0,-400) rgb(0,0,0) alpha 0.5", Play.Screen);
    }

    [Fact]
    public void SwipeAndSaveWaitUntilTheGameWaitsForInput()
    {
        Play.Launch("MESSAGE \"一\" \"A\"\nWAIT 5000\nend");
        Play.NewGame();
        Play.Do("Game.OnPressNext");
        // The press has put the script into WAIT 5000, so the left drag opens no log and time
        // stays at 1.
        Drag(-400);
        Assert.Equal(1, Time.timeScale);
        Assert.Empty(Play.Lines("Text LogMessage"));
        Menu("MenuSave");
        Play.Do("SavePageSlot0.OnPress");
        Play.Wait(1);
        // Pressing a save slot during the wait stores nothing in slot 0.
        Assert.Null(SaveDataManager.Instance.GetSaveData(0));
    }

    [Fact]
    public void SavedGameLoadsWhereItWasWithScreenSoundLogAndLocalData()
    {
        // At the first message the state is bg01, bgm02, sprite 0 with the chara02_wink decal,
        // local work 3 = 7 and local flag 5 set. Each of these changes before the second message,
        // so the load below shows that each was restored from the save.
        Play.Launch("SETSCENENAME \"第一話\"\nDRAWBG \"bg01\" 0\nPLAYBGM 0 \"bgm02\" 128 0\nSETDECALSPRITE \"chara02_wink\" \"chara02\"\n"
            + "DRAWSPRITE 0 \"chara02_wink\" 0 0 0 0 0 0 255 1 0 0\nSTOREVALUETOLOCALWORK 3 7\nSETLOCALFLAG 5 1\nMESSAGE \"一\" \"A\"\n"
            + "STOREVALUETOLOCALWORK 3 9\nSETLOCALFLAG 5 0\nSTOPBGM 0\nFADESPRITE 0 0 0\nDRAWBG \"bg02\" 0\nMESSAGE \"二\" \"B\"\nend");
        Play.NewGame();
        Menu("MenuSave");
        Play.Do("SavePageSlot0.OnPress");
        Play.Wait(1);
        // Saving into an empty slot asks nothing. The slot then lists the date, scene name,
        // speaker, message and one thumbnail.
        Assert.Empty(Play.Lines("Text DialogMessage"));
        Assert.Contains("Text Date: " + SaveDataManager.Instance.GetSaveData(0).date.ToString("yyyy/M/d H:mm"), Play.Screen);
        Assert.Contains("Text SceneName: 第一話", Play.Screen);
        Assert.Contains("Text Name: A", Play.Screen);
        Assert.Contains("Text Message: 一", Play.Screen);
        Assert.Single(Play.Lines("RawImage Thumbnail"));
        // The two right drags come before the press, as in the other tests, so that the press
        // advances the game to the second message.
        Drag(400);
        Drag(400);
        Play.Do("Game.OnPressNext");
        Play.Wait(1);
        Menu("MenuLoad");
        Play.Do("LoadPageSlot0.OnPress");
        Play.Wait(1);
        // Loading from a slot asks for confirmation before anything changes.
        Assert.Contains("Text DialogMessage: データをロードします。⏎よろしいですか？", Play.Screen);
        Play.Do("DialogYes.OnSubmit");
        Play.Wait(3);
        Assert.Contains("Text Message: 一", Play.Screen);
        Assert.Contains("RawImage BG1 bg01", Play.Screen);
        Assert.Contains("Sound BGM0 bgm02", Play.Screen);
        Assert.Contains("Sprite Sprite0Image chara02+chara02_wink", Play.Screen);
        // The local values are those at save time, 7 and set, not the 9 and cleared written
        // afterwards.
        Assert.Equal(7, FlagManager.Instance.LoadValueFromLocalWork(3));
        Assert.True(FlagManager.Instance.GetLocalFlag(5));
        Drag(-400);
        // The log comes back as it was at the save, holding only the first message.
        Assert.Equal(new[] { "Text LogMessage: 一" }, Play.Lines("Text LogMessage"));
    }

    [Fact]
    public void OverwriteAsksAndNoLeavesTheSlot()
    {
        Play.Launch(Two);
        Play.NewGame();
        Menu("MenuSave");
        Play.Do("SavePageSlot0.OnPress");
        Drag(400);
        Drag(400);
        Play.Do("Game.OnPressNext");
        Play.Wait(1);
        Menu("MenuSave");
        Play.Do("SavePageSlot0.OnPress");
        Play.Wait(1);
        // Pressing a filled slot asks before overwriting it.
        Assert.Contains("Text DialogMessage: データを上書きします。⏎よろしいですか？", Play.Screen);
        Play.Do("DialogNo.OnSubmit");
        Play.Wait(1);
        // After no, the slot still shows the first message. After yes it shows the second, the
        // game's current message.
        Assert.Contains("Text Message: 一", Play.Screen);
        Play.Do("SavePageSlot0.OnPress");
        Play.Wait(1);
        Play.Do("DialogYes.OnSubmit");
        Play.Wait(1);
        Assert.Contains("Text Message: 二", Play.Screen);
    }

    [Fact]
    public void LoadAndDeleteAskAndNoKeepsTheSlot()
    {
        Play.Launch(Two);
        Play.NewGame();
        Menu("MenuSave");
        Play.Do("SavePageSlot0.OnPress");
        // After the left drag, slot 0 is pressed as a load slot. Answering no leaves it listed
        // with its scene name.
        Drag(-400);
        Play.Do("LoadPageSlot0.OnPress");
        Play.Wait(1);
        Play.Do("DialogNo.OnSubmit");
        Play.Wait(1);
        Assert.Contains("Text SceneName: 第一話", Play.Screen);
        Play.Do("LoadPageSlot0.OnLongPress");
        Play.Wait(1);
        // A long press on the slot asks before deleting. Yes empties the slot and removes its file
        // save001 under Save in the save folder.
        Assert.Contains("Text DialogMessage: データを削除します。⏎よろしいですか？", Play.Screen);
        Play.Do("DialogNo.OnSubmit");
        Play.Wait(1);
        Assert.Contains("Text SceneName: 第一話", Play.Screen);
        Play.Do("LoadPageSlot0.OnLongPress");
        Play.Wait(1);
        Play.Do("DialogYes.OnSubmit");
        Play.Wait(1);
        Assert.Empty(Play.Lines("Text SceneName"));
        Assert.False(File.Exists(Path.Combine(Play.SaveFolder, "Save", "save001")));
    }

    [Fact]
    public void QuickSavePopsUpShowsItsBalloonAndLoadsWithoutAsking()
    {
        Play.Launch(Two);
        Play.NewGame();
        Play.Do("QuickSaveButton.OnSubmit");
        // The quick-save popup shows after half a second and is gone three seconds later.
        Play.Wait(0.5f);
        Assert.Contains("Text QuickSavePopupText: クイックセーブしました", Play.Screen);
        Play.Wait(3);
        Assert.Empty(Play.Lines("Text QuickSavePopupText"));
        Play.Do("Game.OnLongPressQuickSave");
        Play.Wait(1);
        // Holding the quick-save control shows a balloon with the quick save's date, then ⏎ and
        // its message. Releasing the control hides the balloon.
        Assert.Contains("Text QuickSaveDescriptionText: " + SaveDataManager.Instance.GetSaveData(SaveDataManager.QUICKSAVE).date.ToString("yyyy/M/d H:mm") + "⏎一", Play.Screen);
        Play.Do("Game.OnEndLongPressQuickSave");
        Play.Wait(1);
        Assert.Empty(Play.Lines("Text QuickSaveDescriptionText"));
        Play.Do("Game.OnPressNext");
        Play.Wait(1);
        // Quick load returns to the first message without a dialog, unlike loading from a slot.
        Play.Do("QuickLoadButton.OnSubmit");
        Play.Wait(3);
        Assert.Empty(Play.Lines("Text DialogMessage"));
        Assert.Contains("Text Message: 一", Play.Screen);
    }

    [Fact]
    public void WithoutQuickSaveTheBalloonAndQuickLoadDoNothing()
    {
        Play.Launch(Two);
        Play.NewGame();
        // With no quick save, neither the balloon nor quick load does anything, and the game stays
        // on the first message.
        Play.Do("Game.OnLongPressQuickSave", "QuickLoadButton.OnSubmit");
        Play.Wait(3);
        Assert.Empty(Play.Lines("Text QuickSaveDescriptionText"));
        Assert.Contains("Text Message: 一", Play.Screen);
    }

    [Fact]
    public void AutoSaveFollowsEachStepAndResumesFromTheTitle()
    {
        Play.Launch(Two);
        Play.NewGame();
        // The auto-save is rewritten at each message and holds the one on screen.
        Assert.Equal("一", SaveDataManager.Instance.GetSaveData(SaveDataManager.AUTOSAVE).message);
        Play.Do("Game.OnPressNext");
        Play.Wait(1);
        Assert.Equal("二", SaveDataManager.Instance.GetSaveData(SaveDataManager.AUTOSAVE).message);
        Play.Launch(Two, null, Play.SaveFolder);
        Play.Do("StartButton.OnSubmit");
        Play.Wait(1);
        // After relaunching on the same save folder, the start button asks whether to resume. Yes
        // continues at the second message.
        Assert.Contains("Text DialogMessage: 中断データがあります。⏎ロードしますか？", Play.Screen);
        Play.Do("DialogYes.OnSubmit");
        Play.Wait(3);
        Assert.Contains("Text Message: 二", Play.Screen);
    }

    [Fact]
    public void AutoSaveAtAChoiceShowsTheChoicesAgain()
    {
        // The auto-save made at SELECT loads after a relaunch with the choices shown again, and
        // they still branch: Choice1 is nonzero, so jnz goes to hill.
        const string choice = "MESSAGE \"一\" \"A\"\nSETSELECTITEM \"海\"\npop\nSETSELECTITEM \"丘\"\npop\nSELECT\njnz hill\nMESSAGE \"海へ\" \"A\"\nend\nhill:\nMESSAGE \"丘へ\" \"A\"\nend";
        Play.Launch(choice);
        Play.NewGame();
        Play.Do("Game.OnPressNext");
        Play.Wait(1);
        Play.Launch(choice, null, Play.SaveFolder);
        Play.StartAnswering("DialogYes");
        Assert.Contains("Text Choice1Text: 丘", Play.Screen);
        Play.Do("Choice1.OnPress");
        Play.Wait(2);
        Assert.Contains("Text Message: 丘へ", Play.Screen);
    }

    [Fact]
    public void GameConfigAppliesToSoundAndWindowAndIsKeptInSystem()
    {
        const string sound = "PLAYBGM 0 \"bgm02\" 128 0\nPLAYSE 0 \"se02\" 128 64\nMESSAGE \"一\" \"A\"\nend";
        Play.Launch(sound);
        Play.NewGame();
        Menu("MenuConfig");
        // Config changes apply to the playing sounds at once: a script volume of 128 at BGMVolume
        // 5 gives 0.4.
        Play.Do("BGMVolume.value 5", "SEMute.isOn true", "WindowTransparency.value 5");
        Assert.Contains("Sound BGM0 bgm02 volume 0.4", Play.Lines("Sound BGM0"));
        Play.Launch(sound, null, Play.SaveFolder);
        // Declining the resume after a relaunch starts a new game that still has the BGM level,
        // the SE mute and the window transparency, so these settings outlive both the launch and
        // the game.
        Play.StartAnswering("DialogNo");
        Assert.Contains("Sound BGM0 bgm02 volume 0.4", Play.Lines("Sound BGM0"));
        Assert.Contains("Sound SE0 se02 volume 0", Play.Lines("Sound SE0"));
        Assert.Contains("Image MessageBG - at (0,-400) rgb(0,0,0) alpha 0.5", Play.Screen);
    }

    [Fact]
    public void TitleFromTheMenuAsksAndNoStays()
    {
        Play.Launch(Two);
        Play.NewGame();
        // Returning to the title asks first, and no keeps the game at the first message.
        Menu("MenuTitle");
        Assert.Contains("Text DialogMessage: タイトル画面に戻ります。⏎よろしいですか？", Play.Screen);
        Play.Do("DialogNo.OnSubmit");
        Play.Wait(1);
        Assert.Contains("Text Message: 一", Play.Screen);
        Play.Do("MenuTitle.OnSubmit");
        Play.Wait(1);
        Play.Do("DialogYes.OnSubmit");
        Play.Wait(3);
        // Yes returns to the title with its start button and no message line.
        Assert.Contains("Text StartButtonLabel: はじめから", Play.Screen);
        Assert.Empty(Play.Lines("Text Message"));
    }
}
