/*
 * Converts angles in degrees to radians.
 */
using System;

namespace DravaRo.Client.Helpers
{
    public static class DoubleExtensions
    {
        public static double ToRad(this double input)
        {
            // Multiplies by pi/180, so 180 becomes pi and 90 becomes pi/2.
            return input * (Math.PI / 180);
        }
    }
}
