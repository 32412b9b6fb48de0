// Stands in for the Badge.Plugin package: the number on the app's icon. It prints what it is
// asked to do.
using System;

namespace Badge.Plugin
{
    public static class CrossBadge
    {
        public static BadgeImplementation Current { get; } = new BadgeImplementation();
    }

    public class BadgeImplementation
    {
        public void ClearBadge()
        {
            Console.WriteLine("[badge] clear");
        }
    }
}
