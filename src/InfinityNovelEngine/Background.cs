/*
 * Shows, cross-fades, scrolls and fades out a background using two RawImages in turn. Each new
 * draw switches currentId to the other slot, brings that image to the front, fades it in from
 * transparent white, and then hides the previous one. Every draw or fade first cancels the running
 * fade through CancelCoroutine, which jumps it to its end state via cancelAction. A draw can be
 * followed by an endless UV scroll (DrawBGWithLoop) or a timed move of the image
 * (DrawBGWithScroll), both of which rely on DrawBG resetting that state first. Save keeps only the
 * name, loop speeds and scroll target, and Load redraws with zero-length fades.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 背景.
/// </summary>
public class Background : MonoBehaviour, ISkippableWait
{
    #region variable

    /// <summary>
    /// 背景名.
    /// </summary>
    private string currentBgName = string.Empty;

    /// <summary>
    /// ループ時のX移動スピード.
    /// </summary>
    private int loopSpeedX = 0;

    /// <summary>
    /// ループ時のY移動スピード.
    /// </summary>
    private int loopSpeedY = 0;

    /// <summary>
    /// 遷移先のX座標.
    /// </summary>
    private int targetX = 0;

    /// <summary>
    /// 遷移先のY座標.
    /// </summary>
    private int targetY = 0;

    /// <summary>
    /// Two slots used alternately, with matching RectTransforms at the same indices; currentId is
    /// the slot shown or fading in, prevId the one being replaced.
    /// </summary>
    public RawImage[] images;
    public RectTransform[] imagePositions;
    private int currentId;
    private int prevId;

    /// <summary>
    /// 前景順位.
    /// </summary>
    public int forwardSpriteOrder;

    /// <summary>
    /// シェイク用オブジェクト.
    /// </summary>
    public ShakeObject shakeObject;

    /// <summary>
    /// Starting color of every fade-in: white with alpha 0, set in Awake.
    /// </summary>
    private Color startColor;

    private Coroutine fadeCoroutine;
    /// <summary>
    /// Set by whichever fade coroutine starts, so a cancel can finish that fade, draw or erase,
    /// instantly.
    /// </summary>
    private System.Action cancelAction;
    private Coroutine loopCoroutine;
    private Coroutine scrollCoroutine;

    /// <summary>
    /// Enableな状態かどうか.
    /// </summary>
    private bool isEnable;

    #endregion variable

    void Awake()
    {
        this.startColor = Color.white.Alpha(0f);
    }

    private void Start()
    {
        // Both slots start hidden until the first draw.
        foreach (var image in this.images)
        {
            image.enabled = false;
        }
    }

    #region public function

    /// <summary>
    /// 背景を指定して表示を開始.
    /// </summary>
    public void DrawBG(string bg, int count)
    {
        this.DrawBGWithMask(bg, string.Empty, 0, count);
    }

    /// <summary>
    /// 背景を指定したマスク付きで表示を開始.
    /// </summary>
    public void DrawBGWithMask(string bg, string mask, int styleOfMasking, int count)
    {
        // Finishes any running fade first so its slot ends in a settled state before the slots are
        // switched.
        this.CancelCoroutine();
        this.isEnable = true;
        this.currentBgName = bg;

        var sprite = ResourceManager.LoadSprite(bg);
        var maskSprite = ResourceManager.LoadSprite(mask);

        this.prevId = this.currentId;
        // Toggles between the two slots: 0 becomes 1 and 1 becomes 0.
        this.currentId = (this.currentId + 1) % 2;

        // 新しい画像を前面に表示.
        this.images[this.currentId].enabled = true;
        this.images[this.currentId].texture = sprite.texture;
        this.images[this.currentId].color = this.startColor;
        this.images[this.currentId].SetNativeSize();
        // Last sibling draws on top, so the new image covers the old one while it fades in.
        this.imagePositions[this.currentId].SetAsLastSibling();

        this.SetMaterialProperty(maskSprite, styleOfMasking);

        // Starting the coroutine runs it up to its first yield at once, so cancelAction is already
        // set when this returns; count is milliseconds, e.g. 500 becomes 0.5 s.
        this.fadeCoroutine = StartCoroutine(this.DrawBGWithMaskCoroutine(count / 1000.0f));
        // Loop speed, UV rect, position and scroll target are reset and any loop or scroll
        // coroutine stopped, so DrawBGWithLoop and DrawBGWithScroll must set their own values
        // after calling DrawBG, as they do.
        this.loopSpeedX = 0;
        this.loopSpeedY = 0;
        this.images[this.currentId].uvRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        if (this.loopCoroutine != null)
        {
            StopCoroutine(this.loopCoroutine);
        }
        this.loopCoroutine = null;

        this.imagePositions[this.currentId].anchoredPosition = Vector2.zero;
        this.targetX = 0;
        this.targetY = 0;

        if (this.scrollCoroutine != null)
        {
            StopCoroutine(this.scrollCoroutine);
        }
        this.scrollCoroutine = null;
    }

    /// <summary>
    /// スクロールで表示を開始
    /// </summary>
    public void DrawBGWithLoop(string bg, int speedX, int speedY, int count)
    {
        this.DrawBG(bg, count);
        this.loopSpeedX = speedX;
        this.loopSpeedY = speedY;

        this.loopCoroutine = StartCoroutine(this.DrawBGWithLoopCoroutine());
    }

    /// <summary>
    /// スクロールで表示を開始.
    /// </summary>
    public void DrawBGWithScroll(string bg, int initialX, int initialY, int targetX, int targetY, int fadeCount, int scrollCount)
    {
        this.DrawBG(bg, fadeCount);
        // Set after DrawBG, which has just zeroed the position.
        this.imagePositions[this.currentId].anchoredPosition = new Vector2(initialX, initialY);
        this.targetX = targetX;
        this.targetY = targetY;
        this.scrollCoroutine = StartCoroutine(this.DrawBGWithScrollCoroutine(scrollCount / 1000.0f));
    }

    /// <summary>
    /// 背景消去を開始.
    /// </summary>
    public void FadeBG(int count)
    {
        this.FadeBGWithMask(string.Empty, 0, count);
    }

    /// <summary>
    /// 背景を指定したマスクで消去を開始
    /// </summary>
    public void FadeBGWithMask(string mask, int styleOfMasking, int count)
    {
        this.CancelCoroutine();
        // Marked disabled and unnamed at once, so a save taken during the fade-out stores no
        // background.
        this.isEnable = false;
        this.currentBgName = string.Empty;

        var maskSprite = ResourceManager.LoadSprite(mask);

        this.SetMaterialProperty(maskSprite, styleOfMasking);

        this.fadeCoroutine = StartCoroutine(this.FadeBGWithMaskCoroutine(count / 1000.0f));
    }

    /// <summary>
    /// マテリアルプロパティを設定.
    /// </summary>
    private void SetMaterialProperty(Sprite maskSprite, int styleOfMasking)
    {
        // Material values go to the current slot only; styleOfMasking 7 or lower sets _RepeatFade
        // to 0 and 8 or higher sets 1, with or without a mask.
        if (maskSprite != null)
        {
            this.images[this.currentId].materialForRendering.SetTexture("_RuleTex", maskSprite.texture);
            this.images[this.currentId].materialForRendering.SetFloat("_UseRuleFade", 1);
            this.images[this.currentId].materialForRendering.SetFloat("_RepeatFade", styleOfMasking <= 7 ? 0 : 1);
        }
        else
        {
            this.images[this.currentId].materialForRendering.SetFloat("_UseRuleFade", 0);
            this.images[this.currentId].materialForRendering.SetFloat("_RepeatFade", styleOfMasking <= 7 ? 0 : 1);
        }
    }

    /// <summary>
    /// 背景の表示コルーチン.
    /// </summary>
    private System.Collections.IEnumerator DrawBGWithMaskCoroutine(float count)
    {
        this.cancelAction = this.CancelDrawBG;

        float time = 0.0f;

        var color = this.startColor;

        // With count 0 the loop is skipped and the image reaches full alpha before the first
        // yield.
        while (time < count)
        {
            color.a = Easing.LerpStyle(0, time, count, 1, 0);
            this.images[this.currentId].color = color;
            time += Time.deltaTime;
            yield return null;
        }

        color.a = 1.0f;

        this.images[this.currentId].color = color;

        // The old slot is released only after the new one is fully opaque, so nothing shows
        // through during the cross-fade.
        this.images[this.prevId].enabled = false;
        this.images[this.prevId].texture = null;

        this.fadeCoroutine = null;
    }

    /// <summary>
    /// 背景の消去コルーチン.
    /// </summary>
    private System.Collections.IEnumerator FadeBGWithMaskCoroutine(float count)
    {
        this.cancelAction = this.CancelFadeBG;

        float time = 0.0f;

        // Fades from the image's present color, so a background caught partway through a fade-in
        // is faded out from where it is.
        var color = this.images[this.currentId].color;

        while (time < count)
        {
            color.a = Easing.LerpStyle(0, time, count, 0, 1);
            this.images[this.currentId].color = color;
            time += Time.deltaTime;
            yield return null;
        }

        color.a = 0.0f;

        this.images[this.currentId].color = color;

        this.images[this.currentId].enabled = false;
        this.images[this.currentId].texture = null;

        this.fadeCoroutine = null;
    }

    /// <summary>
    /// 背景のループコルーチン.
    /// </summary>
    private System.Collections.IEnumerator DrawBGWithLoopCoroutine()
    {
        // Runs until the current slot's texture is cleared. The UV offset grows each second by
        // speed divided by texture size, e.g. speed 100 on a 1000-pixel-wide texture adds 0.1 per
        // second, about 100 pixels of movement.
        while (this.images[this.currentId].texture != null)
        {
            var rect = this.images[this.currentId].uvRect;
            rect.x += Time.deltaTime * this.loopSpeedX / this.images[this.currentId].texture.width;
            rect.y += Time.deltaTime * this.loopSpeedY / this.images[this.currentId].texture.height;
            this.images[this.currentId].uvRect = rect;

            yield return null;
        }
    }

    /// <summary>
    /// 指定した座標に移動します.
    /// </summary>
    private System.Collections.IEnumerator DrawBGWithScrollCoroutine(float count)
    {
        float time = 0.0f;

        var initialPos = this.imagePositions[this.currentId].anchoredPosition;
        var targetPos = new Vector2(this.targetX, this.targetY);

        while (time < count)
        {
            // Utility.Lerp clamps time/count to 0..1; after the loop the position is set exactly
            // to the target, and count 0 jumps there at once.
            this.imagePositions[this.currentId].anchoredPosition = Utility.Lerp(initialPos, targetPos, time / count);
            time += Time.deltaTime;
            yield return null;
        }

        this.imagePositions[this.currentId].anchoredPosition = targetPos;

        this.scrollCoroutine = null;
    }

    /// <summary>
    /// 処理を強制キャンセル.
    /// </summary>
    private bool CancelCoroutine()
    {
        // Only a running fade counts here; loop and scroll coroutines are left to run.
        if (this.IsSkippableWait())
        {
            StopCoroutine(this.fadeCoroutine);
            if (this.cancelAction != null)
            {
                this.cancelAction();
            }

            this.fadeCoroutine = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// 背景表示をキャンセル.
    /// </summary>
    private void CancelDrawBG()
    {
        // Same end state as a completed fade-in: current slot opaque, previous slot hidden and
        // emptied.
        var color = this.startColor.Alpha(1.0f);
        this.images[this.currentId].color = color;

        this.images[this.prevId].enabled = false;
        this.images[this.prevId].texture = null;
    }

    /// <summary>
    /// 背景消去をキャンセル.
    /// </summary>
    private void CancelFadeBG()
    {
        var color = this.startColor;
        this.images[this.currentId].color = color;

        this.images[this.currentId].enabled = false;
        this.images[this.currentId].texture = null;
    }

    /// <summary>
    /// リリース.
    /// </summary>
    public void Release()
    {
        // Hides and empties both slots at once; running coroutines, the stored name and the speeds
        // are left as they are.
        this.isEnable = false;
        this.images[this.prevId].enabled = false;
        this.images[this.prevId].texture = null;

        this.images[this.currentId].enabled = false;
        this.images[this.currentId].texture = null;
    }

    /// <summary>
    /// 処理中かどうか.
    /// </summary>
    public bool IsSkippableWait()
    {
        return this.fadeCoroutine != null;
    }

    /// <summary>
    /// 強制終了処理.
    /// 処理をキャンセルできなかった場合はtrueを返す.
    /// </summary>
    public bool OnPressNext()
    {
        // True when no fade was running to cancel, false when one was cut short.
        return !this.CancelCoroutine();
    }
    #endregion public function

    #region Save/Load

    /// <summary>
    /// Field order must match the reads in Load.
    /// </summary>
    public void Save(BinaryWriter bw)
    {
        bw.Write(isEnable);
        if (isEnable)
        {
            bw.Write(currentBgName);
            bw.Write(loopSpeedX);
            bw.Write(loopSpeedY);
            bw.Write(targetX);
            bw.Write(targetY);
        }
    }

    public void Load(BinaryReader br)
    {
        this.isEnable = br.ReadBoolean();
        if (this.isEnable)
        {
            currentBgName = br.ReadString();
            loopSpeedX = br.ReadInt32();
            loopSpeedY = br.ReadInt32();
            targetX = br.ReadInt32();
            targetY = br.ReadInt32();

            // Loop speed takes precedence over scroll target; a scroll is restored by placing the
            // image straight at its target with no fade and no movement.
            if (!string.IsNullOrEmpty(currentBgName))
            {
                if (loopSpeedX != 0 || loopSpeedY != 0)
                {
                    DrawBGWithLoop(currentBgName, loopSpeedX, loopSpeedY, 0);
                }
                else if (targetX != 0 || targetY != 0)
                {
                    DrawBGWithScroll(currentBgName, targetX, targetY, targetX, targetY, 0, 0);
                }
                else
                {
                    DrawBG(currentBgName, 0);
                }
            }
        }
    }
    #endregion Save/Load
}
