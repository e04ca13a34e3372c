using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResourceManager : MonoBehaviour
{
	static ResourceManager instance;

	GameResourceList gameResourceList;
	AssetBundle[] resourceAssetBundles;

	bool isInitialized = false;
	public static bool IsInitialized
	{
		get { return instance.isInitialized; }
	}


	void Awake()
	{
		instance = this;
	}

	IEnumerator Start()
	{
		string basePath = Application.streamingAssetsPath + "/GameResources/";
		{
			string baseFileName =
#if UNITY_IOS
				"iOS";
#else
				"Android";
#endif
			var ab = AssetBundle.LoadFromFileAsync(basePath + baseFileName);
			while (!ab.isDone)
			{
				yield return null;
			}

			var manifest = ab.assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
			var allAbPaths = manifest.GetAllAssetBundles();
			var abReqList = new List<AssetBundleCreateRequest>();
			foreach (var abPath in allAbPaths)
			{
				var abReq = AssetBundle.LoadFromFileAsync(basePath + abPath);
				abReqList.Add(abReq);
			}
			while (abReqList.Any((req) => !req.isDone))
			{
				yield return null;
			}

			resourceAssetBundles = abReqList.Select((req) => req.assetBundle).ToArray();
		}

		{
			var gameResourceListReq = resourceAssetBundles.First((rab) => rab.name.Equals(GameResourceList.DEFAULT_ASSETBUNDLE_NAME)).LoadAssetAsync<GameResourceList>("GameResourceList");
			while (!gameResourceListReq.isDone)
			{
				yield return null;
			}
			gameResourceList = gameResourceListReq.asset as GameResourceList;
		}

		isInitialized = true;
	}


	public static Sprite LoadSprite(string name)
	{
		return instance.gameResourceList.LoadSprite(instance.resourceAssetBundles, name);
	}

	public static DecalSpriteSetting[] GetAllDecalSpriteSettings()
	{
		return instance.gameResourceList.LoadAllDecalSpriteSetting(instance.resourceAssetBundles);
	}

	public static GameObject LoadAnimation(string name)
	{
		return instance.gameResourceList.LoadAnimation(instance.resourceAssetBundles, name);
	}

	public static AudioClip LoadAudioSource(string name)
	{
		return instance.gameResourceList.LoadAudioSource(instance.resourceAssetBundles, name);
	}

	public static byte[] LoadScriptData(string name)
	{
		return instance.gameResourceList.LoadScriptData(instance.resourceAssetBundles, name);
	}
}
