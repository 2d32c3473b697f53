/*
 * Returns a reduced copy of a point array that keeps its first and last points, while arrays of
 * two or fewer points come back as the same instance. The optional radial pass and the
 * Douglas-Peucker pass share sqTolerance. Both compare squared distances, so no square root is
 * taken.
 */
using System.Collections.Generic;
using Point = Xamarin.Forms.Point;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// Thins a stroke: points closer than the tolerance to the previous kept point are dropped
    /// (skipped when highestQuality), then Douglas-Peucker keeps only points further than the
    /// tolerance from the simplified line.
    /// </summary>
    public static class PointSimplification
    {
        public static Point[] SimplifyArray(Point[] points, double tolerance, bool highestQuality)
        {
            if (points == null || points.Length <= 2)
                return points;

            double sqTolerance = tolerance * tolerance;
            var pts = new List<Point>(points);

            if (!highestQuality)
            {
                var radial = new List<Point> { pts[0] };
                var prev = pts[0];
                for (int i = 1; i < pts.Count; i++)
                {
                    if (SqDist(pts[i], prev) > sqTolerance)
                    {
                        radial.Add(pts[i]);
                        prev = pts[i];
                    }
                }
                // The radial pass may skip the last point, so it is put back to keep the end of
                // the stroke.
                if (prev != pts[pts.Count - 1])
                    radial.Add(pts[pts.Count - 1]);
                pts = radial;
            }

            var keep = new bool[pts.Count];
            keep[0] = keep[pts.Count - 1] = true;
            var stack = new Stack<(int, int)>();
            // An explicit stack of index ranges replaces recursion. Each popped range keeps its
            // farthest point and splits at it.
            stack.Push((0, pts.Count - 1));
            while (stack.Count > 0)
            {
                var (first, last) = stack.Pop();
                // Starting at sqTolerance means a point must lie strictly further away than
                // tolerance to be kept.
                double maxSqDist = sqTolerance;
                int index = -1;
                for (int i = first + 1; i < last; i++)
                {
                    double d = SqSegDist(pts[i], pts[first], pts[last]);
                    if (d > maxSqDist)
                    {
                        maxSqDist = d;
                        index = i;
                    }
                }
                if (index != -1)
                {
                    keep[index] = true;
                    stack.Push((first, index));
                    stack.Push((index, last));
                }
            }

            var result = new List<Point>();
            for (int i = 0; i < pts.Count; i++)
                if (keep[i])
                    result.Add(pts[i]);
            return result.ToArray();
        }

        static double SqDist(Point a, Point b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        static double SqSegDist(Point p, Point a, Point b)
        {
            double x = a.X, y = a.Y, dx = b.X - x, dy = b.Y - y;
            // When a and b coincide, the distance is measured to a itself.
            if (dx != 0 || dy != 0)
            {
                // t is p's projection on the line as a fraction of the segment: above 1 the
                // nearest point is b, and at 0 or less it stays a. For a=(0,0), b=(10,0), p=(5,3):
                // t = 50/100 = 0.5, the nearest point is (5,0), and the result is 9.
                double t = ((p.X - x) * dx + (p.Y - y) * dy) / (dx * dx + dy * dy);
                if (t > 1)
                {
                    x = b.X;
                    y = b.Y;
                }
                else if (t > 0)
                {
                    x += dx * t;
                    y += dy * t;
                }
            }
            dx = p.X - x;
            dy = p.Y - y;
            return dx * dx + dy * dy;
        }
    }
}
