/*
 * A yes/no dialog that makes itself Dialog.Current on Awake. ShowYN sets the text and both actions
 * and fades the group in; either button clears both actions, fades out and runs the chosen action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// はい/いいえを聞くダイアログ.
/// </summary>
public class Dialog : MonoBehaviour
{
    public static Dialog Current { get; private set; }

    public CanvasGroup canvasGroup;
    public Text messageText;
    public float fadeTime = 0.2f;

    private Action yesAction;
    private Action noAction;

    private void Awake()
    {
        Current = this;
    }

    public void ShowYN(string message, Action yes, Action no)
    {
        messageText.text = message;
        yesAction = yes;
        noAction = no;
        StartCoroutine(Utility.Show(canvasGroup, fadeTime, true));
    }

    public void OnPressYes()
    {
        Close(yesAction);
    }

    public void OnPressNo()
    {
        Close(noAction);
    }

    private void Close(Action action)
    {
        // Cleared before the action runs, so an action that calls ShowYN again keeps its new
        // actions.
        yesAction = null;
        noAction = null;
        StartCoroutine(Utility.Hide(canvasGroup, fadeTime, true));
        if (action != null)
        {
            action();
        }
    }
}
