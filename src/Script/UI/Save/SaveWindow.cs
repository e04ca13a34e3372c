/*
 * Fills a recycled scroll list with SAVE_MAX save slots and binds each visible row to the save
 * data at its index, with isLoadWindow choosing load or save mode. After the scroll finishes
 * setup, the content height is set to itemScale per slot and the view jumps to the most recently
 * saved slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveWindow : MonoBehaviour, IInfiniteScrollSetup
{
	public bool isLoadWindow;

	public InfiniteScroll scroll;
	ScrollRect scrollRect;
	public RectTransform contentRect;
	public RectTransform viewportRect;
	int max;

	RectTransform _rectTransform;

	public RectTransform rectTransform {
		get {
			_rectTransform = _rectTransform ?? transform as RectTransform;
			return _rectTransform;
		}
	}

	void Awake ()
	{
		max = SaveDataManager.SAVE_MAX;
	}

	/// <summary>
	/// This sets scrollRect, so it must run before ResetPosition can be used.
	/// </summary>
	public void OnPostSetupItems ()
	{
		scroll.onUpdateItem.AddListener (OnUpdateItem);

		scrollRect = scroll.GetComponentInParent<ScrollRect> ();
		scrollRect.movementType = ScrollRect.MovementType.Elastic;

		var s = contentRect.sizeDelta;
		s.y = scroll.itemScale * max;
		contentRect.sizeDelta = s;

		ResetPosition ();
	}

	public void ResetPosition ()
	{
		scrollRect.verticalNormalizedPosition = CulcStartPosition ();
		scroll.ForceUpdate ();
	}

	public void OnUpdateItem (int itemCount, GameObject obj)
	{
		// Rows outside 0..max−1 are hidden, because the recycled scroll can offer indices past the
		// slot range.
		if (itemCount < 0 || itemCount >= max) {
			obj.SetActive (false);
			return;
		}
		obj.SetActive (true);

		SaveItem item = obj.GetComponentInChildren<SaveItem> ();
		item.UpdateItem (itemCount, SaveDataManager.Instance.GetSaveData (itemCount), isLoadWindow);
	}

	public void ForceUpdate ()
	{
		scroll.ForceUpdate ();
		ResetPress ();
	}

	/// <summary>
	/// A normalized position of 1 is the top of the list. With itemScale 100, last slot 3, content
	/// height 2000 and viewport 500: diff is 1500, pos is 300, and the result is 0.8. The Min pins
	/// late slots to the bottom.
	/// </summary>
	float CulcStartPosition ()
	{
		int lastSlotId = SaveDataManager.Instance.GetLastSaveID ();
		float diff = contentRect.rect.height - viewportRect.rect.height;
		float pos = Mathf.Min (lastSlotId * scroll.itemScale, diff);
		return 1 - pos / diff;
	}

	/// <summary>
	/// Calls ResetPress on the SaveItem under each recycled row.
	/// </summary>
	public void ResetPress ()
	{
		foreach (var go in scroll.itemList) {
			var item = go.GetComponentInChildren<SaveItem> ();
			item.ResetPress ();
		}
	}
}
