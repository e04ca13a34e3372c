using UnityEngine;

/// <summary>
/// 数値変換Utility.
/// </summary>
public static class NumberUtil
{
    /// <summary>
    /// 1ワールド単位あたりのピクセル数.
    /// </summary>
    public const float PIXELS_PER_UNIT = 100f;

    /// <summary>
    /// ピクセルをワールド単位に変換します.
    /// </summary>
    public static float ToUnit(int pixel)
    {
        return pixel / PIXELS_PER_UNIT;
    }

    /// <summary>
    /// ピクセル座標をワールド座標に変換します.
    /// </summary>
    public static Vector3 ToUnit(Vector3 pixel)
    {
        return pixel / PIXELS_PER_UNIT;
    }
}
