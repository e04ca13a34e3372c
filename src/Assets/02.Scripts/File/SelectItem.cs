/*
 * A choice button's data: SetSelectItem stores an id, a callback and the shown text, and OnPress
 * hands that id back to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SelectItem : MonoBehaviour {
    public Text messageText;

    private int id;
    private Action<int> callback;

    //選択肢を設定
    public void SetSelectItem(int id, string message, Action<int> callback) {
        this.id = id;
        this.callback = callback;
        messageText.text = message;
    }

    //押されたら自分のIDを返す
    public void OnPress() {
        if (callback != null) {
            callback(id);
        }
    }
}
