/*
 * Holds lists that map resource file names to the AssetBundle holding them, and loads sprites,
 * decal settings, animation prefabs, audio clips and script bytes from a given array of loaded
 * bundles. Each single-name loader returns null for a null or empty name or for a name not in its
 * list. It then picks the first bundle whose name equals the entry's tag and loads the asset under
 * the name as passed. LoadAllDecalSpriteSetting skips the lists and loads every decal setting from
 * the default bundle.
 */
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// ゲーム内リソースリスト.
/// </summary>
[CreateAssetMenu]
public class GameResourceList : ScriptableObject
{
    /// <summary>
    /// デフォルトのAssetBundle名.
    /// </summary>
    public const string DEFAULT_ASSETBUNDLE_NAME = "gameresources";

    /// <summary>
    /// 使用スプライトリソース.
    /// </summary>
    public ResourceData[] useSprites;

    /// <summary>
    /// 使用AudioClipリソース.
    /// </summary>
    public ResourceData[] useAudioClips;

    /// <summary>
    /// 使用アニメーションリソース.
    /// </summary>
    public ResourceData[] useAnimations;

    /// <summary>
    /// デカールスプライトリスト.
    /// </summary>
    public ResourceData[] decalSpriteSettings;

    /// <summary>
    /// 使用スクリプトデータ.
    /// </summary>
    public ResourceData[] useScriptDatas;

    /// <summary>
    /// One list entry; fileName is compared against the lowercased requested name, so an entry
    /// matches only if it is stored in lower case.
    /// </summary>
    [Serializable]
    public class ResourceData
    {
        /// <summary>
        /// ファイル名.
        /// </summary>
        public string fileName;

        /// <summary>
        /// 所属するAssetBundleのタグ.
        /// </summary>
        public string abTag;
    }

    /// <summary>
    /// スプライトの読み込み.
    /// </summary>
    public Sprite LoadSprite(AssetBundle[] assetbundles, string name)
    {
        // The lookup lowercases name, e.g. a request for "Title_BG" matches an entry "title_bg",
        // yet LoadAsset below still receives "Title_BG".
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }

        // resourceNameに合致するResourceを取り出す.
        var res = useSprites.FirstOrDefault(s => s.fileName.Equals(name.ToLower()));
        // Unlisted names return null without touching any bundle; a listed name needs its tagged
        // bundle in the array, since First throws InvalidOperationException when none matches.
        if (res == null)
        {
            return null;
        }

        // リソースをロード.
        var tex = assetbundles
            .First(ab => ab.name.Equals(res.abTag))
            .LoadAsset<Sprite>(name);

        return tex;
    }

    public DecalSpriteSetting LoadDecalSpriteSettings(AssetBundle[] assetbundles, string name)
    {
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }

        // resourceNameに合致するResourceを取り出す.
        var res = decalSpriteSettings.FirstOrDefault(s => s.fileName.Equals(name.ToLower()));
        if (res == null)
        {
            return null;
        }

        // リソースをロード.
        var obj = assetbundles
            .First(ab => ab.name.Equals(res.abTag))
            .LoadAsset<DecalSpriteSetting>(name);

        return obj;
    }

    /// <summary>
    /// Reads every DecalSpriteSetting in the bundle named DEFAULT_ASSETBUNDLE_NAME, whether or not
    /// it appears in decalSpriteSettings; First throws if that bundle is absent.
    /// </summary>
    public DecalSpriteSetting[] LoadAllDecalSpriteSetting(AssetBundle[] assetbundles)
    {
        // リソースをロード.
        var sets = assetbundles
            .First(ab => ab.name.Equals(GameResourceList.DEFAULT_ASSETBUNDLE_NAME))
            .LoadAllAssets<DecalSpriteSetting>();

        return sets;
    }

    /// <summary>
    /// アニメーションゲームオブジェクトの読み込み.
    /// </summary>
    public GameObject LoadAnimation(AssetBundle[] assetbundles, string name)
    {
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }

        // resourceNameに合致するResourceを取り出す.
        var res = useAnimations.FirstOrDefault(s => s.fileName.Equals(name.ToLower()));
        if (res == null)
        {
            return null;
        }

        // リソースをロード.
        var obj = assetbundles
            .First(ab => ab.name.Equals(res.abTag))
            .LoadAsset<GameObject>(name);

        return obj;
    }

    /// <summary>
    /// オーディオソースの読み込み.
    /// </summary>
    public AudioClip LoadAudioSource(AssetBundle[] assetbundles, string name)
    {
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }

        // resourceNameに合致するResourceを取り出す.
        var res = useAudioClips.FirstOrDefault(s => s.fileName.Equals(name.ToLower()));
        if (res == null)
        {
            return null;
        }

        // リソースをロード.
        var clip = assetbundles
            .First(ab => ab.name.Equals(res.abTag))
            .LoadAsset<AudioClip>(name);

        return clip;
    }

    /// <summary>
    /// シナリオデータの読み込み.
    /// </summary>
    public byte[] LoadScriptData(AssetBundle[] assetbundles, string name)
    {
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }

        // resourceNameに合致するResourceを取り出す.
        var res = useScriptDatas.FirstOrDefault(s => s.fileName.Equals(name.ToLower()));
        if (res == null)
        {
            return null;
        }

        // リソースをロード.
        var obj = assetbundles
            .First(ab => ab.name.Equals(res.abTag))
            .LoadAsset<TextAsset>(name);

        // Returns the raw bytes of the TextAsset found under the name.
        return obj.bytes;
    }
}
