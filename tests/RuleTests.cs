/*
 * Tests game rules that need little or no scene. They cover FlagManager flags and work values with
 * separate global and local save data, Japanese line-break rules and tag handling from Utility,
 * and binary round trips of SaveData and MessageData. Two tests use Play: one checks the looping
 * menu pages, the other checks save slot bookkeeping. NewFlags calls Host.Reset before building a
 * manager, so flag tests start without state from earlier tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class RuleTests
{
    static FlagManager NewFlags()
    {
        Host.Reset();
        return new GameObject("x").AddComponent<FlagManager>();
    }

    [Theory]
    [InlineData(false, 31)]
    [InlineData(false, 63)]
    [InlineData(true, 31)]
    [InlineData(true, 2015)]
    public void FlagBitsAcrossWordsAreSetAndClearedAlone(bool global, int flag)
    {
        // Each flag value and the next one straddle a multiple of 32: 31/32, 63/64 and 2015/2016.
        // Bits on both sides of that boundary are therefore checked.
        var flags = NewFlags();
        Action<int, bool> set = global ? flags.SetGlobalFlag : flags.SetLocalFlag;
        Func<int, bool> get = global ? flags.GetGlobalFlag : flags.GetLocalFlag;
        set(flag, true);
        set(flag + 1, true);
        // flag - 1 and flag + 2 stay false, showing that a set touches only its own bit.
        Assert.Equal(new[] { false, true, true, false }, new[] { get(flag - 1), get(flag), get(flag + 1), get(flag + 2) });
        // Global and local flags are separate stores, so the same number in the other store stays
        // false.
        Assert.False(global ? flags.GetLocalFlag(flag) : flags.GetGlobalFlag(flag));
        set(flag, false);
        Assert.Equal(new[] { false, true }, new[] { get(flag), get(flag + 1) });
    }

    [Fact]
    public void GlobalAndLocalDataReplaceAnotherManagersWhenReadBack()
    {
        var flags = NewFlags();
        flags.StoreValueToGlobalWork(63, -7);
        flags.SetGlobalFlag(32, true);
        flags.AddAlreadyRead("main", 5);
        flags.AddAlreadyRead("sub", 0);
        flags.StoreValueToLocalWork(255, 1234);
        flags.SetLocalFlag(31, true);
        MemoryStream global = new MemoryStream(), local = new MemoryStream();
        flags.SaveGlobal(new BinaryWriter(global));
        flags.SaveLocal(new BinaryWriter(local));

        // other starts with data that the load must replace, not merge. Global flag 0, the read
        // mark main/6 and local flag 0 must all read false afterwards.
        var other = new GameObject("y").AddComponent<FlagManager>();
        other.SetGlobalFlag(0, true);
        other.AddAlreadyRead("main", 6);
        other.SetLocalFlag(0, true);
        // Both blocks are read in turn from one stream. The position check proves that each Load
        // consumes exactly what its Save wrote.
        var reader = new BinaryReader(new MemoryStream(global.ToArray().Concat(local.ToArray()).ToArray()));
        other.LoadGlobal(reader);
        other.LoadLocal(reader);
        Assert.Equal(global.Length + local.Length, reader.BaseStream.Position);
        Assert.Equal((-7, true, false), (other.LoadValueFromGlobalWork(63), other.GetGlobalFlag(32), other.GetGlobalFlag(0)));
        Assert.Equal((true, true, false), (other.IsAlreadyRead("main", 5), other.IsAlreadyRead("sub", 0), other.IsAlreadyRead("main", 6)));
        Assert.Equal((1234, true, false), (other.LoadValueFromLocalWork(255), other.GetLocalFlag(31), other.GetLocalFlag(0)));
    }

    [Fact]
    public void InitializeLocalDataKeepsGlobalData()
    {
        var flags = NewFlags();
        flags.StoreValueToLocalWork(0, 1);
        flags.SetLocalFlag(40, true);
        flags.StoreValueToGlobalWork(0, 2);
        flags.SetGlobalFlag(40, true);
        flags.AddAlreadyRead("main", 1);
        // Clears local work values and local flags. Global work values, global flags and read
        // marks survive.
        flags.InitializeLocalData();
        Assert.Equal((0, false, 2, true, true), (flags.LoadValueFromLocalWork(0), flags.GetLocalFlag(40), flags.LoadValueFromGlobalWork(0), flags.GetGlobalFlag(40), flags.IsAlreadyRead("main", 1)));
    }

    // 5 em a line
    [Theory]
    [InlineData("あいうえお、かき", "あいうえお、\nかき")]
    [InlineData("あいうえお」。か", "あいうえ\nお」。か")]
    [InlineData("あいうえ「おか」", "あいうえ\n「おか」")]
    [InlineData("あいうえおかき", "あいうえお\nかき")]
    [InlineData("あいうえお", "あいうえお")]
    [InlineData("あいう\n、えお", "あいう\n、えお")]
    public void KinsokuFixesLineBreaks(string text, string expected)
    {
        // A width of 50 at font size 10 fits five characters per line. In the first case a plain
        // break after お would start a line with 、, so 、 stays on the first line. In the second
        // case 」。 cannot start a line either, so お moves down with them. In the third case 「
        // cannot end a line, so it moves down. An existing newline is left as it is.
        var result = Utility.SetKinsoku(text, new TextGenerationSettings { generationExtents = new Vector2(50, 100), fontSize = 10, horizontalOverflow = HorizontalWrapMode.Wrap }, out var breakLines);
        Assert.Equal(expected, result);
        // One break index is reported for each newline added, and each index points at that
        // newline in the result.
        Assert.Equal(expected.Length - text.Length, breakLines.Length);
        Assert.All(breakLines, p => Assert.Equal('\n', result[p]));
    }

    [Theory]
    [InlineData("あいう", 0)]
    [InlineData("あ\n、い", 2)]
    [InlineData("あい、", 2)]
    [InlineData("あい、\nう", 2)]
    [InlineData("「あ", 1)]
    [InlineData("」」」", 1)]
    public void KinsokuLeavesBreaksItCannotMove(string text, int lineStart)
    {
        // -1 means there is no break to move for a line starting at lineStart. Examples are a line
        // that starts right after an explicit newline, and a line made only of closing marks.
        Assert.Equal(-1, Utility.CheckKinsoku(text, lineStart));
    }

    [Fact]
    public void NoTagsReportsWhereTagsWere()
    {
        // Each tag is reported by its position in the stripped text and its own length. For
        // example, </b> has 4 characters and sits at index 3, before "d".
        Assert.Equal("abcd", "a<b>bc</b><i>d</i>".NoTags(out var tags));
        Assert.Equal(new[] { (1, 3), (3, 4), (3, 3), (4, 4) }, tags.Select(t => (t.idx, t.count)));
    }

    [Fact]
    public void ApplyRulesKeepsWordsTogetherOutsideBspAndTags()
    {
        // Plain spaces become U+00A0 and a literal backslash-n becomes a newline. Inside bsp,
        // spaces stay breakable and the bsp tags are dropped. The quad tag is kept whole, spaces
        // included.
        Assert.Equal("a\u00A0b\nc d\u00A0e\u00A0f g\u00A0<quad size=20 x=1>h\u00A0i",
            "a b\\n<bsp>c d</bsp> e <bsp>f g</bsp> <quad size=20 x=1>h i".ApplyRules());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SaveDataAndMessageDataReadBackWhatTheyWrote(bool thumbnail)
    {
        var date = new DateTime(2024, 5, 6, 7, 8, 9);
        // The thumbnail case stores the JPG bytes of a 3x2 texture. The other case stores none.
        var jpg = thumbnail ? new Texture2D(3, 2).EncodeToJPG() : null;
        var saved = new SaveData();
        saved.Initialize(date, "一", "名", "本文", jpg);
        var stream = new MemoryStream();
        var bw = new BinaryWriter(stream);
        saved.Save(bw);
        // MessageData is written straight after SaveData on the same writer. SaveData.Load must
        // therefore stop exactly at its own end for message.Load to work.
        new MessageData { name = "B", message = "次", alreadyRead = true }.Save(bw);

        var br = new BinaryReader(new MemoryStream(stream.ToArray()));
        var data = new SaveData();
        var message = new MessageData();
        data.Load(br);
        message.Load(br);
        Assert.Equal(stream.Length, br.BaseStream.Position);
        Assert.Equal((date, "一", "名", "本文"), (data.date, data.sceneName, data.name, data.message));
        Assert.Equal(("B", "次", true), (message.name, message.message, message.alreadyRead));
        Assert.Equal(jpg, data.ssData);
        // ss is rebuilt from the loaded bytes and keeps the 3x2 size. Without bytes it stays null.
        Assert.Equal(thumbnail ? "3x2" : null, data.ss == null ? null : data.ss.width + "x" + data.ss.height);
    }

    [Fact]
    public void MenuPagesTurnByDragsLoopAndJumpToAnItemsPage()
    {
        Play.Launch();
        Play.NewGame();
        var menu = Play.Find<FixedLoopScrollRect>("Menu");
        var pages = menu.content.Cast<RectTransform>().ToArray();
        var reported = new List<int>();
        menu.SetItemChangedAction(reported.Add);
        // Each drag is split into two OnDrag halves between a begin and an end.
        void Drag(float x)
        {
            menu.OnBeginDrag(new PointerEventData());
            for (int i = 0; i < 2; i++)
                menu.OnDrag(new PointerEventData { delta = new Vector2(x / 2, 0) });
            menu.OnEndDrag(new PointerEventData());
        }
        // -140 leaves page 0 in place, while -150 turns to page 1. Dragging right from page 0
        // wraps to page 4, and dragging left from 4 wraps back to 0.
        Drag(-140);
        Drag(-150);
        Drag(150);
        Drag(150);
        Drag(-150);
        Assert.Equal(new[] { 0, 1, 0, 4, 0 }, reported);
        // The five pages are 720 apart and placed around the current page 0, so pages 3 and 4 sit
        // to its left.
        Assert.Equal(new[] { 0f, 720f, 1440f, -1440f, -720f }, pages.Select(p => p.anchoredPosition.x));

        var slider = Play.Find<RectTransform>("MasterVolume");
        // Picking a control inside page 4 makes that page current and reports 4 again. Picking
        // MenuClose returns false and reports nothing new.
        Assert.True(menu.SetCurrentItem(slider));
        Assert.False(menu.SetCurrentItem(Play.Find<RectTransform>("MenuClose")));
        Assert.Equal(4, reported.Last());
        Assert.Equal((true, true, false), (menu.IsCurrentItem(pages[4]), menu.IsCurrentItem(slider), menu.IsCurrentItem(pages[0])));
    }

    [Fact]
    public void LastSaveIsTheNewestSlotAndDeletingRemovesFileAndSlot()
    {
        Play.Launch();
        Play.NewGame();
        var saves = SaveDataManager.Instance;
        // Slots are saved in the order 2, 7, 5. The last save is the newest one written, 5, not
        // the highest number, 7.
        foreach (var slot in new[] { 2, 7, 5 })
            saves.SaveLocalData(slot, Play.Find<GameMainContoller>("Game"));
        Assert.Equal(5, saves.GetLastSaveID());
        saves.DeleteLocalData(5);
        // Once slot 5 is deleted, the last save falls back to the next newest, 7.
        Assert.Equal((false, 7), (saves.GetSaveData(5) != null, saves.GetLastSaveID()));

        // Relaunching on the same folder must rebuild the same slots from the files on disk.
        Play.Launch(saveFolder: Play.SaveFolder);
        saves = SaveDataManager.Instance;
        Assert.Equal((true, false, 7), (saves.GetSaveData(2) != null, saves.GetSaveData(5) != null, saves.GetLastSaveID()));
    }
}
