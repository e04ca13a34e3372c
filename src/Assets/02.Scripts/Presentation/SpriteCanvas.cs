/*
 * Cross-fades between two render-texture buffers that the sprite camera draws into, zooms the
 * visible buffer by changing its uvRect, and captures it as a JPEG thumbnail.
 * ChangeSpriteCanvasWithMask points the camera at the other buffer and fades that RawImage in over
 * the old one, then hides the old one. The fade handle in coroutine drives IsForceWait,
 * IsSkippableWait and OnPressNext. The zoom fields are reset by every change, written by Save and
 * reapplied by Load.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SpriteCanvas : MonoBehaviour, ISkippableWait {
    public Camera spriteCamera;
    public RenderTexture[] spriteCanvasTextures;
    public RawImage[] spriteCanvasImages;
    public ShakeObject shakeObject;

    public int ssWidth = 210;
    public int ssHeight = 320;

    private int currentId = 0;
    private int prevId = 0;
    private Coroutine coroutine = null;
    private Action cancelAction;
    private int enlargeX;
    private int enlargeY;
    private int enlargeMagnification;

    private void Awake() {
        foreach (var v in spriteCanvasTextures) {
            // Drops each texture's GPU contents; Unity recreates them when the camera next renders
            // into it.
            v.Release();
        }
    }

    void Start() {
        // currentId starts at 0, so this first change draws into buffer 1 and hides buffer 0 at
        // once.
        ChangeSpriteCanvas(0);
    }

    //スプライトの切り替え
    public void ChangeSpriteCanvas(int count) {
        ChangeSpriteCanvasWithMask(string.Empty, 0, count);
    }
    public void ChangeSpriteCanvasWithMask(string mask, int styleOfMasking, int count) {
        //コルーチンを中止
        CancelCoroutine();

        Sprite maskSprite = ResourceManager.LoadSprite(mask);

        prevId = currentId;
        currentId++;
        currentId %= 2;

        spriteCamera.enabled = true;
        spriteCamera.targetTexture = spriteCanvasTextures[currentId];
        RawImage targetImage = spriteCanvasImages[currentId];
        targetImage.enabled = true;
        // The new buffer starts transparent and is placed last among its siblings, so it draws
        // over the old one while fading in.
        targetImage.canvasRenderer.SetAlpha(0);
        targetImage.rectTransform.SetAsLastSibling();

        //フェードマスキング設定
        if (maskSprite != null) {
            targetImage.materialForRendering.SetFloat("_UseRuleFade", 1f);
            targetImage.materialForRendering.SetFloat("_RepeatFade", styleOfMasking > 7 ? 1 : 0);
            targetImage.materialForRendering.SetTexture("_RuleTex", maskSprite.texture);
        } else {
            targetImage.materialForRendering.SetFloat("_UseRuleFade", 0f);
            targetImage.materialForRendering.SetFloat("_RepeatFade", styleOfMasking > 7 ? 1 : 0);
        }

        //画面拡大
        enlargeX = 0;
        // Each change starts unzoomed, matching the full uvRect below, so Save writes these
        // defaults until EnlargeScreen runs again.
        enlargeY = 0;
        enlargeMagnification = 100;
        targetImage.uvRect = new Rect(0f, 0f, 1f, 1f);

        coroutine = StartCoroutine(ChangeSpriteCanvasWithMaskCoroutine(count / 1000f));
    }

    private IEnumerator ChangeSpriteCanvasWithMaskCoroutine(float count) {
        // Set here so that CancelCoroutine can finish the fade at once: full alpha on the new
        // buffer, old one hidden.
        cancelAction = CancelChangeSpriteCanvas;
        RawImage currentImage = spriteCanvasImages[currentId];

        // A count of 0 skips the loop and switches immediately.
        for (float time = 0; time < count; time += Time.deltaTime) {
            float t = Easing.LerpStyle(0, time, count, 1f, 0f);
            currentImage.canvasRenderer.SetAlpha(t);
            yield return null;
        }
        currentImage.canvasRenderer.SetAlpha(1f);
        spriteCanvasImages[prevId].enabled = false;

        coroutine = null;
    }

    private void CancelChangeSpriteCanvas() {
        spriteCanvasImages[currentId].canvasRenderer.SetAlpha(1f);
        spriteCanvasImages[prevId].enabled = false;
    }

    private bool CancelCoroutine() {
        if (coroutine != null) {
            StopCoroutine(coroutine);
            if (cancelAction != null) {
                cancelAction();
            }
            coroutine = null;
            return true;
        }
        return false;
    }

    //中心座標(スクリーン座標)と倍率で指定
    public void EnlargeScreen(int x, int y, int magnification, int count) {
        enlargeX = x;
        enlargeY = y;
        enlargeMagnification = magnification;
        // This coroutine is not stored in coroutine, so it is not skippable and a canvas change
        // does not stop it.
        StartCoroutine(EnlargeScreenCoroutine(count / 1000f));
    }

    private IEnumerator EnlargeScreenCoroutine(float count) {
        Rect startRect = spriteCanvasImages[currentId].uvRect;

        // Example: magnification 200 gives s = 0.5. With a 1280-wide image and x = 320, 0.5 + 0.25
        // - 0.25 = 0.5, clamped to at most 1 - s, so the right half is shown.
        float s = 100f / enlargeMagnification;
        Vector2 targetSize = new Vector2(s, s);

        float w = spriteCanvasImages[currentId].rectTransform.rect.width;
        float h = spriteCanvasImages[currentId].rectTransform.rect.height;
        Vector2 targetPos = new Vector2(
            Mathf.Clamp(0.5f + enlargeX / w - s / 2f, 0, 1f - s),
            Mathf.Clamp(0.5f + enlargeY / h - s / 2f, 0, 1f - s)
            );

        for (float time = 0; time < count; time += Time.deltaTime) {
            spriteCanvasImages[currentId].uvRect = new Rect(Utility.Lerp(startRect.position, targetPos, time / count), Utility.Lerp(startRect.size, targetSize, time / count));
            yield return null;
        }
        spriteCanvasImages[currentId].uvRect = new Rect(targetPos, targetSize);
    }

    //画面拡大を解除
    public void ResetScreen(int count) {
        // Magnification 100 at (0,0) gives s = 1 and both positions clamp to 0, which is the full
        // (0,0,1,1) rect.
        EnlargeScreen(0, 0, 100, count);
    }

    public bool IsForceWait() {
        return coroutine != null;
    }

    public bool IsSkippableWait() {
        return coroutine != null;
    }

    /// <summary>
    /// Returns false when the press was spent finishing a fade, and true to let the caller proceed.
    /// </summary>
    public bool OnPressNext() {
        //処理続行
        return (!CancelCoroutine());
    }

    //スクリーンショットを取得
    public byte[] GetScreenShot() {
        // Only the region visible through uvRect is captured: a uvRect width of 0.5 on a 1280-wide
        // texture captures 640 pixels.
        int captureWidth = (int)(spriteCanvasTextures[currentId].width * spriteCanvasImages[currentId].uvRect.width);
        int captureHeight = (int)(spriteCanvasTextures[currentId].height * spriteCanvasImages[currentId].uvRect.height);

        RenderTexture.active = spriteCanvasTextures[currentId];
        Texture2D image = new Texture2D(captureWidth, captureHeight, TextureFormat.RGB24, false);
        image.ReadPixels(new Rect(spriteCanvasTextures[currentId].width * spriteCanvasImages[currentId].uvRect.x, spriteCanvasTextures[currentId].height * spriteCanvasImages[currentId].uvRect.y, captureWidth, captureHeight), 0, 0);
        image.Apply();
        RenderTexture.active = null;

        //リサイズ
        Texture2D resizeImage = new Texture2D(ssWidth, ssHeight, TextureFormat.RGB24, false);
        Color[] c = new Color[ssWidth * ssHeight];
        for (int y = 0; y < ssHeight; y++) {
            for (int x = 0; x < ssWidth; x++) {
                // Bilinear sampling at x/ssWidth, y/ssHeight stretches the capture to exactly
                // ssWidth×ssHeight, whatever its aspect.
                c[x + y * ssWidth] = image.GetPixelBilinear((float)x / ssWidth, (float)y / ssHeight);
            }
        }
        resizeImage.SetPixels(c);
        resizeImage.Apply();
        Destroy(image);

        byte[] jpg = resizeImage.EncodeToJPG();
        Destroy(resizeImage);
        return jpg;
    }

    //save
    public void Save(BinaryWriter bw) {
        // Load must read the same three Int32 values in this order.
        bw.Write(enlargeX);
        bw.Write(enlargeY);
        bw.Write(enlargeMagnification);
    }

    public void Load(BinaryReader br) {
        enlargeX = br.ReadInt32();
        enlargeY = br.ReadInt32();
        enlargeMagnification = br.ReadInt32();

        // Only non-default zoom is reapplied. With count 0 the coroutine skips its loop and sets
        // the final uvRect during the StartCoroutine call.
        if (enlargeX != 0 || enlargeY != 0 || enlargeMagnification != 100) {
            EnlargeScreen(enlargeX, enlargeY, enlargeMagnification, 0);
        }
    }
}
