/*
 * Binds one config-screen control, chosen by its id string, to a ConfigManager setting. Sliders
 * show a 0–1 setting scaled by slider.maxValue and write back value / maxValue. The volume items
 * also carry a mute toggle. Start waits one frame before Initialize and another before setting
 * isInitialized, so the change callbacks raised by Initialize's own assignments are ignored
 * instead of being written back and saved.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConfigItem : MonoBehaviour
{
	public string id;
	public Slider slider;
	public Image sliderHandle;
	public Toggle toggle;

	bool isInitialized;

	/// <summary>
	/// The second frame delay lets the callbacks fired by Initialize's slider and toggle
	/// assignments pass while isInitialized is still false.
	/// </summary>
	IEnumerator Start ()
	{
		yield return null;
		Initialize ();

		yield return null;
		isInitialized = true;
	}

	/// <summary>
	/// With maxValue 10 and messageSpeed 0.3, the slider is set to 3. An unknown id leaves the
	/// controls unchanged.
	/// </summary>
	public void Initialize ()
	{
		switch (id) {
		case "message_speed":
			slider.value = ConfigManager.Instance.messageSpeed * slider.maxValue;
			break;
		case "auto_message_speed":
			slider.value = ConfigManager.Instance.autoModeMessageSpeed * slider.maxValue;
			break;
		case "auto_forwarding_speed":
			slider.value = ConfigManager.Instance.autoModeTextForwardingSpeed * slider.maxValue;
			break;
		case "already_color_r":
			slider.value = ConfigManager.Instance.alreadyReadColorR * slider.maxValue;
			break;
		case "already_color_g":
			slider.value = ConfigManager.Instance.alreadyReadColorG * slider.maxValue;
			break;
		case "already_color_b":
			slider.value = ConfigManager.Instance.alreadyReadColorB * slider.maxValue;
			break;
		case "message_window_a":
			slider.value = ConfigManager.Instance.textBoxTransparency * slider.maxValue;
			break;
		case "master_volume":
			slider.value = ConfigManager.Instance.GetMasterVolumeRaw () * slider.maxValue;
			toggle.isOn = ConfigManager.Instance.GetMasterVolumeMute ();
			break;
		case "bgm_volume":
			slider.value = ConfigManager.Instance.GetBGMVolumeRaw () * slider.maxValue;
			toggle.isOn = ConfigManager.Instance.GetBGMVolumeMute ();
			break;
		case "se_volume":
			slider.value = ConfigManager.Instance.GetSEVolumeRaw () * slider.maxValue;
			toggle.isOn = ConfigManager.Instance.GetSEVolumeMute ();
			break;
		}
	}

	/// <summary>
	/// Reads slider.value rather than the parameter. A slider at 7 of maxValue 10 stores 0.7. An
	/// unknown id returns without requesting a save.
	/// </summary>
	public void OnChangeSliderValue (float value)
	{
		if (!isInitialized) {
			return;
		}

		switch (id) {
		case "message_speed":
			ConfigManager.Instance.messageSpeed = slider.value / slider.maxValue;
			break;
		case "auto_message_speed":
			ConfigManager.Instance.autoModeMessageSpeed = slider.value / slider.maxValue;
			break;
		case "auto_forwarding_speed":
			ConfigManager.Instance.autoModeTextForwardingSpeed = slider.value / slider.maxValue;
			break;
		case "already_color_r":
			ConfigManager.Instance.alreadyReadColorR = slider.value / slider.maxValue;
			break;
		case "already_color_g":
			ConfigManager.Instance.alreadyReadColorG = slider.value / slider.maxValue;
			break;
		case "already_color_b":
			ConfigManager.Instance.alreadyReadColorB = slider.value / slider.maxValue;
			break;
		case "message_window_a":
			ConfigManager.Instance.textBoxTransparency = slider.value / slider.maxValue;
			break;
		case "master_volume":
			ConfigManager.Instance.SetMasterVolume (slider.value / slider.maxValue);
			break;
		case "bgm_volume":
			ConfigManager.Instance.SetBGMVolume (slider.value / slider.maxValue);
			break;
		case "se_volume":
			ConfigManager.Instance.SetSEVolume (slider.value / slider.maxValue);
			break;
		default:
			return;
		}

		SaveDataManager.Instance.RequestSaveGlobalData ();
	}

	/// <summary>
	/// Toggle on means muted: the slider is disabled and its handle dimmed to translucent gray.
	/// This visual step runs before the initialization check, so the state set by Initialize is
	/// shown too.
	/// </summary>
	public void OnChangeToggleValue (bool value)
	{
		if (sliderHandle != null) {
			sliderHandle.color = value ? Color.gray.Alpha (0.3f) : Color.white;
		}
		slider.interactable = !value;

		if (!isInitialized) {
			return;
		}

		switch (id) {
		case "master_volume":
			ConfigManager.Instance.SetMasterVolumeMute (toggle.isOn);
			break;
		case "bgm_volume":
			ConfigManager.Instance.SetBGMVolumeMute (toggle.isOn);
			break;
		case "se_volume":
			ConfigManager.Instance.SetSEVolumeMute (toggle.isOn);
			break;
		default:
			return;
		}

		// Runs only after the mute setting has been stored, and before the global save request.
		ActiveToggleSlider.Reset ();

		SaveDataManager.Instance.RequestSaveGlobalData ();
	}
}
