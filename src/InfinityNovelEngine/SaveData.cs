/*
 * Holds one save slot's details and thumbnail and moves them to and from a binary stream. Save
 * writes the date, scene name, name and message, then the image bytes with their length first (-1
 * when there are none). Load reads the same fields in the same order and passes them to
 * Initialize, which rebuilds the thumbnail texture. slotId is not written to the stream.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// セーブデータパラメータクラス.
/// </summary>
[Serializable]
public class SaveData
{
    #region variable

    /// <summary>
    /// セーブスロットID.
    /// </summary>
    public int slotId;

    /// <summary>
    /// セーブ日付.
    /// </summary>
    public DateTime date;

    /// <summary>
    /// シーン名.
    /// </summary>
    public string sceneName = string.Empty;

    /// <summary>
    /// セーブデータ名.
    /// </summary>
    public string name = string.Empty;

    /// <summary>
    /// セーブデータメッセージ.
    /// </summary>
    public string message = string.Empty;

    /// <summary>
    /// サムネイルデータ.
    /// </summary>
    public byte[] ssData;

    /// <summary>
    /// サムネイルテクスチャ.
    /// </summary>
    public Texture2D ss;

    #endregion variable

    #region public function

    /// <summary>
    /// 初期化.
    /// </summary>
    public void Initialize(DateTime date, string sceneName, string name, string message, byte[] ssData)
    {
        this.date = date;
        this.sceneName = sceneName;
        this.name = name;
        this.message = message;
        this.ssData = ssData;
        if (ssData != null)
        {
            // ファイルからテクスチャを作成.
            ss = new Texture2D(2, 2);
            // LoadImage resizes the 2x2 placeholder to the decoded image, and passing true drops
            // the CPU-side copy, so scripts cannot read the pixels back.
            if (!ss.LoadImage(ssData, true))
            {
                // 読み取りに失敗した場合はnull.
                UnityEngine.Object.Destroy(ss);
                ss = null;
            }
        }
    }

    /// <summary>
    /// セーブ.
    /// </summary>
    public void Save(BinaryWriter bw)
    {
        // ToBinary keeps the DateTimeKind, so FromBinary in Load restores the same kind.
        bw.Write(date.ToBinary());
        bw.Write(sceneName);

        bw.Write(name);
        bw.Write(message);

        if (ssData != null)
        {
            bw.Write(ssData.Length);
            bw.Write(ssData);
        }
        else
        {
            // Load turns any length of 0 or less into null, so an empty array saved here loads
            // back as null.
            bw.Write(-1);
        }
    }

    /// <summary>
    /// ロード.
    /// </summary>
    public void Load(BinaryReader br)
    {
        // The stream has no field markers, so these reads must match Save's order exactly.
        long date = br.ReadInt64();
        DateTime dt = DateTime.FromBinary(date);
        string sceneName = br.ReadString();

        string name = br.ReadString();
        string message = br.ReadString();

        int length = br.ReadInt32();
        byte[] ssData = length > 0 ? br.ReadBytes(length) : null;

        Initialize(dt, sceneName, name, message, ssData);
    }

    #endregion public function
}
