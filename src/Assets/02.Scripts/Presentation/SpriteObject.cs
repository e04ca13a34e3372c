/*
 * Drives one sprite layer: placing it with a fade-in, tweening position, angle and alpha, fading
 * it out, and hiding it. Each animation runs through MoveCoroutine held in the single coroutine
 * field, and every command first calls CancelCoroutine, which snaps any running animation to its
 * stored targets and runs its pending callback. A sprite name may be a decal key that
 * decalDictionary maps to a base sprite; the decal texture is then drawn over the base through
 * material property blocks. The same coroutine state answers the skippable-wait checks, and Save
 * and Load persist a visible, non-fading sprite as the arguments SetSprite needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SpriteObject : MonoBehaviour, ISkippableWait {
    public SpriteRenderer spriteRenderer;
    public ShakeObject shakeObject;
    public Material decalMaterial;
    public Material crossDecalMaterial;

    public bool IsEnable { get { return isEnable; } }

    //表示中のスプライト名
    private string spriteName = string.Empty;
    /// <summary>
    /// Name of the sprite actually put on the renderer; equals spriteName unless spriteName is a
    /// decal key, in which case it is the mapped base name.
    /// </summary>
    private string baseSpriteName;
    private Sprite baseSprite;
    private Sprite decalSprite;
    /// <summary>
    /// White at zero alpha; every SetSprite starts from it, so the sprite fades in toward
    /// transparency.
    /// </summary>
    private Color startColor;

    private Coroutine coroutine;
    private Coroutine crossfadeCoroutine;

    //表示中のスプライト設定
    private int positionX;
    private int positionY;
    private int positionZ;
    private Vector3 position;
    private int originPositionX;
    private int originPositionY;
    private int angle;
    /// <summary>
    /// Target alpha, written into a Color32 byte, so 255 is opaque and 0 invisible.
    /// </summary>
    private int transparency;
    private int priority;
    private int prevAngle;
    private int styleOfMovements;
    private int styleOfRotating;
    /// <summary>
    /// Completion action of the running animation, kept so CancelCoroutine can still run it when
    /// the animation is cut short, such as the hide step of FadeSprite.
    /// </summary>
    private Action callback;
    private bool isEnable; //表示中かどうか
    private bool isFading; //フェード中かどうか

    void Awake() {
        startColor = Utility.Alpha(Color.white, 0f);
        spriteRenderer.enabled = false;
        // The plain decal material is the default; CrossfadeCoroutine swaps in crossDecalMaterial
        // and ApplySprite switches back.
        spriteRenderer.material = decalMaterial;
    }

    //保存
    public void SetSprite(Dictionary<string, string> decalDictionary, string spriteName, int positionX, int positionY, int positionZ, int originPositionX, int originPositionY, int angle, int transparency, int priority, int count) {
        //処理継続中だったらスキップする
        CancelCoroutine();

        isEnable = true;
        isFading = false;

        spriteRenderer.enabled = true;

        this.spriteName = spriteName;
        this.positionX = positionX;
        this.positionY = positionY;
        this.positionZ = positionZ;
        this.originPositionX = originPositionX;
        this.originPositionY = originPositionY;
        this.angle = angle;
        // prevAngle equals angle so the fade-in does not rotate; MoveCoroutine also starts from
        // the transform's position, just set to the target, leaving only the color to animate.
        this.prevAngle = this.angle;
        this.transparency = transparency;
        this.priority = priority;

        position = new Vector3(NumberUtil.ToUnit(positionX), NumberUtil.ToUnit(positionY), NumberUtil.ToUnit(positionZ));

        transform.localPosition = position;
        transform.localEulerAngles = new Vector3(0, 0, angle);

        //デカール
        if (decalDictionary.ContainsKey(spriteName)) {
            // spriteName is a decal key: the renderer gets the mapped base sprite and the key
            // itself is loaded as the overlay.
            baseSpriteName = decalDictionary[spriteName];
            decalSprite = ResourceManager.LoadSprite(spriteName);
        } else {
            //Baseスプライトのみ
            baseSpriteName = spriteName;
            // Plain sprite with no overlay, so ApplySprite binds a white texture with zero rects.
            decalSprite = null;
        }
        spriteRenderer.enabled = true;
        spriteRenderer.sortingOrder = priority;
        spriteRenderer.color = startColor;

        // Must run before the origin adjustment below, which reads the baseSprite loaded here.
        ApplySprite();

        //画像の原点に合わせて位置を修正
        if (baseSprite != null) {
            // Origin X is a percentage with 50 as the centre, origin Y a percentage of height; for
            // a 200×100 px sprite with origin 100,0 the offset is (100,0) px before dividing by
            // PIXELS_PER_UNIT, and the renderer transform is moved by its negation.
            Vector2 adjustPosition = new Vector2(baseSprite.rect.width * (originPositionX - 50) / 100, baseSprite.rect.height * originPositionY / 100) / NumberUtil.PIXELS_PER_UNIT;
            spriteRenderer.transform.localPosition = -adjustPosition;
        }

        // count is in milliseconds, so 500 gives 0.5 s; with 0 the loop in MoveCoroutine is
        // skipped and the final values apply at once, which Load relies on.
        coroutine = StartCoroutine(MoveCoroutine(count / 1000f));
    }

    //移動アニメーション
    public void MoveSprite(int positionX, int positionY, int positionZ, int angle, int transparency, int styleOfMovements, int styleOfRotating, int count) {
        // Ignored while nothing is shown, so a move before SetSprite or after a finished fade-out
        // does nothing.
        if (!isEnable) {
            return;
        }

        //処理継続中だったらスキップする
        CancelCoroutine();

        this.positionX = positionX;
        this.positionY = positionY;
        this.positionZ = positionZ;
        // Order matters: prevAngle must take the old angle before it is overwritten, or
        // MoveCoroutine would have no rotation to interpolate.
        this.prevAngle = this.angle;
        this.angle = angle;
        this.transparency = transparency;

        position = new Vector3(NumberUtil.ToUnit(positionX), NumberUtil.ToUnit(positionY), NumberUtil.ToUnit(positionZ));

        this.styleOfMovements = styleOfMovements;
        this.styleOfRotating = styleOfRotating;
        coroutine = StartCoroutine(MoveCoroutine(count / 1000f));
    }

    //フェードアウト
    public void FadeSprite(int count) {
        if (!isEnable) {
            return;
        }

        //処理継続中だったらスキップする
        CancelCoroutine();

        // isFading keeps Save from writing a sprite that is on its way out; transparency 0 makes
        // MoveCoroutine fade to invisible.
        isFading = true;
        transparency = 0;

        // The callback runs at the end or when the fade is skipped, so the sprite is hidden and
        // its assets unloaded either way.
        coroutine = StartCoroutine(MoveCoroutine(count / 1000f, true, () => {
            isFading = false;
            isEnable = false;
            spriteRenderer.enabled = false;
            spriteRenderer.sprite = null;
            //disabledになったので、明示的にアンマウントさせる
            Resources.UnloadUnusedAssets();
        }));
    }

    //デカール変更 戻り値false:スプライトそのものを変更する
    public bool ChangeDecal(Dictionary<string, string> decalDictionary, string nextDecalName, int count) {
        string nextSpriteName;

        //nextDecalがデカール名、nextSpriteがデカール指定しないスプライト名
        if (!decalDictionary.TryGetValue(nextDecalName, out nextSpriteName)) {
            // A name not in the dictionary is treated as a plain sprite with no decal.
            nextSpriteName = nextDecalName;
            nextDecalName = string.Empty;
        };

        // True means the target shares the current base sprite: with {"smile":"girl"} and base
        // "girl", "smile" gives true, while an unmapped "boy" gives false and the caller must
        // replace the whole sprite.
        if (!nextSpriteName.Equals(baseSpriteName)) {
            //別スプライトを表示
            return false;
        }

        return true;
    }

    /// <summary>
    /// Blends from the current decal to nextDecalName over count seconds with crossDecalMaterial,
    /// which gets the old decal as _Prev properties and the new one as _Next, then ramps
    /// _NextDecalAlpha from 0 to 1. An empty name fades to no decal, and decalSprite must be read
    /// for the old side before it is replaced.
    /// </summary>
    private IEnumerator CrossfadeCoroutine(string nextDecalName, float count) {
        //クロスフェード実行
        spriteRenderer.material = crossDecalMaterial;

        //マテリアルプロパティをセット
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        // Reading the renderer's block first keeps properties already set on it.
        spriteRenderer.GetPropertyBlock(mpb);

        //次のデカールスプライトを取得
        Sprite nextDecalSprite = string.IsNullOrEmpty(nextDecalName) ? null : ResourceManager.LoadSprite(nextDecalName);
        //現在のデカール表示
        if (decalSprite != null) {
            //前回のデカールテクスチャを指定
            mpb.SetTexture("_PrevDecalTex", decalSprite.texture);

            // Places the decal inside the base texture: x and y are the decal's trimmed offset
            // relative to the base's offset plus the base rect origin, z and w the decal size, all
            // divided by the base texture size.
            mpb.SetVector("_PrevUVRect", new Vector4(
                    (decalSprite.textureRectOffset.x - baseSprite.textureRectOffset.x + baseSprite.textureRect.xMin) / baseSprite.texture.width,
                    (decalSprite.textureRectOffset.y - baseSprite.textureRectOffset.y + baseSprite.textureRect.yMin) / baseSprite.texture.height,
                    decalSprite.textureRect.width / baseSprite.texture.width,
                    decalSprite.textureRect.height / baseSprite.texture.height
                ));
            // The first two components give the decal rect origin in its own texture as 0–1
            // coordinates.
            mpb.SetVector("_PrevDecalRect", new Vector4(
                decalSprite.textureRect.xMin / decalSprite.texture.width,
                decalSprite.textureRect.yMin / decalSprite.texture.height,
                baseSprite.texture.width / decalSprite.texture.width,
                baseSprite.texture.height / decalSprite.texture.height
                ));
        }

        decalSprite = nextDecalSprite;

        if (decalSprite != null) {
            //次のデカールテクスチャを指定
            mpb.SetTexture("_NextDecalTex", decalSprite.texture);

            mpb.SetVector("_NextUVRect", new Vector4(
                    (decalSprite.textureRectOffset.x - baseSprite.textureRectOffset.x + baseSprite.textureRect.xMin) / baseSprite.texture.width,
                    (decalSprite.textureRectOffset.y - baseSprite.textureRectOffset.y + baseSprite.textureRect.yMin) / baseSprite.texture.height,
                    decalSprite.textureRect.width / baseSprite.texture.width,
                    decalSprite.textureRect.height / baseSprite.texture.height
                ));
            mpb.SetVector("_NextDecalRect", new Vector4(
                decalSprite.textureRect.xMin / decalSprite.texture.width,
                decalSprite.textureRect.yMin / decalSprite.texture.height,
                baseSprite.texture.width / decalSprite.texture.width,
                baseSprite.texture.height / decalSprite.texture.height
                ));
        }
        mpb.SetFloat("_NextDecalAlpha", 0f);

        spriteRenderer.SetPropertyBlock(mpb);

        //ディゾルブ
        for (float time = 0; time < count; time += Time.deltaTime) {
            // time / count rises toward 1 each frame; at 0.25 s of a 1 s blend the new decal is at
            // 0.25.
            mpb.SetFloat("_NextDecalAlpha", time / count);
            spriteRenderer.SetPropertyBlock(mpb);
            yield return null;
        }

        //補正
        mpb.SetFloat("_NextDecalAlpha", 1f);

        spriteRenderer.SetPropertyBlock(mpb);

        // Clearing marks the crossfade finished, so ApplySprite has nothing to stop.
        crossfadeCoroutine = null;
    }

    /// <summary>
    /// Loads baseSpriteName onto the renderer with the plain decal material and binds decalSprite,
    /// or a white texture with zero rects when there is none. A running crossfade is stopped first,
    /// since it would keep overwriting the property block.
    /// </summary>
    private void ApplySprite() {
        //表示スプライト更新
        if (crossfadeCoroutine != null) {
            StopCoroutine(crossfadeCoroutine);
            crossfadeCoroutine = null;
        }

        spriteRenderer.material = decalMaterial;

        baseSprite = ResourceManager.LoadSprite(baseSpriteName);
        spriteRenderer.sprite = baseSprite;

        //マテリアルプロパティをセット
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        spriteRenderer.GetPropertyBlock(mpb);

        if (decalSprite != null) {
            //デカールテクスチャを指定
            mpb.SetTexture("_DecalTex", decalSprite.texture);
            //UVRect, DecalRectを指定
            mpb.SetVector("_UVRect", new Vector4(
                (decalSprite.textureRectOffset.x - baseSprite.textureRectOffset.x + baseSprite.textureRect.xMin) / baseSprite.texture.width,
                (decalSprite.textureRectOffset.y - baseSprite.textureRectOffset.y + baseSprite.textureRect.yMin) / baseSprite.texture.height,
                decalSprite.textureRect.width / baseSprite.texture.width,
                decalSprite.textureRect.height / baseSprite.texture.height
                ));
            mpb.SetVector("_DecalRect", new Vector4(
                decalSprite.textureRect.xMin / decalSprite.texture.width,
                decalSprite.textureRect.yMin / decalSprite.texture.height,
                baseSprite.texture.width / decalSprite.texture.width,
                baseSprite.texture.height / decalSprite.texture.height
                ));
        } else {
            //デカールテクスチャを指定
            mpb.SetTexture("_DecalTex", Texture2D.whiteTexture);
            //UVRect, DecalRectを指定
            mpb.SetVector("_UVRect", Vector4.zero);
            mpb.SetVector("_DecalRect", Vector4.zero);
        }

        spriteRenderer.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Interpolates from the transform's current position, prevAngle and current color to position,
    /// angle and transparency over count seconds, using the stored movement and rotation styles;
    /// the color factor uses style 4 for fades and 9 otherwise. The targets are then set exactly,
    /// the callback runs, and coroutine is cleared.
    /// </summary>
    private IEnumerator MoveCoroutine(float count, bool isFade = false, Action callback = null) {
        // Stored in the field so CancelCoroutine can run it if this animation is interrupted.
        this.callback = callback;

        Vector3 prevPosition = transform.localPosition;
        Color32 prevColor = spriteRenderer.color;
        Color32 nextColor = Color.white;
        nextColor.a = (byte)transparency;

        // time grows by Time.deltaTime, so a count of 0 or less runs no frame.
        for (float time = 0; time < count; time += Time.deltaTime) {
            transform.localPosition = Easing.LerpStyle(styleOfMovements, time, count, position, prevPosition);
            transform.localEulerAngles = new Vector3(0, 0, Easing.LerpStyle(styleOfRotating, time, count, angle, prevAngle));
            spriteRenderer.color = Color.Lerp(prevColor, nextColor, Easing.LerpStyle(isFade ? 4 : 9, time, count, 1f, 0f));

            yield return null;
        }

        transform.localPosition = position;
        transform.localEulerAngles = new Vector3(0, 0, angle);
        prevAngle = angle;
        spriteRenderer.color = nextColor;

        if (callback != null) {
            callback();
        }

        coroutine = null;
    }

    //コルーチンの取消
    private bool CancelCoroutine() {
        // Acts only while a visible sprite has an animation in progress, and returns whether one
        // was cut short.
        if (IsSkippableWait()) {
            //現在のアニメーションを中断し、表示する
            StopCoroutine(coroutine);

            //stopしただけだと最後まで実行したことにならないので、強制的にtargetになる
            transform.localPosition = position;
            transform.localEulerAngles = new Vector3(0, 0, angle);
            prevAngle = angle;
            Color32 nextColor = Color.white;
            nextColor.a = (byte)transparency;
            spriteRenderer.color = nextColor;

            // The interrupted animation's callback still runs, so a skipped fade-out hides the
            // sprite as a finished one would.
            if (callback != null) {
                callback();
            }
            coroutine = null;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides the sprite at once after snapping any animation; unlike FadeSprite it does not unload
    /// assets.
    /// </summary>
    public void Release() {
        if (!isEnable) {
            return;
        }

        CancelCoroutine();

        isEnable = false;
        isFading = false;

        spriteRenderer.enabled = false;
        spriteRenderer.sprite = null;
    }

    /// <summary>
    /// True only while an enabled sprite has its coroutine field set.
    /// </summary>
    public bool IsSkippableWait() {
        if (!isEnable) {
            return false;
        }
        return (coroutine != null);
    }

    /// <summary>
    /// Returns false when the press was spent skipping an animation, and true when there was
    /// nothing to skip.
    /// </summary>
    public bool OnPressNext() {
        if (!isEnable) {
            return true;
        }
        //処理続行
        return (!CancelCoroutine());
    }
    
    //save
    public void Save(BinaryWriter bw) {
        // A hidden or fading sprite is saved as just false, so after loading it is absent.
        bw.Write((isEnable && !isFading));

        if (isEnable && !isFading) {
            // spriteName may be a decal key; Load resolves it again through decalDictionary.
            bw.Write(spriteName);
            bw.Write(positionX);
            bw.Write(positionY);
            bw.Write(positionZ);
            bw.Write(originPositionX);
            bw.Write(originPositionY);
            bw.Write(angle);
            bw.Write(transparency);
            bw.Write(priority);
        }
    }
    /// <summary>
    /// Reads the fields in the order Save writes them and rebuilds the sprite through SetSprite
    /// with count 0, so it shows in its saved state without animation.
    /// </summary>
    public void Load(BinaryReader br, Dictionary<string, string> decalDictionary) {
        isEnable = br.ReadBoolean();
        if(isEnable) {
            string name = br.ReadString();
            int positionX = br.ReadInt32();
            int positionY = br.ReadInt32();
            int positionZ = br.ReadInt32();
            int originPositionX = br.ReadInt32();
            int originPositionY = br.ReadInt32();
            int angle = br.ReadInt32();
            int transparency = br.ReadInt32();
            int priority = br.ReadInt32();
            SetSprite(decalDictionary, name, positionX, positionY, positionZ, originPositionX, originPositionY, angle, transparency, priority, 0);
        } else {
            // isEnable is already false from the stored flag, so only the renderer needs turning
            // off.
            spriteRenderer.enabled = false;
        }
    }
}
