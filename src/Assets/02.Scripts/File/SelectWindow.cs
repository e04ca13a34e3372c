/*
 * Collects choice labels, shows them on a fixed pool of SelectItem slots, and reports a waiting
 * state while they are up. Labels are queued with SetSelectItem, whose returned index matches the
 * slot index ShowSelect passes to each item; ShowSelect hides unused slots and leaves out labels
 * beyond the pool size. While shown, isSelectWait makes both wait checks return true and
 * OnPressNext return false, so advancing is held until ClearSelect runs. Save and Load keep the
 * labels only while waiting, and Load restores them without showing, so ShowSelect must follow
 * with a callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SelectWindow : MonoBehaviour, ISkippableWait {
    public CanvasGroup canvasGroup;
    public SelectItem[] selectItems;
    public bool IsSelectWait { get { return isSelectWait; } }

    private bool isSelectWait;
    private List<string> selectMessages = new List<string>();

    //セレクト文を初期化
    void Start () {
        ClearSelect();
	}

    //選択肢項目を登録
    public int SetSelectItem(string message) {
        selectMessages.Add(message);
        // Indices restart at 0 after each ClearSelect, so the third label queued returns 2.
        return selectMessages.Count - 1;
    }

    //セレクト文を表示する
    public void ShowSelect(Action<int> callback) {
        for (int i = 0; i < selectItems.Length; i++) {
            if (i < selectMessages.Count) {
                selectItems[i].gameObject.SetActive(true);
                selectItems[i].SetSelectItem(i, selectMessages[i], callback);
            } else {
                selectItems[i].gameObject.SetActive(false);
            }
        }
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;

        isSelectWait = true;
    }

    //セレクト文を初期化する
    public void ClearSelect() {
        selectMessages.Clear();
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;

        isSelectWait = false;
    }
    
    public bool IsForceWait() {
        return isSelectWait;
    }

    public bool IsSkippableWait() {
        return isSelectWait;
    }

    public bool OnPressNext() {
        return (!isSelectWait);
    }

    //save
    public void Save(BinaryWriter bw) {
        bw.Write(isSelectWait);

        if (isSelectWait) {
            bw.Write(selectMessages.Count);
            selectMessages.ForEach(delegate (string message) {
                bw.Write(message);
            });
        }
    }

    public void Load(BinaryReader br) {
        isSelectWait = br.ReadBoolean();

        if (isSelectWait) {
            selectMessages.Clear();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++) {
                selectMessages.Add(br.ReadString());
            }
        }
    }
}
