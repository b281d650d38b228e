using System;

namespace Common.Helper
{
    /// <summary>
    /// Rounding rules used by the sales reports.
    /// </summary>
    public static class Applicator
    {
        /// <summary>
        /// Rounds to the given decimals, halves away from zero (2.345 to 2 decimals gives 2.35).
        /// </summary>
        public static double RoundHalfAwayFromZero(double value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Cuts the value to the given decimals without rounding (2.349 to 2 decimals gives 2.34).
        /// </summary>
        public static double RoundTruncate(double value, int decimals)
        {
            double factor = Math.Pow(10, decimals);
            return Math.Truncate(value * factor) / factor;
        }
    
    }
}
