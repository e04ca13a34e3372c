/*
 * Scenario tests for what the game screen shows. Each test launches a script, then moves time on
 * with Play.Wait and Tap. It compares the screen lines that Play.Lines returns for a prefix. In
 * those lines, sprite and animation positions show script pixels divided by 100: for example, -200
 * appears as -2. Background positions show script values as they are. Times in the scripts are in
 * milliseconds. The tests cover typed messages and the log, backgrounds, scenes, sprites and
 * decals, animations, shakes, films, zoom, the window spring, and which waits a tap can cut short.
 */
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// The script copy of this text has ⏎ removed. The expected screen lines keep it where the
    /// shown text breaks.
    /// </summary>
    const string Text1 = "ここは海辺の小さな町。潮風吹くこの小さな町で、⏎物語は今始まります。";

    /// <summary>The screen's lines that start with this, joined by "|".</summary>
    static string Shown(string start) { return string.Join("|", Play.Lines(start)); }

    /// <summary>
    /// Presses next, then waits the given number of seconds.
    /// </summary>
    static void Tap(float wait)
    {
        Play.Do("Game.OnPressNext");
        Play.Wait(wait);
    }

    [Fact]
    public void MessagesTypeOutGoOnByTapsAreLoggedAndPrintInTheReadColourWhenPlayedAgain()
    {
        // The script shows a message, appends ね to it, clears it, waits 1000 ms, and shows a
        // second message from another speaker.
        var main = "MESSAGE \"" + Text1.Replace("⏎", "") + "\" \"N\"\nADDMESSAGE \"ね\"\nCLEARMESSAGE\nWAIT 1000\nMESSAGE \"次\" \"B\"\nend";
        Play.Launch(main);
        // The speed is set before NewGame. At this speed, one second reveals four more characters.
        ConfigManager.Instance.messageSpeed = 0.5f;
        Play.NewGame();
        int shown = Shown("Text Message").Length;
        Play.Wait(1);
        Assert.Equal(shown + 4, Shown("Text Message").Length);
        // The first tap shows the whole message at once. A second tap leaves it unchanged, and
        // only the third shows ADDMESSAGE's ね.
        Tap(0);
        Assert.Equal("Text Message: " + Text1, Shown("Text Message"));
        Tap(0);
        Assert.Equal("Text Message: " + Text1, Shown("Text Message"));
        Tap(0);
        Assert.Equal("Text Message: " + Text1 + "ね", Shown("Text Message"));
        // That tap reaches CLEARMESSAGE. WAIT 1000 then holds back 次 until the next wait.
        Tap(0.5f);
        Assert.Equal("", Shown("Text Message"));
        Play.Wait(1);
        Assert.Equal("Text Message: 次", Shown("Text Message"));
        Play.Do("Game.OnPressMenu");
        Play.Wait(1);
        Play.Do("MenuLog.OnSubmit");
        Play.Wait(1);
        // The log keeps the appended ね in the same entry as the first message, with each speaker's
        // name.
        Assert.Equal("Text LogName: N|Text LogMessage: " + Text1 + "ね|Text LogName: B|Text LogMessage: 次", Shown("Text Log"));

        // On a second run with the same save folder, the messages count as already read. The blue
        // read colour is set to 0, so read text shows as rgb(1,1,0). DialogNo turns down resuming
        // the auto save.
        Play.Launch(main, null, Play.SaveFolder);
        Play.Do("ConfigButton.OnSubmit");
        Play.Wait(1);
        Play.Do("ReadColorB.value 0", "ConfigWindowClose.OnSubmit");
        Play.NewGame();
        Play.Do("DialogNo.OnSubmit");
        Play.Wait(2);
        Assert.EndsWith(" rgb(1,1,0)", Shown("Text Message"));
    }

    [Fact]
    public void BackgroundsFadeInWithAMaskLoopScrollShakeAndFadeOut()
    {
        Play.Launch("DRAWBG \"bg01\" 1000\nWAITFORINPUT\nDRAWBGWITHMASK \"bg02\" \"mask01\" 3 1000\nWAITFORINPUT\nDRAWBGWITHLOOP \"bg03\" 144 0 0\nWAITFORINPUT\n"
            + "DRAWBGWITHSCROLL \"bg01\" 0 0 100 50 0 1000\nSTARTSHAKINGOFBG 128 20 0 0 0 0\nWAITFORINPUT\nTERMINATESHAKINGOFBG 0 1\nFADEBG 1000\nWAITFORINPUT\n"
            + "DRAWBG \"bg02\" 0\nFADEBGWITHMASK \"mask01\" 3 1000\nWAITFORINPUT\nend");
        Play.NewGame();
        // Right after NewGame the first background is still fading in.
        Assert.Contains(" alpha ", Shown("RawImage BG"));
        Play.Wait(1);
        Assert.Equal("RawImage BG1 bg01 at (0,0)", Shown("RawImage BG"));
        Tap(0.3f);
        // At 0.3 s into the 1000 ms mask transition, the new image in BG0 is at alpha 0.3 over
        // BG1.
        Assert.Equal("RawImage BG1 bg01 at (0,0)|RawImage BG0 bg02 at (0,0) alpha 0.3", Shown("RawImage BG"));
        Play.Wait(1);
        Assert.Equal("RawImage BG0 bg02 at (0,0)", Shown("RawImage BG"));
        Tap(1);
        Assert.Equal("RawImage BG1 bg03 at (0,0)", Shown("RawImage BG"));
        // The loop scrolls the texture's uvRect, not the image position. After a second, x is near
        // 0.1.
        Assert.InRange(Play.Find<RawImage>("BG1").uvRect.x, 0.09f, 0.11f);
        Tap(1.2f);
        // The scroll ends at (100,50), but the shake moves x, so x must not read 100.
        Assert.Matches(@"^RawImage BG0 bg01 at \((?!100,)[-\d.]+,50\)$", Shown("RawImage BG"));
        Tap(0.3f);
        // Stopping the shake puts the image back at (100,50). FADEBG then fades it out.
        Assert.StartsWith("RawImage BG0 bg01 at (100,50) alpha ", Shown("RawImage BG"));
        Play.Wait(1);
        Assert.Equal("", Shown("RawImage BG"));
        // The 0 ms DRAWBG shows bg02 at once, so only the masked fade-out is seen.
        Tap(0.3f);
        Assert.StartsWith("RawImage BG1 bg02 at (0,0) alpha ", Shown("RawImage BG"));
        Play.Wait(1);
        Assert.Equal("", Shown("RawImage BG"));
    }

    [Fact]
    public void ScenesChangeWithTheSpritesDrawnForThemShakeAndFadeAndTheSceneNameIsSaved()
    {
        Play.Launch("SETSCENENAME \"第一話\"\nDRAWSPRITE 0 \"chara01\" 0 0 0 50 0 0 255 1 0 0\nDRAWSCENE \"bg01\" 1000\nMESSAGE \"a\" \"A\"\n"
            + "DRAWSPRITE 1 \"chara02\" 0 0 0 50 0 0 255 1 0 0\nDRAWSCENEWITHMASK \"bg02\" \"mask01\" 3 0 1000\nSTARTSHAKINGOFSCENE 128 20 0 0 0 0\nMESSAGE \"b\" \"A\"\n"
            + "TERMINATESHAKINGOFSCENE 0 1\nFADESCENE 1000\nWAITFORINPUT\nFADESCENEWITHMASK \"mask01\" 3 0 1000\nWAITFORINPUT\nend");
        Play.NewGame();
        Play.Wait(1);
        // The sprite drawn before DRAWSCENE goes into the scene and shows under the name
        // Sprite0Image.
        Assert.Equal("RawImage BG1 bg01 at (0,0)|RawImage SceneImage0 SceneTexture0 at (0,0)", Shown("RawImage "));
        Assert.Equal("Sprite Sprite0Image chara01 at (0,0)", Shown("Sprite "));
        Assert.Equal("Text Message: a", Shown("Text Message"));
        // SETSCENENAME is stored in the auto save.
        Assert.Equal("第一話", SaveDataManager.Instance.GetSaveData(SaveDataManager.AUTOSAVE).sceneName);
        Tap(2);
        // The scene shake moves SceneImage1 in x only.
        Assert.Matches(@"^RawImage BG0 bg02 at \(0,0\)\|RawImage SceneImage1 SceneTexture1 at \((?!0,)[-\d.]+,0\)$", Shown("RawImage "));
        Assert.Equal("Sprite Sprite1Image chara02 at (0,0)", Shown("Sprite "));
        Assert.Equal("Text Message: b", Shown("Text Message"));
        Tap(1.5f);
        // After FADESCENE only the old scene image is left. Sprites and the message are gone too.
        Assert.Equal("RawImage SceneImage0 SceneTexture0 at (0,0)", Shown("RawImage "));
        Assert.Equal("", Shown("Sprite ") + Shown("Text Message"));
        Tap(0.3f);
        // FADESCENEWITHMASK shows SceneImage1 fading over SceneImage0.
        Assert.StartsWith("RawImage SceneImage0 SceneTexture0 at (0,0)|RawImage SceneImage1 SceneTexture1 at (0,0) alpha ", Shown("RawImage "));
    }

    [Fact]
    public void SpritesDrawWithTheirDecalsMoveShakeAndFadeOneByOneOrByRange()
    {
        Play.Launch("DRAWSPRITE 0 \"chara01_smile\" 0 -200 0 50 0 0 255 1 1000 1\nWAITFORINPUT\nSETDECALSPRITE \"chara02_wink\" \"chara02\"\n"
            + "DRAWSPRITE 1 \"chara02_wink\" 200 -200 0 50 0 0 255 2 0 0\nMOVESPRITE 0 -150 100 0 90 128 0 0 1000 1\nSTARTSHAKINGOFSPRITE 1 128 20 0 0 0 0\nWAITFORINPUT\n"
            + "TERMINATESHAKINGOFSPRITE 1 0 1\nFADESPRITE 0 1000 1\nDRAWSPRITE 2 \"chara01\" 0 0 0 50 0 0 255 1 0 0\nDRAWSPRITE 3 \"chara01_angry\" 0 0 0 50 0 0 255 1 0 0\nWAITFORINPUT\n"
            + "FADESPRITERANGE 1 2 1000 1\nWAITFORINPUT\nend");
        Play.NewGame();
        Play.Wait(1);
        // Sprite lines name the base image and the decal joined by +.
        Assert.Equal("Sprite Sprite0Image chara01+chara01_smile at (0,-2)", Shown("Sprite "));
        Tap(0.3f);
        // The move to (-150,100) over 1000 ms is traced at 0.3 s: x = 0 + 0.3 × -1.5 = -0.45 and y
        // = -2 + 0.3 × 3 = -1.1.
        Assert.Equal("Sprite Sprite0Image chara01+chara01_smile at (-0.45,-1.1) alpha 0.9|Sprite Sprite1Image chara02+chara02_wink at (2,-2)", Shown("Sprite "));
        Play.Wait(1.5f);
        // Sprite 0 ends at (-1.5,1) with alpha 0.5 from 128. Sprite 1 is still shaking, so its x
        // must not read 2.
        Assert.Matches(@"^Sprite Sprite0Image chara01\+chara01_smile at \(-1.5,1\) alpha 0.5\|Sprite Sprite1Image chara02\+chara02_wink at \((?!2,)[\d.]+,-2\)$", Shown("Sprite "));
        Tap(1.5f);
        // Image names are pool slots, not sprite ids. After sprite 0 fades, Sprite0Image shows
        // sprite 2 (chara01) and Sprite2Image shows sprite 3.
        Assert.Equal("Sprite Sprite0Image chara01 at (0,0)|Sprite Sprite1Image chara02+chara02_wink at (2,-2)|Sprite Sprite2Image chara01+chara01_angry at (0,0)", Shown("Sprite "));
        Tap(1.5f);
        // FADESPRITERANGE 1 2 removes sprites 1 and 2 and leaves sprite 3.
        Assert.Equal("Sprite Sprite2Image chara01+chara01_angry at (0,0)", Shown("Sprite "));
    }

    [Fact]
    public void TimedAnimationsGoAfterTheirTimeOrATapAndLoopingOnesStayUntilDeleted()
    {
        // A time of -1 loops until DELETEANIMATION. 2000 means the animation ends on its time or
        // on a tap.
        Play.Launch("DRAWANIMATION 1 \"star\" 100 300 0 0 0 -1 0\nDRAWANIMATION 0 \"star\" 0 200 0 0 0 2000 1\nWAITFORINPUT\n"
            + "DRAWANIMATION 2 \"star\" 0 100 0 0 0 2000 1\nWAITFORINPUT\nDELETEANIMATION 1\nWAITFORINPUT\nend");
        Play.NewGame();
        Assert.Equal("Sprite star star at (1,3)|Sprite star star at (0,2)", Shown("Sprite "));
        Play.Wait(1.5f);
        // The timed animation 0 is gone by now, while the looping animation 1 stays.
        Assert.Equal("Sprite star star at (1,3)", Shown("Sprite "));
        Tap(0.3f);
        Assert.Equal("Sprite star star at (1,3)|Sprite star star at (0,1)", Shown("Sprite "));
        // A tap removes the timed animation 2 at once.
        Tap(0);
        Assert.Equal("Sprite star star at (1,3)", Shown("Sprite "));
        Play.Wait(0.3f);
        // DELETEANIMATION 1 clears the last looping animation.
        Tap(0.3f);
        Assert.Equal("", Shown("Sprite "));
    }

    [Fact]
    public void AShakeStartedAgainEndsWhereTheSpriteStands()
    {
        Play.Launch("DRAWSPRITE 0 \"chara01\" 0 -200 0 50 0 0 255 1 0 0\nSTARTSHAKINGOFSPRITE 0 128 20 0 0 0 0\nWAITFORINPUT\n"
            + "STARTSHAKINGOFSPRITE 0 128 20 0 0 0 0\nWAITFORINPUT\nTERMINATESHAKINGOFSPRITE 0 0 1\nWAITFORINPUT\nend");
        Play.NewGame();
        // A shake started again while already shaking must still end where the sprite was drawn,
        // at (0,-2).
        Tap(0.3f);
        Tap(0.3f);
        Assert.Equal("Sprite Sprite0Image chara01 at (0,-2)", Shown("Sprite "));
    }

    [Fact]
    public void AnimationsBeyondThePoolAreLeftOutAndDeletingOneIsHarmless()
    {
        var draw = "";
        // Five looping animations are drawn, but only ids 0 to 3 are shown. Deleting id 4, which
        // is not shown, causes no error.
        for (int id = 0; id < 5; id++) draw += "DRAWANIMATION " + id + " \"star\" 0 " + id * 100 + " 0 0 0 -1 0\n";
        Play.Launch(draw + "DELETEANIMATION 4\nWAITFORINPUT\nend");
        Play.NewGame();
        Assert.Equal("Sprite star star at (0,0)|Sprite star star at (0,1)|Sprite star star at (0,2)|Sprite star star at (0,3)", Shown("Sprite "));
    }

    [Fact]
    public void FilmsBlackAndWhiteOutsZoomAndTheMessageWindowShakesAndSprings()
    {
        Play.Launch("DRAWFILM 255 128 0 96 1000 1\nWAITFORINPUT\nFADEFILM 1000 1\nBLACKOUT 1000 1\nWAITFORINPUT\nWHITEOUT 1000 1\nFADEFILM 0 0\nENLARGESCREEN 0 0 200 1000 1\nWAITFORINPUT\n"
            + "RESETSCREEN 1000 1\nMESSAGE \"揺れ\" \"n\"\nSTARTSHAKINGOFWINDOW 128 20 0 0 0 0\nWAITFORINPUT\nTERMINATESHAKINGOFWINDOW 0 1\nSPRINGTEXT 150 1000\nWAITFORINPUT\nend");
        Play.NewGame();
        var scene = Play.Find<RawImage>("SceneImage1");
        var area = Play.Find<MessageWindow>("MessageWindow").messageArea;
        Play.Wait(1);
        // The film colour 255 128 0 with alpha 96 shows as rgb(1,0.5,0) alpha 0.38, since 96 / 255
        // ≈ 0.38.
        Assert.Equal("Sprite FilmImage film at (0,0) rgb(1,0.5,0) alpha 0.38", Shown("Sprite "));
        Tap(2.5f);
        Assert.Equal("Sprite FilmImage film at (0,0) rgb(0,0,0)", Shown("Sprite "));
        Tap(0.5f);
        // WHITEOUT, then FADEFILM 0 0, leaves the film at alpha 0.5 half a second in.
        Assert.Equal("Sprite FilmImage film at (0,0) alpha 0.5", Shown("Sprite "));
        Play.Wait(2);
        Assert.Equal("", Shown("Sprite "));
        // A 200% zoom at (0,0) shows half of the texture. That gives a width and height of 0.5 and
        // an offset of 0.25.
        Assert.Equal(new UnityEngine.Rect(0.25f, 0.25f, 0.5f, 0.5f), scene.uvRect);
        Tap(2);
        Assert.Equal(new UnityEngine.Rect(0, 0, 1, 1), scene.uvRect);
        Tap(1);
        // The window shake moves MessageBG, so its x must not read 0.
        Assert.Matches(@"^Image MessageBG - at \((?!0,)", Shown("Image MessageBG"));
        Tap(0.3f);
        Assert.Equal("Image MessageBG - at (0,-400) rgb(0,0,0)", Shown("Image MessageBG"));
        // SPRINGTEXT 150 enlarges the message area. The next tap returns it to scale 1.
        Assert.True(area.localScale.x > 1.2f);
        Tap(0);
        Assert.Equal(1, area.localScale.x);
    }

    [Fact]
    public void ATapEndsSkippableEffectsAtOnceButNotAFilmsForcedWait()
    {
        Play.Launch("DRAWSPRITE 0 \"chara01\" 0 0 0 50 0 0 255 1 5000 0\nSTARTSHAKINGOFBG 128 20 0 0 30 0\nDRAWBG \"bg01\" 5000\nMESSAGE \"a\" \"A\"\n"
            + "BLACKOUT 3000 1\nMESSAGE \"b\" \"A\"\nend");
        Play.NewGame();
        // Before any tap, the 5000 ms background fade and the shake are both in progress, and no
        // message is shown yet.
        Assert.Matches(@"^RawImage BG1 bg01 at \((?!0,).* alpha ", Shown("RawImage BG"));
        Assert.Equal("", Shown("Text Message"));
        // One tap finishes the sprite fade, the background fade and the shake together.
        Tap(0);
        Assert.Equal("RawImage BG1 bg01 at (0,0)", Shown("RawImage BG"));
        Assert.Equal("Sprite Sprite0Image chara01 at (0,0)", Shown("Sprite "));
        Play.Wait(1);
        Assert.Equal("Text Message: a", Shown("Text Message"));
        Tap(0.5f);
        Tap(0);
        // The BLACKOUT 3000 film wait cannot be skipped: message b appears only once the three
        // seconds have passed.
        Assert.Contains(" alpha ", Shown("Sprite FilmImage"));
        Play.Wait(3);
        Assert.Equal("Text Message: b", Shown("Text Message"));
    }
}
