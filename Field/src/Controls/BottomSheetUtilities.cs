using System;

namespace Field.Controls
{
    /// <summary>
    /// Collection of operations for bottom sheets.
    /// </summary>
    public static class BottomSheetUtilities
    {
        /// <summary>
        /// Returns whether the two numbers are equal using the defined <paramref name="tolerance"/> as the
        /// accepted tolerance for deviation.
        /// </summary>
        /// <param name="a">The first number.</param>
        /// <param name="b">The second number.</param>
        /// <param name="tolerance">The accepted tolerance for deviation.</param>
        /// <returns>Whether the two numbers are equal.</returns>
        public static bool Equals(double a, double b, double tolerance = 0.01)
        {
            // Strictly less than: a difference exactly equal to the tolerance is not equal. The
            // default of 0.01 absorbs rounding from animated translations; the layout passes 50
            // for a loose snap check.
            return Math.Abs(a - b) < tolerance;
        }
    }
}
