/*
 * Static 2D geometry helpers on WPF Point and Vector values, used for hit tests against points,
 * rectangles and lines. Comparisons use either a fixed 0.00001 tolerance or a caller-given
 * distance that defaults to 5. IsPointNearVector builds on GetPerpendicularPoint, and the other
 * methods stand alone.
 */
using System;
using System.Linq;
using System.Windows;

namespace BGR.classes
{
    public class Geometric
    {
        /// <summary>
        /// Tests segment a1-a2 against the segment from b1 to b1+vb using cross products, where t
        /// and u are the fractional positions along each segment and both must lie in [0,1].
        /// Example: a1=(0,0), a2=(2,0), b1=(1,-1) and vb=(0,2) give denom 4, t 0.5, u 0.5 and
        /// intersection (1,0). On false, intersection is left at (0,0).
        /// </summary>
        public static bool VectorIntersectsLine(Point a1, Point a2, Point b1, Vector vb, ref Point intersection)
        {
            intersection.X = 0;
            intersection.Y = 0;

            const double epsilon = 0.00001;

            Vector va = a2 - a1;
            double denom = va.X * vb.Y - va.Y * vb.X;

            // A near-zero cross product means the segments are parallel or collinear, and these
            // report no intersection even when they overlap.
            if (Math.Abs(denom) < epsilon)

                return false;

            Vector offset = b1 - a1;
            double numer_a = offset.X * vb.Y - offset.Y * vb.X;
            
                double t = numer_a / denom;

  
            if (t < 0 || t > 1)
                return false;

            double numer_b = offset.X * va.Y - offset.Y * va.X;

             double u =  numer_b / denom;

 
            if (u < 0 || u > 1)
                return false;

            intersection = a1 + t * va;

            return true;
        }

        public static bool PointIsEqual(Point pt1, Point pt2)
        {
            const double fEpsilon = 0.00001;

            if( Math.Abs(pt1.X - pt2.X) < fEpsilon && Math.Abs(pt1.Y - pt2.Y) < fEpsilon)
            {
                return true;
            }

            return false;
        }

        public static bool PointIsNear(Point point1, Point point2, double fDistance = 5)
        {
            Vector v = (point2 - point1);

            if (v.Length <= fDistance)
            {
                return true;
            }

            return false;
        }
        public static double PointGetDistance(Point point1, Point point2)
        {
            Vector v = (point2 - point1);

            return v.Length;
        }

        /// <summary>
        /// Bounds are inclusive and the method requires x1&lt;=x2 and y1&lt;=y2. With swapped
        /// corners, no point matches.
        /// </summary>
        public static bool IsPointInRect(Point point, double x1, double y1, double x2, double y2)
        {
            if ((point.X >= x1 && point.X <= x2)
            && (point.Y >= y1 && point.Y <= y2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Projects pt onto the infinite line through linePt along lineVec. Example: pt (3,4),
        /// linePt (0,0) and lineVec (10,0) give r 0.3 and result (3,0). A zero vector returns false
        /// and leaves result untouched.
        /// </summary>
        public static bool GetPerpendicularPoint(Point pt, Point linePt, Vector lineVec, ref Point result)
        {
            double fDenominator = lineVec.X * lineVec.X + lineVec.Y * lineVec.Y;

            if (fDenominator > 0)
            {
                double px = pt.X - linePt.X;
                double py = pt.Y - linePt.Y;

                double dotProduct = lineVec.X * px + lineVec.Y * py;

                double r = dotProduct / fDenominator;

                result.X = linePt.X + r * lineVec.X;
                result.Y = linePt.Y + r * lineVec.Y;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Measures the distance to the infinite line, not to a segment, and uses a strict &lt;
        /// where PointIsNear uses &lt;=.
        /// </summary>
        public static bool IsPointNearVector(Point point, Point linePt, Vector lineVec, double fDistance = 5)
        {
            Point perpendicular = new Point();

            if( !GetPerpendicularPoint(point, linePt, lineVec, ref perpendicular))
            {
                return false;
            }

            double fLength = (perpendicular - point).Length;

            return fLength < fDistance;
        
        }

        public static double VectorGetDifferenceAngle(Vector v1, Vector v2)
        {
            double fLength1 = v1.Length;
            double fLength2 = v2.Length;

            // The result is in radians, from 0 to PI. A zero-length vector yields PI. The clamp
            // keeps rounding from pushing the cosine outside [-1,1], where Acos would return NaN.
            if (fLength1 == 0 || fLength2 == 0)
            {
                return System.Math.PI;
            }

            double fCosAngle = (v1 / fLength1) * (v2 / fLength2);
            fCosAngle = Math.Max(-1.0d, Math.Min(fCosAngle, 1.0d));

            double angle = Math.Acos(fCosAngle);

            return angle;
        }

    }
}
