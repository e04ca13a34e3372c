/*
 * Holds the player's text, display and volume settings as one persistent component that any code
 * reaches through Instance. Defaults come from Initialize, which Start runs only if Load has not
 * already filled the fields from the global save. The volume setters pass each change to
 * SoundManager at once. The effective volume getters fold the mute flags and the master level into
 * each channel. Save and Load write and read the same seventeen values in one fixed order, so both
 * lists must change together.
 */
using System.IO;
using UnityEngine;

public class ConfigManager : MonoBehaviour
{
	/// <summary>
	/// Set both by Awake and by the lazy getter, so a component that wakes later replaces the
	/// stored one.
	/// </summary>
	static ConfigManager instance;

	public float messageSpeed = 0.75f;
	public float autoModeMessageSpeed = 0.75f;
	public float autoModeTextForwardingSpeed = 0.75f;
	/// <summary>
	/// The three components of alreadyReadColor are kept as separate floats because only they are
	/// saved. UpdateAlreadyReadColor rebuilds the Color from them.
	/// </summary>
	public float alreadyReadColorR = 1;
	public float alreadyReadColorG = 1;
	public float alreadyReadColorB = 1;
	public Color alreadyReadColor = Color.white;
	public float textBoxTransparency = 0;
	public bool skipAllUnreadMessages = false;
	public bool autoModeClicking = true;
	public bool displayConfirmation = true;

	/// <summary>
	/// Stored slider positions, 0.8 by default. The mute flags zero them only in the effective
	/// getters, so a slider position survives a mute.
	/// </summary>
	float masterVolume = 0.8f;
	float bgmVolume = 0.8f;
	float seVolume = 0.8f;
	bool masterVolumeMute = false;
	bool bgmVolumeMute = false;
	bool seVolumeMute = false;

	public bool systemSE = true;

	bool isInitialized = false;


	public static ConfigManager Instance
	{
		get
		{
			// Unity's bool test treats a destroyed component as missing, so a destroyed manager is
			// replaced by a new one that survives scene loads.
			if (!instance)
			{
				GameObject obj = new GameObject("ConfigManager");
				instance = obj.AddComponent<ConfigManager>();
				DontDestroyOnLoad(obj);
			}

			return instance;
		}
	}

	public bool IsInitialized
	{
		get { return isInitialized; }
	}

	void Awake()
	{
		instance = this;
	}


	void Start ()
	{
		// Skipped when Load ran first, so loaded settings are not reset to defaults.
		if (!isInitialized)
		{
			Initialize();
		}
	}

	/// <summary>
	/// Restores every field to the same value as its initializer and marks the settings as ready.
	/// </summary>
	public void Initialize()
	{
		messageSpeed = 0.75f;
		autoModeMessageSpeed = 0.75f;
		autoModeTextForwardingSpeed = 0.75f;
		alreadyReadColorR = 1.0f;
		alreadyReadColorG = 1.0f;
		alreadyReadColorB = 1.0f;
		alreadyReadColor = Color.white;
		textBoxTransparency = 0;
		skipAllUnreadMessages = false;
		autoModeClicking = true;
		displayConfirmation = true;
		masterVolume = 0.8f;
		masterVolumeMute = false;
		bgmVolume = 0.8f;
		bgmVolumeMute = false;
		seVolume = 0.8f;
		seVolumeMute = false;
		systemSE = true;

		isInitialized = true;
	}

	public void UpdateAlreadyReadColor()
	{
		alreadyReadColor = new Color(alreadyReadColorR, alreadyReadColorG, alreadyReadColorB);
	}


	public void SetMessageSpeed(float speed)
	{
		messageSpeed = speed;
	}

	public float GetMessageSpeed(bool auto)
	{
		return auto ? autoModeMessageSpeed : messageSpeed;
	}

	public void SetMasterVolume(float volume)
	{
		masterVolume = volume;
		// The master level scales both channels, so both are reapplied.
		SoundManager.Instance.ChangeConfigBGMVolume();
		SoundManager.Instance.ChangeConfigSEVolume();
	}

	public void SetMasterVolumeMute(bool mute)
	{
		masterVolumeMute = mute;
		SoundManager.Instance.ChangeConfigBGMVolume();
		SoundManager.Instance.ChangeConfigSEVolume();
	}

	public float GetMasterVolume()
	{
		// Mute multiplies by 0 instead of changing the stored level: a level of 0.8 gives 0 when
		// muted and 0.8 when not.
		return masterVolume * (masterVolumeMute ? 0 : 1.0f);
	}

	public float GetMasterVolumeRaw()
	{
		return masterVolume;
	}

	public bool GetMasterVolumeMute()
	{
		return masterVolumeMute;
	}

	public void SetBGMVolume(float volume)
	{
		bgmVolume = volume;
		SoundManager.Instance.ChangeConfigBGMVolume();
	}

	public void SetBGMVolumeMute(bool mute)
	{
		bgmVolumeMute = mute;
		SoundManager.Instance.ChangeConfigBGMVolume();
	}

	public float GetBGMVolume()
	{
		// The effective BGM level is its own level, times its own mute, times the effective
		// master. With both levels at 0.8 and nothing muted, 0.8 × 0.8 = 0.64. Muting either one
		// gives 0.
		return bgmVolume * (bgmVolumeMute ? 0 : 1.0f) * GetMasterVolume();
	}

	public float GetBGMVolumeRaw()
	{
		return bgmVolume;
	}

	public bool GetBGMVolumeMute()
	{
		return bgmVolumeMute;
	}

	public void SetSEVolume(float volume)
	{
		seVolume = volume;
		SoundManager.Instance.ChangeConfigSEVolume();
	}

	public void SetSEVolumeMute(bool mute)
	{
		seVolumeMute = mute;
		SoundManager.Instance.ChangeConfigSEVolume();
	}

	public float GetSEVolume()
	{
		return seVolume * (seVolumeMute ? 0 : 1.0f) * GetMasterVolume();
	}

	public float GetSEVolumeRaw()
	{
		return seVolume;
	}

	public bool GetSEVolumeMute()
	{
		return seVolumeMute;
	}


	public void Save(BinaryWriter bw)
	{
		bw.Write(messageSpeed);
		bw.Write(autoModeMessageSpeed);
		bw.Write(autoModeTextForwardingSpeed);
		bw.Write(alreadyReadColorR);
		bw.Write(alreadyReadColorG);
		bw.Write(alreadyReadColorB);
		bw.Write(textBoxTransparency);
		bw.Write(skipAllUnreadMessages);
		bw.Write(autoModeClicking);
		bw.Write(displayConfirmation);
		bw.Write(masterVolume);
		bw.Write(masterVolumeMute);
		bw.Write(bgmVolume);
		bw.Write(bgmVolumeMute);
		bw.Write(seVolume);
		bw.Write(seVolumeMute);
		bw.Write(systemSE);
	}

	public void Load(BinaryReader br)
	{
		messageSpeed = br.ReadSingle();
		autoModeMessageSpeed = br.ReadSingle();
		autoModeTextForwardingSpeed = br.ReadSingle();
		alreadyReadColorR = br.ReadSingle();
		alreadyReadColorG = br.ReadSingle();
		alreadyReadColorB = br.ReadSingle();
		// The Color is not in the stream, so it is rebuilt from the three components just read.
		UpdateAlreadyReadColor();
		textBoxTransparency = br.ReadSingle();
		skipAllUnreadMessages = br.ReadBoolean();
		autoModeClicking = br.ReadBoolean();
		displayConfirmation = br.ReadBoolean();
		masterVolume = br.ReadSingle();
		masterVolumeMute = br.ReadBoolean();
		bgmVolume = br.ReadSingle();
		bgmVolumeMute = br.ReadBoolean();
		seVolume = br.ReadSingle();
		seVolumeMute = br.ReadBoolean();
		systemSE = br.ReadBoolean();

		// The volumes changed underneath SoundManager, so it is told to reapply them.
		SoundManager.Instance.ChangeConfigBGMVolume();
		SoundManager.Instance.ChangeConfigSEVolume();

		// Marks the settings as ready, so a later Start keeps these values instead of the
		// defaults.
		isInitialized = true;
	}
}
