/*
 * Geometry helpers that turn negative rectangle sizes positive and clamp numbers and points to
 * ranges. None of them keeps state.
 */
using System;
using System.Windows;

namespace BGR.classes.utils
{
    public class graphics
    {
        /// <summary>
        /// A negative height moves Y by that amount before the height is negated, so the rectangle
        /// covers the same area. Width and X are handled the same way.
        /// </summary>
        public static Rect correctRectangle(Rect rectangle)
        {
            /* vertical correction */
            if (rectangle.Height < 0)
            {
                rectangle.Y += rectangle.Height;
                rectangle.Height *= -1;
            }
            /* horizontal correction */
            if (rectangle.Width < 0)
            {
                rectangle.X += rectangle.Width;
                rectangle.Width *= -1;
            }
            return rectangle;
        }

        public static double cutdoubleValueToRange(double value, double r1, double r2)
        {
            // Max is applied last, so when r1 is greater than r2 the result is always r1.
            return Math.Max(r1, Math.Min(value, r2));
        }

        public static int cutIntValueToRange(int value, int x1, int x2)
        {
            return Math.Max(x1, Math.Min(value, x2));
        }

        /// <summary>
        /// Clamps X to x1..x2 and Y to y1..y2, changing the caller's point through ref.
        /// </summary>
        public static void cutPointToRect(ref Point point, double x1, double y1, double x2, double y2)
        {
            point.X = cutdoubleValueToRange(point.X, x1, x2);
            point.Y = cutdoubleValueToRange(point.Y, y1, y2);
        }
    }
}
