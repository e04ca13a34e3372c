/*
 * Fades a canvas group in or out over half a second. Pop shows it, holds it for two seconds of
 * real time and hides it. coroutine holds the running fade, so each new call stops the old one
 * first.
 */
using UnityEngine;
using System.Collections;

public class QuickSaveBalloon : MonoBehaviour
{

    public CanvasGroup canvasGroup;

    private Coroutine coroutine;

    public void Show()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(Utility.Show(canvasGroup, 0.5f, true, EndCoroutine));
    }

    public void Hide()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(Utility.Hide(canvasGroup, 0.5f, true, EndCoroutine));
    }

    public void Pop()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(PopCoroutine());
    }

    private IEnumerator PopCoroutine()
    {
        yield return Utility.Show(canvasGroup, 0.5f, true);
        // Real time, so the hold still passes when the time scale is zero.
        yield return new WaitForSecondsRealtime(2.0f);
        yield return Utility.Hide(canvasGroup, 0.5f, true);
        EndCoroutine();
    }

    /// <summary>
    /// Clears the handle once a fade finishes, so later calls do not stop a finished coroutine.
    /// </summary>
    private void EndCoroutine()
    {
        coroutine = null;
    }
}
