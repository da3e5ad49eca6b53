// Stand-in for the device's soft reset: there is no device here, so it says so and ends the program as the reset would.
using System;

namespace KLIPTIKDEV
{
    public static class PowerManager
    {
        public static void SoftReset()
        {
            Console.WriteLine("soft reset");
            Environment.Exit(0);
        }
    }
}
