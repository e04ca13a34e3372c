/*
 * Holds an outline colour and a fade factor that starts at 1; FadedColor combines them by
 * multiplying the colour's alpha by the factor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 文字の縁取り. フェード中は縁取りの濃さもウィンドウに合わせる.
/// </summary>
public class CircleOutline : UIBehaviour
{
    public Color effectColor = Color.black;

    private float fadeAlpha = 1f;

    public Color FadedColor { get { return Utility.Alpha(effectColor, effectColor.a * fadeAlpha); } }

    public void SetFadeAlpha(float alpha)
    {
        fadeAlpha = alpha;
    }
}
