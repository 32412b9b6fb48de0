// Uses the TimedPoint binding as a signature pad would: points of a stroke, their distance and speed.
using System;
using Com.Github.Veltelix.Signaturepad.Utils;

var point = new TimedPoint { X = 1.5f, Y = 2.5f, Timestamp = 1010 };
Console.WriteLine($"written X=1.5 Y=2.5 Timestamp=1010, read back: X={point.X} Y={point.Y} Timestamp={point.Timestamp}");

var same = point.Set(3, 4);
Console.WriteLine($"Set(3, 4): X={same.X} Y={same.Y}, same point: {ReferenceEquals(same, point)}");

var origin = new TimedPoint().Set(0, 0);
origin.Timestamp = 1000;
Console.WriteLine($"distance (0,0) -> (3,4): {origin.DistanceTo(point)}");
Console.WriteLine($"velocity over {point.Timestamp - origin.Timestamp} ms: {point.VelocityFrom(origin)}");

try
{
    origin.DistanceTo(null);
}
catch (Java.Lang.NullPointerException e)
{
    Console.WriteLine($"DistanceTo(null) threw {e.GetType().FullName}: {e.Message}");
}
