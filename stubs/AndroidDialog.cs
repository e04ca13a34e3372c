// Stand-in for the Android native dialog plugin: the dialog is printed; the device's buttons can't be pressed here.
using System;
using UnityEngine;

public static class AndroidDialog
{
    public static void ShowDialog(bool cancelable, string title, string message, string positiveLabel, Action onPositive, string negativeLabel, Action onNegative)
    {
        Debug.Log("AndroidDialog: " + message.Replace("\n", " ") + " [" + positiveLabel + "]");
    }

    /// <summary>What the dialog's button does: the app ends.</summary>
    public static void SetQuitFlag()
    {
        Application.Quit();
    }
}
