using UnityEngine;

/// <summary>
/// Decal表情用の設定ファイル.
/// </summary>
[CreateAssetMenu]
public class DecalSpriteSetting : ScriptableObject
{
    /// <summary>
    /// ベースにするスプライト名.
    /// </summary>
    public string baseSpriteName;

    /// <summary>
    /// 使用するDecalスプライトの名前.
    /// </summary>
    public string[] decalSpriteNames;

    /// <summary>
    /// スプライトのパッキング名.
    /// </summary>
    public string packingTag;
}
