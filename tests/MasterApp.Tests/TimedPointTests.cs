/*
 * Checks TimedPoint's fluent Set, its distance and velocity maths, and that a null argument
 * surfaces as a Java NullPointerException.
 */
using Com.Github.Veltelix.Signaturepad.Utils;
using Xunit;

public class TimedPointTests
{
    [Fact]
    public void SetDistanceAndVelocityGoThroughTheJavaSide()
    {
        var start = new TimedPoint { Timestamp = 100 };
        var end = new TimedPoint { Timestamp = 110 };

        Assert.Same(end, end.Set(3, 4));
        Assert.Equal((3f, 4f, 110L), (end.X, end.Y, end.Timestamp));
        Assert.Equal(5f, start.DistanceTo(end));
        // Distance 5 over a timestamp gap of 110 - 100 = 10 gives a velocity of 0.5.
        Assert.Equal(0.5f, end.VelocityFrom(start));
    }

    [Fact]
    public void NullPointFailsAsJavaNullPointerException()
    {
        Assert.Throws<Java.Lang.NullPointerException>(() => new TimedPoint().DistanceTo(null));
    }
}
