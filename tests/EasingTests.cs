/*
 * Checks Easing.LerpStyle, whose arguments are read here as style, elapsed time, duration, target
 * and start value. It should give the start value at time zero and the target once time reaches or
 * passes the duration. Style 0 is linear, other styles bend the curve, and the Vector3 overload
 * works per component.
 */
using UnityEngine;
using Xunit;

public class EasingTests
{
    [Theory]
    [InlineData(0)]
    [InlineData(4)]
    [InlineData(9)]
    [InlineData(99)]
    public void EndsAreFromAndTo(int style)
    {
        // With start 3 and target 7, time 0 gives 3, and times 2 and 5 give 7 for every listed
        // style, 99 included.
        Assert.Equal(3f, Easing.LerpStyle(style, 0f, 2f, 7f, 3f));
        Assert.Equal(7f, Easing.LerpStyle(style, 2f, 2f, 7f, 3f));
        Assert.Equal(7f, Easing.LerpStyle(style, 5f, 2f, 7f, 3f));
    }

    [Fact]
    public void ZeroDurationGivesTo()
    {
        Assert.Equal(7f, Easing.LerpStyle(0, 0f, 0f, 7f, 3f));
        Assert.Equal(7f, Easing.LerpStyle(3, 1f, -1f, 7f, 3f));
    }

    [Fact]
    public void ShakeSpeedMapsLinearly()
    {
        Assert.Equal(0.5f, Easing.LerpStyle(0, 0, 255, 0.02f, 0.5f), 5);
        // Halfway, at 127.5 of 255, the result is 0.5 + (0.02 - 0.5) * 0.5 = 0.26.
        Assert.Equal(0.26f, Easing.LerpStyle(0, 127.5f, 255, 0.02f, 0.5f), 5);
        Assert.Equal(0.02f, Easing.LerpStyle(0, 255, 255, 0.02f, 0.5f), 5);
    }

    [Fact]
    public void NonLinearStyleBendsTheMiddle()
    {
        float linear = Easing.LerpStyle(0, 0.25f, 1f, 1f, 0f);
        Assert.Equal(0.25f, linear, 5);
        // For style 4, a quarter of the way from 0 to 1 gives 0.25 cubed.
        Assert.Equal(0.015625f, Easing.LerpStyle(4, 0.25f, 1f, 1f, 0f), 5);
        Assert.NotEqual(linear, Easing.LerpStyle(9, 0.25f, 1f, 1f, 0f), 3);
        Assert.Equal(0f, Easing.LerpStyle(9, 0f, 1f, 1f, 0f));
        Assert.Equal(1f, Easing.LerpStyle(9, 1f, 1f, 1f, 0f));
    }

    [Fact]
    public void Vector3OverloadWorksPerComponent()
    {
        var from = new Vector3(0f, 10f, -4f);
        var to = new Vector3(2f, 20f, 4f);
        Assert.Equal(from, Easing.LerpStyle(2, 0f, 1f, to, from));
        Assert.Equal(to, Easing.LerpStyle(2, 1f, 1f, to, from));
        Vector3 mid = Easing.LerpStyle(0, 0.5f, 1f, to, from);
        Assert.Equal(new Vector3(1f, 15f, 0f), mid);
    }
}
