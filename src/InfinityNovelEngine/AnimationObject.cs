/*
 * Spawns one animation prefab under this transform, positions and rotates the holder, and removes
 * the instance either on a timer or when the player skips. Initialize clears any previous instance
 * first, so the component holds at most one animation and one destroy timer. A negative count
 * marks a loop that stays until ClearObject is called and cannot be skipped. A non-negative count
 * is a lifetime in milliseconds. Save writes the Initialize arguments and Load replays them, so a
 * restored timed animation starts its lifetime again from the full count.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// アニメーションオブジェクト.
/// </summary>
public class AnimationObject : MonoBehaviour, ISkippableWait
{
    #region variable

    /// <summary>
    /// アニメーション名.
    /// </summary>
    private string animationName = string.Empty;

    /// <summary>
    /// 生成したオブジェクト.
    /// </summary>
    private GameObject animationObject;

    /// <summary>
    /// Initialize arguments kept so Save can write them back out; count below zero means loop,
    /// otherwise a lifetime in milliseconds.
    /// </summary>
    private int positionX;
    private int positionY;
    private int positionZ;
    private int angle;
    private bool invert;
    private int count;

    /// <summary>
    /// Handle of the auto-destroy timer, kept so ClearObject can stop it before it fires on a later
    /// instance.
    /// </summary>
    private Coroutine destoryCoroutine;

    #endregion variable

    #region public function

    /// <summary>
    /// オブジェクトが生成されているかどうか.
    /// </summary>
    public bool IsEnable { get { return this.animationObject != null; } }

    /// <summary>
    /// ループ再生かどうか.
    /// </summary>
    public bool IsLoop { get { return count < 0; } }

    /// <summary>
    /// アニメーションオブジェクトを初期化.
    /// </summary>
    /// <param name="animationName">アニメーション名.</param>
    public void Initialize(string animationName, int positionX, int positionY, int positionZ, int angle, bool invert, int count)
    {
        if (this.IsEnable)
        {
            this.ClearObject();
        }

        this.animationName = animationName;
        this.positionX = positionX;
        this.positionY = positionY;
        this.positionZ = positionZ;
        this.angle = angle;
        this.invert = invert;
        this.count = count;

        this.animationObject = Instantiate(ResourceManager.LoadAnimation(animationName));
        this.animationObject.transform.parent = this.transform;

        // The holder carries the position offset and the child sits at its origin, so the
        // rotations below turn the animation around that point.
        this.transform.localPosition = NumberUtil.ToUnit(new Vector3(positionX, positionY, positionZ));
        this.animationObject.transform.localPosition = Vector3.zero;

        // Rotation is rebuilt from identity each time so earlier calls do not stack; invert flips
        // 180 degrees on Y, then angle is applied in degrees around Z.
        this.transform.rotation = Quaternion.identity;
        if (invert)
        {
            this.transform.Rotate(0.0f, 180.0f, 0.0f);
        }

        this.transform.Rotate(0.0f, 0.0f, this.angle);

        // ループ設定されてない場合は時間がきたら削除するコルーチンを実行する.
        if (!this.IsLoop)
        {
            // Milliseconds to seconds, e.g. count 1500 waits 1.5 s; count 0 clears after a
            // zero-length wait.
            this.destoryCoroutine = StartCoroutine(this.AutoDestoryCoroutine(count / 1000.0f));
        }
    }

    /// <summary>
    /// 一定時間経過で削除する.
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator AutoDestoryCoroutine(float time)
    {
        yield return new WaitForSeconds(time);

        this.ClearObject();
    }

    /// <summary>
    /// オブジェクトを破棄する.
    /// </summary>
    public void ClearObject()
    {
        if (this.destoryCoroutine != null)
        {
            StopCoroutine(this.destoryCoroutine);
        }

        Destroy(this.animationObject);
        this.animationName = string.Empty;
        this.animationObject = null;
        this.destoryCoroutine = null;
    }

    #endregion public function

    #region ISkippableWait

    /// <summary>
    /// 処理がスキップできるかどうか.
    /// </summary>
    public bool IsSkippableWait()
    {
        if (!this.IsEnable)
        {
            return false;
        }

        if (this.IsLoop)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 強制終了.
    /// </summary>
    public bool OnPressNext()
    {
        // True means nothing was cancelled: there is no instance, or it loops and only ClearObject
        // ends it. A timed animation is cut short and false is returned.
        if (!this.IsEnable)
        {
            return true;
        }

        if (this.IsLoop)
        {
            return true;
        }

        this.ClearObject();
        return false;
    }

    #endregion ISkippableWait

    #region Save/Load

    /// <summary>
    /// Field order here must match the reads in Load.
    /// </summary>
    public void Save(BinaryWriter bw)
    {
        bw.Write(IsEnable);
        if (IsEnable)
        {
            bw.Write(animationName);
            bw.Write(positionX);
            bw.Write(positionY);
            bw.Write(positionZ);
            bw.Write(angle);
            bw.Write(invert);
            bw.Write(count);
        }
    }

    public void Load(BinaryReader br)
    {
        bool enable = br.ReadBoolean();
        if (enable)
        {
            var name = br.ReadString();
            var pX = br.ReadInt32();
            var pY = br.ReadInt32();
            var pZ = br.ReadInt32();
            var ang = br.ReadInt32();
            var inv = br.ReadBoolean();
            var c = br.ReadInt32();

            Initialize(name, pX, pY, pZ, ang, inv, c);
        }
    }

    #endregion Save/Load
}
