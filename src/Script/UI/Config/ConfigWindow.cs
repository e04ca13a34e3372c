/*
 * Runs the config screen. It refreshes the already-read colour swatch from ConfigManager, scrolls
 * back to the top, and resets the settings along with every ConfigItem found when Start ran.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigWindow : MonoBehaviour
{
	public ScrollRect scrollRect;
	public Image alreadyReadColor;

	RectTransform _rectTransform;

	ConfigItem[] configItems;

	public RectTransform rectTransform {
		get {
			// Caches the cast. If the transform is not a RectTransform, the cache stays null and
			// the cast is retried on each call.
			_rectTransform = _rectTransform ?? transform as RectTransform;
			return _rectTransform;
		}
	}

	void Start ()
	{
		// ConfigItems created after Start are missing from this array, so OnPressInitialize will
		// not reset them.
		configItems = FindObjectsOfType<ConfigItem> ();
	}

	public void OnChangeAlreadyReadColor ()
	{
		ConfigManager.Instance.UpdateAlreadyReadColor ();
		alreadyReadColor.color = ConfigManager.Instance.alreadyReadColor;
	}

	public void ResetPosition ()
	{
		// A normalized value of 1 is the top of the scroll view.
		scrollRect.verticalNormalizedPosition = 1;
		ActiveToggleSlider.Reset ();
	}

	public void OnPressInitialize ()
	{
		ConfigManager.Instance.Initialize ();
		foreach (var item in configItems) {
			item.Initialize ();
		}
	}
}
