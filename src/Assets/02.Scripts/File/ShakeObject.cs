/*
 * Shakes a UI element or a plain transform around its starting position, and lets a press cut a
 * finite shake short through ISkippableWait. StartShake stops any running shake, converts its
 * arguments, records the start position and launches one coroutine. The handle stored in
 * shakeCoroutine marks a shake in progress. Each cycle swings out along direction and back, then
 * flips or redraws the direction and damps the amplitude. Every way of stopping goes through
 * Reset, which restores the start position and clears the handle.
 */
using System.Collections;
using UnityEngine;

public class ShakeObject : MonoBehaviour, ISkippableWait {
    //揺らす対象のパーツ
    public Transform targetTransform;
    private RectTransform targetRectTransform;

    //揺らすパーツ初期値
    private Vector3 startPosition;

    //変数
    private float speed;
    private float level;
    private float attenuation;
    private int vector;
    private Vector3 direction;
    private int repetition;

    private Coroutine shakeCoroutine;

    void Start() {
        // Null when the target is a plain Transform; that null selects the localPosition branch
        // everywhere below.
        targetRectTransform = targetTransform as RectTransform;
    }

    //振動開始
    public void StartShake(int speed, int level, int attenuation, int vector, int repetition) {
        //前の振動を中止して元の位置に戻す
        if (shakeCoroutine != null) {
            StopCoroutine(shakeCoroutine);
            Reset();
        }
        // The coroutine uses this value as the length in seconds of one swing.
        this.speed = Easing.LerpStyle(0, speed, 255, 0.02f, 0.5f);
        // Percentage to fraction: attenuation 20 gives 0.2, so each cycle keeps 80% of the
        // amplitude.
        this.attenuation = attenuation / 100f;
        this.vector = vector;
        this.repetition = repetition;

        if (targetRectTransform != null) {
            startPosition = targetRectTransform.anchoredPosition;
            this.level = level;
        } else {
            startPosition = targetTransform.localPosition;
            // The level stays as given for anchoredPosition, but is divided by
            // NumberUtil.PIXELS_PER_UNIT for localPosition.
            this.level = level / NumberUtil.PIXELS_PER_UNIT;
        }

        switch (vector) {
            case 0://横
                direction = Vector3.left;
                break;
            case 1://斜め
                direction = (Vector3.left + Vector3.up).normalized;
                break;
            case 2://縦
                direction = Vector3.up;
                break;
            case 3://斜め
                direction = (Vector3.right + Vector3.up).normalized;
                break;
            case 4://ランダム
                direction = GetRandomDir();
                break;
        }

        shakeCoroutine = StartCoroutine(StartShakeCoroutine());
    }

    private IEnumerator StartShakeCoroutine() {
        int repeatCount = 0;
        //指定回数 or 無限(0)になるまでループ
        while (repetition == 0 || repeatCount < repetition) {
            float time = Time.time;
            //ひとサイクル
            while (time + speed > Time.time) {
                // t runs from 1 down to 0, so Sin(t*180°) rises from 0 to 1 at mid-cycle and back
                // to 0: one bump out along direction and home.
                float t = (time + speed - Time.time) / speed;
                //揺らし
                if (targetRectTransform != null) {
                    targetRectTransform.anchoredPosition = startPosition + direction * level * Mathf.Sin(t * 180 * Mathf.Deg2Rad);
                } else {
                    targetTransform.localPosition = startPosition + direction * level * Mathf.Sin(t * 180 * Mathf.Deg2Rad);
                }
                yield return null;
            }
            repeatCount++;

            // Flipping the direction makes bumps alternate sides; with level 10 and attenuation
            // 0.2 the peaks are 10, -8, 6.4.
            if (vector == 4) {
                direction = GetRandomDir();
            } else {
                //逆向き
                direction *= -1;
            }
            //減衰
            level *= 1f - attenuation;
        }

        //初期化
        Reset();
    }

    //振動終了
    public void TerminateShake(int count) {
        // count is in milliseconds.
        StartCoroutine(TerminateShakeCoroutine(count / 1000f));
    }

    private IEnumerator TerminateShakeCoroutine(float count) {
        yield return new WaitForSeconds(count);
        if (shakeCoroutine == null) {
            yield break;
        }

        //振動コルーチンを中止
        StopCoroutine(shakeCoroutine);
        Reset();
    }

    /// <summary>
    /// Acts only while a handle is set, so it does nothing after a natural finish or a second call.
    /// </summary>
    private void Reset() {
        if (shakeCoroutine == null) {
            return;
        }
        //初期化
        if (targetRectTransform != null) {
            targetRectTransform.anchoredPosition = startPosition;
        } else {
            targetTransform.localPosition = startPosition;
        }
        shakeCoroutine = null;
    }

    private Vector3 GetRandomDir() {
        return Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward) * Vector3.up;
    }

    public bool IsSkippableWait() {
        // A shake with repetition 0 loops forever and is never skippable.
        return (shakeCoroutine != null && repetition > 0);
    }

    public bool OnPressNext() {
        // Returns false when the press was spent stopping the shake, and true to let the caller
        // proceed.
        if (IsSkippableWait()) {
            //効果を中止して、正面に表示
            StopCoroutine(shakeCoroutine);
            //初期化
            Reset();

            //スキップ実行中
            return false;
        }
        return true;
    }
}
