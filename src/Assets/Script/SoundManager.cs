/*
 * Plays background music and sound effects on fixed arrays of Unity AudioSources and caches every
 * loaded clip by name in one dictionary. Each BGM channel pairs a looping source with an intro
 * source. Fade-in, fade-out and volume ramps run as one coroutine per channel, and starting any of
 * them stops the one already running. Base volumes (0–1, converted from a 0–128 scale) are kept
 * apart from the user's config volume and multiplied by it on every write, so a config change can
 * be reapplied at any time. Save writes each BGM channel's track and volume, and Load replays
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Unity's overloaded bool test treats a destroyed object as missing, so the getter builds a
	/// fresh persistent GameObject with this component in that case; Awake also assigns the field,
	/// so a scene-placed manager wins if it wakes first.
	/// </summary>
	static SoundManager instance;
	public static SoundManager Instance {
		get {
			if (!instance) {
				GameObject singleton = new GameObject ("SoundManager");
				instance = singleton.AddComponent<SoundManager> ();
				GameObject.DontDestroyOnLoad (singleton);
			}
			return instance;
		}
	}

	Dictionary<string, AudioClip> soundList;

	/// <summary>
	/// bgmIntroChannels is indexed with the same channel numbers as bgmChannels, so it needs at
	/// least as many entries.
	/// </summary>
	public AudioSource[] bgmChannels;
	public AudioSource[] bgmIntroChannels;
	public AudioSource[] seChannels;

	/// <summary>
	/// Name of the track assigned to each BGM channel; StopBGM and FadeOutBGM set it to empty,
	/// which makes a later PlayBGM with the same name restart the track.
	/// </summary>
	string[] bgmNames;
	/// <summary>
	/// Base volume 0–1 per channel before the config multiplier, while bgmMaxVolumes keeps the
	/// requested 0–128 value for Save.
	/// </summary>
	float[] bgmVolumes;
	int[] bgmMaxVolumes;
	float[] seVolumes;

	Coroutine[] bgmCoroutines;
	Coroutine[] seCoroutines;

	/// <summary>
	/// Sizes all per-channel state from the inspector-assigned source arrays, so it must run before
	/// any other method is called.
	/// </summary>
	void Awake ()
	{
		instance = this;

		bgmCoroutines = new Coroutine[bgmChannels.Length];
		bgmNames = new string[bgmChannels.Length];
		bgmVolumes = new float[bgmChannels.Length];
		bgmMaxVolumes = new int[bgmChannels.Length];
		seVolumes = new float[seChannels.Length];
		seCoroutines = new Coroutine[seChannels.Length];

		soundList = new Dictionary<string, AudioClip> ();
	}

	/// <summary>
	/// volume is on a 0–128 scale and count is the fade time in milliseconds, so volume 64 with
	/// count 500 reaches half volume over half a second. If the same track is already playing on
	/// the channel, only the volume is ramped and the track keeps its position.
	/// </summary>
	public void PlayBGM (int channel, string bgm, int volume = 128, int count = 0)
	{
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}
		if (bgmCoroutines [channel] != null) {
			StopCoroutine (bgmCoroutines [channel]);
		}

		if (bgm.Equals (bgmNames [channel]) && bgmChannels [channel].isPlaying) {
			ChangeVolumeOfBGM (channel, volume, count);
		} else {
			StopBGM (channel);
			bgmCoroutines [channel] = StartCoroutine (PlayBGMCoroutine (channel, bgm, volume, count));
		}
	}

	/// <summary>
	/// Tries "&lt;name&gt;_intro" plus "&lt;name&gt;_loop" first and uses the pair only if both
	/// exist; otherwise it falls back to the plain "&lt;name&gt;" clip. Null load results are also
	/// cached, so a missing variant is not looked up again.
	/// </summary>
	IEnumerator PlayBGMCoroutine (int channel, string bgm, int volume, int count)
	{
		bgmNames [channel] = bgm;
		bgmMaxVolumes [channel] = volume;

		AudioClip introClip = null;
		if (!soundList.TryGetValue (bgm + "_intro", out introClip)) {
			introClip = ResourceManager.LoadAudioSource (bgm + "_intro");
			soundList.Add (bgm + "_intro", introClip);
		}
		AudioClip loopClip = null;
		if (!soundList.TryGetValue (bgm + "_loop", out loopClip)) {
			loopClip = ResourceManager.LoadAudioSource (bgm + "_loop");
			soundList.Add (bgm + "_loop", loopClip);
		}

		AudioClip bgmClip = null;
		if (introClip != null && loopClip != null) {
			introClip.LoadAudioData ();
			loopClip.LoadAudioData ();
			bgmClip = loopClip;
			// Waits for both clips to finish loading so the scheduled hand-off below lands on
			// time.
			while (introClip.loadState != AudioDataLoadState.Loaded || loopClip.loadState != AudioDataLoadState.Loaded) {
				yield return null;
			}
		} else {
			introClip = null;
			if (!soundList.TryGetValue (bgm, out bgmClip)) {
				bgmClip = ResourceManager.LoadAudioSource (bgm);
				soundList.Add (bgm, bgmClip);
			}

			if (bgmClip != null) {
				bgmClip.LoadAudioData ();
			}
		}
		yield return null;

		bgmChannels [channel].clip = bgmClip;
		bgmChannels [channel].loop = true;
		// Starts silent and then fades in from zero.
		_SetBGMVolume (channel, 0);
		bgmChannels [channel].time = 0;

		bgmIntroChannels [channel].clip = introClip;
		bgmIntroChannels [channel].loop = false;
		bgmIntroChannels [channel].time = 0;

		if (introClip != null) {
			// The intro starts now on the DSP clock, and the loop is scheduled exactly one intro
			// length later, giving a gapless join between them.
			double dspTime = AudioSettings.dspTime;
			bgmIntroChannels [channel].PlayScheduled (dspTime);
			bgmChannels [channel].PlayScheduled (dspTime + introClip.length);
		} else {
			bgmChannels [channel].Play ();
		}

		float maxVolume = volume / 128f;
		float fadeCount = count / 1000f;
		float startTime = Time.time;
		// As a do-while, this runs at least one frame. With count 0 the Lerp factor exceeds 1 and
		// is clamped, so the loop exits after one frame. It also exits early if the loop source
		// stops playing.
		do {
			yield return null;
			bgmVolumes [channel] = Mathf.Lerp (0, maxVolume, (Time.time - startTime) / fadeCount);
			_SetBGMVolume (channel, bgmVolumes [channel] * ConfigManager.Instance.GetBGMVolume ());
			// While the intro is still sounding, this holds the loop source at its start position.
			if (bgmIntroChannels [channel].isPlaying) {
				bgmChannels [channel].time = 0;
			}
		} while (startTime + fadeCount > Time.time && bgmChannels [channel].isPlaying);

		// Snaps to the exact target, because the last frame of the ramp can stop short of it.
		bgmVolumes [channel] = maxVolume;
		_SetBGMVolume (channel, maxVolume * ConfigManager.Instance.GetBGMVolume ());
	}

	/// <summary>
	/// Clearing the name first means a later PlayBGM with this track starts it again instead of
	/// only ramping its volume.
	/// </summary>
	public void StopBGM (int channel)
	{
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}

		bgmNames [channel] = string.Empty;
		if (bgmCoroutines [channel] != null) {
			StopCoroutine (bgmCoroutines [channel]);
		}

		bgmChannels [channel].Stop ();
		bgmIntroChannels [channel].Stop ();
	}

	/// <summary>
	/// Stops every SE channel as well as every BGM channel.
	/// </summary>
	public void StopAllBGM ()
	{
		for (int channel = 0; channel < bgmChannels.Length; channel++) {
			StopBGM (channel);
		}
		for (int channel = 0; channel < seChannels.Length; channel++) {
			StopSE (channel);
		}
	}

	/// <summary>
	/// The name is cleared at once, so during the fade a PlayBGM with the same track restarts it
	/// rather than only changing its volume.
	/// </summary>
	public void FadeOutBGM (int channel, int count)
	{
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}

		bgmNames [channel] = string.Empty;

		if (!bgmChannels [channel].isPlaying) {
			StopBGM (channel);
			return;
		}

		if (bgmCoroutines [channel] != null) {
			StopCoroutine (bgmCoroutines [channel]);
		}
		bgmCoroutines [channel] = StartCoroutine (FadeOutBGMCoroutine (channel, count));
	}

	/// <summary>
	/// Ramps from the current base volume down to zero and then stops the channel. For example,
	/// from 0.5 over 1000 ms the volume is 0.375 after 0.25 s.
	/// </summary>
	IEnumerator FadeOutBGMCoroutine (int channel, int count)
	{
		float maxVolume = bgmVolumes [channel];
		float fadeCount = count / 1000f;
		float startTime = Time.time;
		while (startTime + fadeCount > Time.time && bgmChannels [channel].isPlaying) {
			bgmVolumes [channel] = Mathf.Lerp (maxVolume, 0, (Time.time - startTime) / fadeCount);
			_SetBGMVolume (channel, bgmVolumes [channel] * ConfigManager.Instance.GetBGMVolume ());
			yield return null;
		}
		bgmVolumes [channel] = 0;

		StopBGM (channel);
	}

	/// <summary>
	/// Does nothing on a silent channel, and replaces any fade already running on it.
	/// </summary>
	public void ChangeVolumeOfBGM (int channel, int volume, int count)
	{
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}

		if (!bgmChannels [channel].isPlaying) {
			return;
		}

		if (bgmCoroutines [channel] != null) {
			StopCoroutine (bgmCoroutines [channel]);
		}
		bgmCoroutines [channel] = StartCoroutine (ChangeVolumeOfBGMCoroutine (channel, volume, count));
	}

	IEnumerator ChangeVolumeOfBGMCoroutine (int channel, int volume, int count)
	{
		bgmMaxVolumes [channel] = volume;

		float fromVolume = bgmVolumes [channel];
		float toVolume = volume / 128f;
		float fadeCount = count / 1000f;
		float startTime = Time.time;
		// The target is stored before the ramp, so a config change made mid-ramp jumps straight to
		// the target level.
		bgmVolumes [channel] = toVolume;
		while (startTime + fadeCount > Time.time && bgmChannels [channel].isPlaying) {
			_SetBGMVolume (channel, Mathf.Lerp (fromVolume, toVolume, (Time.time - startTime) / fadeCount) * ConfigManager.Instance.GetBGMVolume ());
			yield return null;
		}
		_SetBGMVolume (channel, toVolume * ConfigManager.Instance.GetBGMVolume ());
	}

	/// <summary>
	/// Reapplies the config BGM multiplier to every channel's stored base volume; call it after the
	/// user setting changes.
	/// </summary>
	public void ChangeConfigBGMVolume ()
	{
		var mul = ConfigManager.Instance.GetBGMVolume ();
		for (int i = 0; i < bgmChannels.Length; i++) {
			_SetBGMVolume (i, bgmVolumes [i] * mul);
		}
	}

	/// <summary>
	/// Intro and loop sources always share the same volume.
	/// </summary>
	void _SetBGMVolume (int channel, float volume)
	{
		bgmChannels [channel].volume = volume;
		bgmIntroChannels [channel].volume = volume;
	}

	/// <summary>
	/// Uses the first idle channel at full volume (128) and centre pan (64). If every channel is
	/// busy, the sound is not played.
	/// </summary>
	public void PlaySE (string se)
	{
		for (int i = 0; i < seChannels.Length; i++) {
			if (!seChannels [i].isPlaying) {
				PlaySE (i, se, 128, 64);
				return;
			}
		}
	}

	/// <summary>
	/// panpot 0–128 maps to panStereo −1..1 (0 → −1, 64 → 0, 128 → 1). Any fade coroutine on the
	/// channel is stopped first, so it cannot lower the new sound.
	/// </summary>
	public void PlaySE (int channel, string se, int volume, int panpot)
	{
		if (channel < 0 || channel >= seChannels.Length) {
			return;
		}

		if (se.Equals (string.Empty)) {
			return;
		}

		AudioClip seClip;
		if (!soundList.TryGetValue (se, out seClip)) {
			seClip = ResourceManager.LoadAudioSource (se);
			soundList.Add (se, seClip);
		}
		if (seClip != null) {
			seClip.LoadAudioData ();
		}
		if (seCoroutines [channel] != null) {
			StopCoroutine (seCoroutines [channel]);
		}

		seChannels [channel].clip = seClip;
		seChannels [channel].loop = false;
		seChannels [channel].panStereo = (panpot - 64) / 64f;
		seVolumes [channel] = volume / 128f;
		seChannels [channel].volume = seVolumes [channel] * ConfigManager.Instance.GetSEVolume ();
		seChannels [channel].Play ();
	}

	/// <summary>
	/// Waits for the download, caches its clip under the sound's name, then plays it through the
	/// normal path.
	/// </summary>
	IEnumerator DownloadSECoroutine (WWW seWWW, int channel, string se, int volume, int panpot)
	{
		yield return seWWW;

		soundList.Add (se, seWWW.audioClip);
		PlaySE (channel, se, volume, panpot);
	}

	public void StopSE (int channel)
	{
		if (channel < 0 || channel >= seChannels.Length) {
			return;
		}

		seChannels [channel].Stop ();
	}

	public void FadeOutSE (int channel, int count)
	{
		if (channel < 0 || channel >= seChannels.Length) {
			return;
		}

		if (!seChannels [channel].isPlaying) {
			return;
		}

		if (seCoroutines [channel] != null) {
			StopCoroutine (seCoroutines [channel]);
		}
		seCoroutines [channel] = StartCoroutine (FadeOutSECoroutine (channel, count));
	}

	IEnumerator FadeOutSECoroutine (int channel, int count)
	{
		// Fades from the channel's current base volume to zero over count milliseconds, then stops
		// the channel.
		float maxVolume = seVolumes [channel];
		float fadeCount = count / 1000f;
		float startTime = Time.time;
		while (startTime + fadeCount > Time.time && seChannels [channel].isPlaying) {
			seVolumes [channel] = Mathf.Lerp (maxVolume, 0, (Time.time - startTime) / fadeCount);
			seChannels [channel].volume = seVolumes [channel] * ConfigManager.Instance.GetSEVolume ();
			yield return null;
		}

		StopSE (channel);
	}

	/// <summary>
	/// Reapplies the config SE multiplier to every channel's stored base volume.
	/// </summary>
	public void ChangeConfigSEVolume ()
	{
		var mul = ConfigManager.Instance.GetSEVolume ();
		for (int i = 0; i < seChannels.Length; i++) {
			seChannels [i].volume = seVolumes [i] * mul;
		}
	}

	public bool IsSEPlaying (int channel)
	{
		return seChannels [channel].isPlaying;
	}

	/// <summary>
	/// For each BGM channel it writes the track name (empty when none), then the 0–128 volume. Load
	/// reads the same pairs in the same order, so both sides depend on the channel count matching.
	/// </summary>
	public void Save (BinaryWriter bw)
	{
		for (int i = 0; i < bgmChannels.Length; i++) {
			bw.Write (bgmNames [i] ?? string.Empty);
			bw.Write (bgmMaxVolumes [i]);
		}
	}

	/// <summary>
	/// Every saved non-empty track restarts with no fade (count 0) at its saved volume.
	/// </summary>
	public void Load (BinaryReader br)
	{
		for (int i = 0; i < bgmChannels.Length; i++) {
			string bgmName = br.ReadString ();
			int bgmMaxVolume = br.ReadInt32 ();

			if (!string.IsNullOrEmpty (bgmName)) {
				PlayBGM (i, bgmName, bgmMaxVolume, 0);
			}
		}
	}
}
