/*
 * Maps elapsed time to a value between from and to through one of ten curves picked by an integer
 * style.
 */
using UnityEngine;

/// <summary>
/// イージング補間.
/// style: 0 Linear, 1 InQuad, 2 OutQuad, 3 InOutQuad, 4 InCubic, 5 OutCubic,
/// 6 InOutCubic, 7 InSine, 8 OutSine, 9 InOutSine（不明な値はLinear）.
/// </summary>
public static class Easing
{
    /// <summary>
    /// time/durationの進み具合でfromからtoへ補間します（time 0でfrom、duration以上でto）.
    /// </summary>
    public static float LerpStyle(int style, float time, float duration, float to, float from)
    {
        // A zero or negative duration gives the end value at once, which also keeps the division
        // below from dividing by zero.
        if (duration <= 0f || time >= duration)
        {
            return to;
        }

        // Note that to comes before from. Example: style 2, time 0.5, duration 1, from 0, to 10
        // gives t 0.5, curve 1 - 0.25 = 0.75, result 7.5.
        return from + (to - from) * Curve(style, Mathf.Clamp01(time / duration));
    }

    /// <summary>
    /// Vector3版（成分ごとに同じカーブ）.
    /// </summary>
    public static Vector3 LerpStyle(int style, float time, float duration, Vector3 to, Vector3 from)
    {
        // Each axis is eased on its own with the same style and progress.
        return new Vector3(
            LerpStyle(style, time, duration, to.x, from.x),
            LerpStyle(style, time, duration, to.y, from.y),
            LerpStyle(style, time, duration, to.z, from.z)
            );
    }

    /// <summary>
    /// 0..1の進み具合をカーブで変換します.
    /// </summary>
    private static float Curve(int style, float t)
    {
        switch (style)
        {
            case 1: return t * t;
            case 2: return 1f - (1f - t) * (1f - t);
            // Both halves give 0.5 at t = 0.5, so the curve has no jump where they meet.
            case 3: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case 4: return t * t * t;
            case 5: return 1f - (1f - t) * (1f - t) * (1f - t);
            case 6: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
            case 7: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case 8: return Mathf.Sin(t * Mathf.PI / 2f);
            case 9: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
            default: return t;
        }
    }
}
