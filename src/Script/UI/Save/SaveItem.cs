/*
 * Shows one save slot's date, scene, speaker, message and screenshot. It turns press gestures
 * forwarded from outside into onPress or onLongPress events carrying the slot id. The tint fades
 * to pressedColor on begin and returns to normalColor on cancel or ResetPress. UpdateItem also
 * recomputes whether the slot reacts at all.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SaveItem : MonoBehaviour
{
	int slotId;
	SaveData saveData;

	public Text slotIdText;
	public Text dateText;
	public Text sceneNameText;
	public Text nameText;
	public Text messageText;
	public RawImage ssImage;

	[System.Serializable]
	public class UnitySaveItemPressEvent : UnityEvent<int>
	{
	}

	public UnitySaveItemPressEvent onPress;
	public UnitySaveItemPressEvent onLongPress;

	public Color normalColor;
	public Color pressedColor;
	public float fadeDuration;

	bool isBeginPress;
	bool isPress;
	bool isLongPress;

	public Graphic targetGraphic;

	bool pressInteractable;

	public void UpdateItem (int slotId, SaveData saveData, bool isLoadWindow)
	{
		this.slotId = slotId;
		this.saveData = saveData;

		//☆データ

		slotIdText.text = (slotId + 1).ToString ("D3");
		pressInteractable = true;

		if (saveData == null) {
			dateText.text = string.Empty;
			sceneNameText.text = string.Empty;
			nameText.text = string.Empty;
			messageText.text = string.Empty;
			ssImage.enabled = false;

			// An empty slot can be pressed in the save window, but not in the load window.
			if (isLoadWindow) {
				pressInteractable = false;
			}
		} else {
			dateText.text = saveData.date.ToString ("yyyy/M/d H:mm");
			sceneNameText.text = saveData.sceneName;
			nameText.text = saveData.name;
			messageText.text = saveData.message;
			ssImage.enabled = true;
			ssImage.texture = saveData.ss;
			// Keeps the current width and sets the height from the screenshot's aspect ratio. For
			// example, a width of 200 with a 1280×720 shot gives 200×112.5.
			ssImage.rectTransform.sizeDelta = new Vector2 (saveData.ss.width, saveData.ss.height) * ssImage.rectTransform.sizeDelta.x / saveData.ss.width;
		}

		//☆リセット

		ResetPress ();
	}

	public void OnBeginPress ()
	{
		if (!pressInteractable) {
			return;
		}

		isBeginPress = true;

		targetGraphic.CrossFadeColor (pressedColor, fadeDuration, true, true);
	}

	public void OnPress ()
	{
		if (!pressInteractable) {
			return;
		}

		isPress = true;

		if (onPress != null) {
			onPress.Invoke (slotId);
		}
	}

	public void OnLongPress ()
	{
		if (!pressInteractable) {
			return;
		}

		isLongPress = true;

		if (onLongPress != null) {
			onLongPress.Invoke (slotId);
		}
	}

	public void OnCancelPress ()
	{
		if (!pressInteractable) {
			return;
		}

		// The normal colour returns only if no press or long press has fired. Otherwise the
		// pressed tint stays until ResetPress.
		if (!isPress && !isLongPress) {
			targetGraphic.CrossFadeColor (normalColor, fadeDuration, true, true);
		}
	}

	public void ResetPress ()
	{
		isBeginPress = false;
		isPress = false;
		isLongPress = false;
		// A zero duration snaps the colour back at once.
		targetGraphic.CrossFadeColor (normalColor, 0, true, true);
	}
}
