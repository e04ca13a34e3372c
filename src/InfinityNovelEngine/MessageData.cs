using System.IO;

/// <summary>
/// メッセージデータ（名前・本文・既読フラグ）.
/// </summary>
public class MessageData
{
    /// <summary>
    /// 話者名.
    /// </summary>
    public string name = string.Empty;

    /// <summary>
    /// メッセージ本文.
    /// </summary>
    public string message = string.Empty;

    /// <summary>
    /// 既読かどうか.
    /// </summary>
    public bool alreadyRead;

    /// <summary>
    /// 書き込み（名前・本文・既読の順）.
    /// </summary>
    public void Save(BinaryWriter bw)
    {
        bw.Write(this.name);
        bw.Write(this.message);
        bw.Write(this.alreadyRead);
    }

    /// <summary>
    /// 読み込み（Saveと同じ順）.
    /// </summary>
    public void Load(BinaryReader br)
    {
        this.name = br.ReadString();
        this.message = br.ReadString();
        this.alreadyRead = br.ReadBoolean();
    }
}
