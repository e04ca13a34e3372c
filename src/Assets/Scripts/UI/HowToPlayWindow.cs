/*
 * Fades its CanvasGroup in on Show and out on Close over fadeTime, each through a coroutine from
 * Utility.
 */
using UnityEngine;

/// <summary>
/// 遊び方の説明ウィンドウ.
/// </summary>
public class HowToPlayWindow : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public float fadeTime = 0.2f;

    public void Show()
    {
        StartCoroutine(Utility.Show(canvasGroup, fadeTime, false));
    }

    public void Close()
    {
        StartCoroutine(Utility.Hide(canvasGroup, fadeTime, false));
    }
}
