/*
 * Keeps a capped list of MessageData and feeds it to an InfiniteScroll that reuses row objects by
 * index. Scrolling stays inert until the scroll calls OnPostSetupItems, which registers the row
 * callback and grabs the ScrollRect. Every change resizes the content and jumps to the newest
 * entry. Save and Load write and read the list in the same order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(CanvasGroup))]
public class LogWindow : MonoBehaviour, IInfiniteScrollSetup
{
	/// <summary>
	/// Once the count exceeds this, the oldest entry is dropped.
	/// </summary>
	public int maxLog = 100;

	public InfiniteScroll scroll;
	ScrollRect scrollRect;
	public RectTransform contentRect;

	List<MessageData> logList = new List<MessageData> ();
	int max;

	RectTransform _rectTransform;

	bool isInitialized;

	public RectTransform rectTransform {
		get {
			_rectTransform = _rectTransform ?? transform as RectTransform;
			return _rectTransform;
		}
	}

	//☆BackLog

	public void AddLog (MessageData messageData)
	{
		logList.Add (messageData);
		if (logList.Count > maxLog) {
			// With maxLog 100, the 101st add removes index 0, leaving 100 entries.
			logList.RemoveAt (0);
		}

		UpdateLogWindow ();
	}

	public void AddLogMessage (string message)
	{
		if (logList.Count == 0) {
			return;
		}
		// Appends text to the newest entry instead of creating a new one. This is ignored while
		// the log is empty.
		logList [logList.Count - 1].message += message;

		UpdateLogWindow ();
	}

	public void OnPostSetupItems ()
	{
		isInitialized = true;

		// Without this listener the recycled rows would never be filled.
		scroll.onUpdateItem.AddListener (OnUpdateItem);

		scrollRect = scroll.GetComponentInParent<ScrollRect> ();
		scrollRect.movementType = ScrollRect.MovementType.Elastic;

		UpdateLogWindow ();
	}

	//☆スクロール

	public void UpdateLogWindow ()
	{
		max = logList.Count;
		var s = contentRect.sizeDelta;
		// The content height is row height times the entry count, for example 30 entries × 50 =
		// 1500.
		s.y = scroll.itemScale * max;
		contentRect.sizeDelta = s;

		ResetPosition ();
	}

	public void ResetPosition ()
	{
		if (!isInitialized) {
			return;
		}

		// A value of 0 is the bottom of the view, where the newest entry sits.
		scrollRect.verticalNormalizedPosition = 0;
		scroll.ForceUpdate ();
	}

	public void OnUpdateItem (int itemCount, GameObject obj)
	{
		// Row indices outside 0..max-1 hide their object instead of showing stale data.
		if (itemCount < 0 || itemCount >= max) {
			obj.SetActive (false);
			return;
		}
		obj.SetActive (true);

		LogItem item = obj.GetComponentInChildren<LogItem> ();
		item.UpdateItem (logList.Count > itemCount ? logList [itemCount] : null);
	}

	//☆セーブ・ロード

	public void Save (System.IO.BinaryWriter bw)
	{
		// The format is an Int32 count followed by each entry. Load reads it back in the same
		// order.
		bw.Write (logList.Count);
		foreach (var item in logList) {
			item.Save (bw);
		}
	}

	public void Load (System.IO.BinaryReader br)
	{
		logList.Clear ();
		int count = br.ReadInt32 ();
		for (int i = 0; i < count; i++) {
			MessageData item = new MessageData ();
			item.Load (br);
			logList.Add (item);
		}

		UpdateLogWindow ();
	}
}
