/*
 * Switches between scenes that are loaded additively. Game time and input stay frozen while a
 * full-screen image fades out, the old scene is unloaded, and the new one loads and fades in. Only
 * one scene is tracked as current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SceneManager : MonoBehaviour
{
	static SceneManager instance;

	public static SceneManager Instance
	{
		// Set only in Awake, so it is null until a SceneManager component exists in a loaded
		// scene.
		get { return instance; }
	}

	public string firstScene;
	string currentScene;

	public Image fadeImage;

	public EventSystem eventSystem;

	public float fadeWait = 0.5f;

	void Awake()
	{
		instance = this;
	}


	public static void LoadScene(string nextScene)
	{
		LoadScene(nextScene, false);
	}

	public static void LoadScene(string nextScene, bool force)
	{
		// A request to load the current scene again is ignored unless force is true.
		if (!force && nextScene.Equals(Instance.currentScene))
		{
			return;
		}

		Instance.StartCoroutine(Instance.LoadSceneCoroutine(nextScene));
	}

	IEnumerator LoadSceneCoroutine(string nextScene)
	{
		// イベントシステムを切ってから, ゲーム内の更新を停止して黒塗りにする
		eventSystem.enabled = false;
		// The fades use unscaled time because timeScale is 0 from here on.
		Time.timeScale = 0;
		fadeImage.enabled = true;
		yield return null;

		if (currentScene != null)
		{
			// フェードアウトをしてから古いシーンを解放して
			yield return StartCoroutine(FadeCoroutine(0, 1));
			// The old scene is unloaded only after the fade reaches full black, and unused assets
			// are released afterwards.
			UnityEngine.SceneManagement.SceneManager.UnloadScene(currentScene);
			System.GC.Collect();
			yield return Resources.UnloadUnusedAssets();
		}
		else
		{
			// 最初だけ, 初期化の演出を映さないために瞬間的にオブジェクトを有効化する
			fadeImage.color = fadeImage.color.Alpha(1);
		}

		// 新しいシーンをロードアクティブ化して演出を開始する
		UnityEngine.SceneManagement.SceneManager.LoadScene(nextScene, LoadSceneMode.Additive);
		currentScene = nextScene;
		var activeScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(currentScene);
		// An additive LoadScene finishes on a later frame, so SetActiveScene waits until the scene
		// reports that it is loaded.
		yield return new WaitUntil(() => activeScene.isLoaded);
		UnityEngine.SceneManagement.SceneManager.SetActiveScene(activeScene);
		yield return null;	// 直後に演出が始まると, 各オブジェクトのAwakeよりも先にUpdateが走る可能性があるので, 1フレーム待つ
		yield return StartCoroutine(FadeCoroutine(1, 0));
		fadeImage.enabled = false;
		Time.timeScale = 1;

		// ゲーム内の更新を再開して, イベントシステムを付け直す
		eventSystem.enabled = true;
	}

	IEnumerator FadeCoroutine(float startAlpha, float targetAlpha)
	{
		float time = Time.unscaledTime;
		fadeImage.color = fadeImage.color.Alpha(startAlpha);
		// The fade is linear over fadeWait seconds. Fading from 0 to 1 with fadeWait at 0.5, after
		// 0.25 s t is 0.5 and so is the alpha.
		while (time + fadeWait > Time.unscaledTime)
		{
			float t = (Time.unscaledTime - time) / fadeWait;
			fadeImage.color = fadeImage.color.Alpha(Mathf.Lerp(startAlpha, targetAlpha, t));
			yield return null;
		}
		// The loop can end before t reaches 1, so the target alpha is set exactly here.
		fadeImage.color = fadeImage.color.Alpha(targetAlpha);
	}
}
