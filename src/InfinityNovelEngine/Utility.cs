/*
 * Static helpers for the text and UI code. They cover line-break rules that keep Japanese
 * punctuation off the wrong end of a line, a width count in which full-width characters count
 * double, and stripping and rewriting of angle-bracket tags. Coroutine helpers move a
 * RectTransform or fade a CanvasGroup over scaled or unscaled time. SetKinsoku lays text out with
 * a TextGenerator and calls CheckKinsoku on each wrapped line start, inserting a newline and
 * laying out again until no line start needs moving. ApplyRules turns ordinary spaces into
 * non-breaking ones except inside <bsp> blocks and tags, so layout wraps only where an explicit or
 * rule-driven break allows.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// 汎用Utility.
/// </summary>
public static class Utility
{
    #region 禁則処理

    // 禁則文字（行頭禁止）
    private static readonly char[] KINSOKU_FRONT =
    {
        ',', ')', ']', '｝', '、', '。', '）', '〕', '〉', '》', '」', '』', '】', '〙',
        '〗', '〟', '’', '”', '｠', '»', 'ァ', 'ィ', 'ゥ', 'ェ', 'ォ', 'ッ',
        'ャ', 'ュ', 'ョ', 'ヮ', 'ヵ', 'ヶ', 'っ', 'ぁ', 'ぃ', 'ぅ', 'ぇ', 'ぉ', 'っ',
        'ゃ', 'ゅ', 'ょ', 'ゎ', '‐', '゠', '–', '〜',
        'ー', '?', '!', '！', '？', '‼', '⁇', '⁈', '⁉', '・', ':', ';', '。', '.'
    };

    // 禁則文字（行末禁止）
    private static readonly char[] KINSOKU_BACK = { '(', '（', '[', '｛', '〔', '〈', '《', '「', '『', '【', '〘', '〖', '〝', '‘', '“', '｟', '«' };

    /// <summary>
    /// Overload for callers that do not need the inserted break positions.
    /// </summary>
    public static string SetKinsoku(string str, TextGenerationSettings settings)
    {
        int[] breakLines;
        return SetKinsoku(str, settings, out breakLines);
    }

    /// <summary>
    /// 文字列に禁則処理をセットします.
    /// この関数はメモリを大量に消費するため、AppearTextなど毎フレーム処理される下では呼ばれません
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string SetKinsoku(string str, TextGenerationSettings settings, out int[] breakLines)
    {
        TextGenerator textGen = new TextGenerator();

        // Taken from ListPool and handed back via Release before each return.
        List<int> breakLineList = ListPool<int>.Get();

        bool confirmation = false;

        // Layout runs again after every insertion, because a new newline shifts all later
        // wrapping; the loop ends when a pass finds no line start to move.
        while (!confirmation)
        {
            textGen.Populate(str, settings);

            // Single-line text has nothing to wrap, so it comes back unchanged.
            if (textGen.lineCount <= 1)
            {
                breakLines = breakLineList.ToArray();
                ListPool<int>.Release(breakLineList);

                return str;
            }

            for (int i = 1; i < textGen.lineCount; i++)
            {
                UILineInfo line = textGen.lines[i];

                int pos = CheckKinsoku(str, line.startCharIdx);
                if (pos < 0)
                {
                    confirmation = true;
                    continue;
                }

                confirmation = false;
                str = str.Insert(pos, "\n");
                breakLineList.Add(pos);
                break;
            }
        }

        breakLines = breakLineList.ToArray();
        ListPool<int>.Release(breakLineList);

        return str;
    }

    /// <summary>
    /// Returns where to insert a newline so the line starting at lineStartIdx obeys the rules, or
    /// -1 when nothing should change: the start is at 0, follows an explicit newline, or backing up
    /// would reach the text's start.
    /// </summary>
    public static int CheckKinsoku(string str, int lineStartIdx)
    {
        if (lineStartIdx <= 0)
            return -1;
        if (str[lineStartIdx - 1] == '\n')
            return -1;

        int breakPos = lineStartIdx;
        // A forbidden line-start character followed by an ordinary one puts the break just after
        // it, e.g. for "あ。い" wrapped at index 1 the result is 2, so "。" stays with "あ".
        if (CheckKinsokuFront(str[breakPos]))
        {
            if (breakPos + 1 >= str.Length)
                return -1;
            if (str[breakPos + 1] == '\n')
                return -1;

            // Two forbidden characters in a row: step back one and let the loop below search
            // backward.
            if (CheckKinsokuFront(str[breakPos + 1]))
            {
                breakPos--;
            }
            else
            {
                return breakPos + 1;
            }
        }

        // Moves the break back past any character that may not end a line and any that may not
        // start one, e.g. "あ「い" wrapped at 2 backs up to 1 so "「" opens the new line.
        while (breakPos > 0 && (CheckKinsokuBack(str[breakPos - 1]) || CheckKinsokuFront(str[breakPos])))
        {
            breakPos--;
        }

        if (breakPos <= 0)
            return -1;

        return breakPos;
    }

    public static bool CheckKinsokuFront(char ch)
    {
        return Array.Exists(KINSOKU_FRONT, item => item == ch);
    }

    public static bool CheckKinsokuBack(char ch)
    {
        return Array.Exists(KINSOKU_BACK, item => item == ch);
    }

    #endregion 禁則処理

    #region 全角半角

    // 半角全角でテキストの長さをcharacterPerSecondに合わせる
    /// <summary>
    /// 全角かどうか判定
    /// </summary>
    public static bool IsChar2Byte(char c)
    {
        // Single-width cases are code points below 0x81, the listed private-use values and the
        // halfwidth forms 0xFF61 to 0xFF9F; everything else counts as double-width.
        return !(('\x0' <= c && c < '\x81') ||
                 c == '\uf8f0' ||
                 ('\uff61' <= c && c < '\uffa0') ||
                 ('\uf8f1' <= c && c < '\uf8f4'));
    }

    /// <summary>
    /// 2byte文字は2byteで計算したバイト数を返す
    /// </summary>
    public static int GetByteCount(this string self)
    {
        // Full-width characters add 2 and others add 1, e.g. "aあ" gives 3.
        int count = 0;
        for (int i = 0; i < self.Length; i++)
        {
            if (IsChar2Byte(self[i]))
            {
                count++;
            }

            count++;
        }

        return count;
    }

    #endregion 全角半角

    #region タグ

    /// <summary>
    /// A removed tag: idx is its position in the stripped string, count its length.
    /// </summary>
    public class Tag
    {
        public int idx;
        public int count;
    }

    /// <summary>
    /// NoTags
    /// HTMLみたいなタグを削除して、削除したタグを配列にして返す
    /// </summary>
    /// <param name="tags"></param>
    /// <returns></returns>
    public static string NoTags(this string self, out Tag[] tags)
    {
        // Matches come from the original text, so subIdx subtracts the length already removed to
        // map each one into str, e.g. "a<b>c</b>" yields tags (1,3) and (2,4) and returns "ac".
        int subIdx = 0;
        string str = self;

        List<Tag> tagList = ListPool<Tag>.Get();

        var reg = new Regex("<.*?>");
        for (var match = reg.Match(self); match.Success; match = match.NextMatch())
        {
            var t = new Tag();
            t.idx = match.Index - subIdx;
            t.count = match.Value.Length;
            tagList.Add(t);
            subIdx += t.count;

            // タグを削除
            str = str.Remove(t.idx, t.count);
        }

        tags = tagList.ToArray();

        ListPool<Tag>.Release(tagList);

        return str;
    }

    /// <summary>
    /// ApplyRules
    /// 文章に表示ルールを適用する.
    /// \n 改行コード置換
    /// ・半角スペースを折れずのスペースに置換
    /// <bsp></bsp> タグを外し、以内の文字の折れずのスペースを半角スペースに戻す
    /// <タグ> タグ内の折れずのスペースを半角スペースに戻す
    /// これで禁則処理がある箇所以外は単語途中で改行されなくなる
    /// </summary>
    public static string ApplyRules(this string self)
    {
        // Turns the two-character sequence backslash n into a real newline before spaces are made
        // non-breaking.
        var result = self.Replace("\\n", "\n");

        result = result.Replace(' ', '\u00A0');

        var regExp = new Regex(@"<bsp>(?<text>.*?)</bsp>", RegexOptions.Singleline);
        var match = regExp.Match(result);

        // Each <bsp> block shrinks the text by its two tags, 11 characters, and subIdx maps the
        // next match from the original text accordingly, e.g. "a<bsp>b c</bsp>" becomes "ab c"
        // with an ordinary space.
        int subIdx = 0;

        while (match.Success)
        {
            var text = match.Groups["text"].Value;
            var index = match.Index - subIdx;

            result = result.Remove(index, match.Value.Length);
            result = result.Insert(index, text.Replace('\u00A0', ' '));

            subIdx += match.Value.Length - text.Length;

            match = match.NextMatch();
        }

        // タグ内の折れないスペースを半角スペースに戻す
        regExp = new Regex("<.*?>", RegexOptions.Singleline);
        match = regExp.Match(result);

        subIdx = 0;

        // Replacement keeps every tag the same length, so match indexes from the earlier string
        // still line up and no offset is needed.
        while (match.Success)
        {
            result = result.Remove(match.Index, match.Value.Length);
            result = result.Insert(match.Index, match.Value.Replace('\u00A0', ' '));

            match = match.NextMatch();
        }

        return result;
    }

    #endregion タグ

    #region Unity系

    /// <summary>
    /// 親イベントハンドラー実行.
    /// </summary>
    /// <typeparam name="T">EventSystemHandlerのコンポーネント.</typeparam>
    /// <param name="action">Actionの内容.</param>
    /// <returns></returns>
    public static bool DoParentEventSystemHandler<T>(this Transform self, Action<T> action) where T : IEventSystemHandler
    {
        // The search starts at the parent, so a handler on self is never used;
        // GetComponentInParent also checks that parent itself.
        if (self.parent == null)
        {
            return false;
        }

        var handler = self.parent.GetComponentInParent<T>();
        // False when no ancestor has a T.
        if (handler is T)
        {
            action(handler);
            return true;
        }

        return false;
    }

    /// <summary>
    /// RectTransform移動.
    /// </summary>
    /// <param name="nextPosition">移動先座標.</param>
    /// <param name="time">移動時間.</param>
    /// <param name="unscaledTime">ゲームの停止に影響されないかどうか.</param>
    /// <param name="callback">移動完了時に呼ばれるコールバック.</param>
    /// <returns></returns>
    public static IEnumerator Move(this RectTransform self, Vector2 nextPosition, float time, bool unscaledTime = false, Action callback = null)
    {
        // Lerp clamps the fraction, and the final assignment lands exactly on nextPosition; time 0
        // skips the loop and jumps there in one step.
        var startPosition = self.anchoredPosition;

        if (unscaledTime)
        {
            var startTime = Time.unscaledTime;

            while (Time.unscaledTime < startTime + time)
            {
                self.anchoredPosition = Lerp(startPosition, nextPosition, (Time.unscaledTime - startTime) / time);
                yield return null;
            }
        }
        else
        {
            var startTime = Time.time;

            while (Time.time < startTime + time)
            {
                self.anchoredPosition = Lerp(startPosition, nextPosition, (Time.time - startTime) / time);
                yield return null;
            }
        }

        self.anchoredPosition = nextPosition;

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// 2次元Vector線形補間.
    /// </summary>
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
    {
        // Componentwise Mathf.Lerp, so t is clamped to 0..1.
        return new Vector2(
            Mathf.Lerp(a.x, b.x, t),
            Mathf.Lerp(a.y, b.y, t)
            );
    }

    /// <summary>
    /// アルファ値変更.
    /// </summary>
    /// <param name="self">元色.</param>
    /// <param name="alpha">アルファ値.</param>
    /// <returns>色.</returns>
    public static Color Alpha(this Color self, float alpha)
    {
        // Color is a struct, so the caller's value is unchanged.
        Color c = self;
        c.a = alpha;
        return c;
    }

    /// <summary>
    /// フェードイン.
    /// </summary>
    /// <param name="time">時間.</param>
    /// <param name="unscaledTime">ゲームの停止に影響されないかどうか.</param>
    /// <returns></returns>
    public static IEnumerator Show(this CanvasGroup self, float time, bool unscaledTime = false, Action callback = null)
    {
        // While fading, outline alpha follows the cube of the group alpha, e.g. 0.5 gives 0.125;
        // at the end it is set to the plain alpha.
        var outlines = self.GetComponentsInChildren<CircleOutline>();
        var startAlpha = self.alpha;

        if (unscaledTime)
        {
            var startTime = Time.unscaledTime;

            while (Time.unscaledTime < startTime + time)
            {
                self.alpha = Mathf.Lerp(startAlpha, 1f, (Time.unscaledTime - startTime) / time);
                foreach (var outline in outlines)
                {
                    outline.SetFadeAlpha(self.alpha * self.alpha * self.alpha);
                }
                yield return null;
            }
        }
        else
        {
            var startTime = Time.time;

            while (Time.time < startTime + time)
            {
                self.alpha = Mathf.Lerp(startAlpha, 1f, (Time.time - startTime) / time);
                foreach (var outline in outlines)
                {
                    outline.SetFadeAlpha(self.alpha * self.alpha * self.alpha);
                }
                yield return null;
            }
        }

        self.alpha = 1f;

        foreach (var outline in outlines)
        {
            outline.SetFadeAlpha(self.alpha);
        }

        // Input is accepted only after the fade-in completes.
        self.blocksRaycasts = true;

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// フェードアウト.
    /// </summary>
    /// <param name="time">時間.</param>
    /// <param name="unscaledTime">ゲームの停止に影響されないかどうか.</param>
    /// <returns></returns>
    public static IEnumerator Hide(this CanvasGroup self, float time, bool unscaledTime = false, Action callback = null)
    {
        var outlines = self.GetComponentsInChildren<CircleOutline>();
        // Input is blocked before the fade-out begins and is not turned back on here.
        self.blocksRaycasts = false;
        var startAlpha = self.alpha;

        if (unscaledTime)
        {
            var startTime = Time.unscaledTime;

            while (Time.unscaledTime < startTime + time)
            {
                self.alpha = Mathf.Lerp(startAlpha, 0f, (Time.unscaledTime - startTime) / time);
                foreach (var outline in outlines)
                {
                    outline.SetFadeAlpha(self.alpha * self.alpha * self.alpha);
                }
                yield return null;
            }
        }
        else
        {
            var startTime = Time.time;

            while (Time.time < startTime + time)
            {
                self.alpha = Mathf.Lerp(startAlpha, 0f, (Time.time - startTime) / time);
                foreach (var outline in outlines)
                {
                    outline.SetFadeAlpha(self.alpha * self.alpha * self.alpha);
                }
                yield return null;
            }
        }

        self.alpha = 0f;

        foreach (var outline in outlines)
        {
            outline.SetFadeAlpha(self.alpha);
        }

        if (callback != null)
        {
            callback();
        }
    }

    #endregion Unity系
}
