// Stand-in for the Android native dialog plugin: the dialog is printed; the device's buttons can't be pressed here.
using System;
using UnityEngine;

public static class AndroidDialog
{
    public static bool QuitFlag { get; private set; }

    public static void ShowDialog(bool cancelable, string title, string message, string positiveLabel, Action onPositive, string negativeLabel, Action onNegative)
    {
        Debug.Log("AndroidDialog: " + message.Replace("\n", " ") + " [" + positiveLabel + "]");
    }

    public static void SetQuitFlag()
    {
        QuitFlag = true;
    }
}
