/*
 * Intersects any number of closed intervals by keeping the largest start and the smallest end seen
 * so far. It stops as soon as they cross.
 */
using pa;
using System;
using System.Linq;
using System.Text.Json;

namespace App.Offsetting
{
    public class IntervalIntersector
    {
        public (string, double[]) IntersectIntervals(double[][] intervals)
        {
            // Needs at least two intervals. Each inner array holds the start at index 0 and the
            // end at index 1.
            if (intervals == null || intervals.Length < 2)
            {
                return (StringResources.GetText17(), null);
            }

            double start = intervals[0][0];
            double end = intervals[0][1];
            for (int i = 1; i < intervals.Length; i++)
            {
                start = Math.Max(start, intervals[i][0]);
                end = Math.Min(end, intervals[i][1]);
                // Only a strict crossing fails, so touching intervals survive. For example, [1,5],
                // [2,8], [3,4] gives [3,4], and [1,2], [2,3] gives [2,2].
                if (start > end)
                {
                    return (StringResources.GetText22(), null);
                }
            }
            
            return ($"{StringResources.GetText20()}{start}{StringResources.GetText15()}{end}{StringResources.GetText21()}", new[] { start, end });
        }
    }
}
