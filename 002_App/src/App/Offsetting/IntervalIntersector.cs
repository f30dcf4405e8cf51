using pa;
using System;
using System.Linq;
using System.Text.Json;

namespace App.Offsetting
{
    /// <summary>
    /// Intersects any number of intervals given as start and end pairs.
    /// </summary>
    public class IntervalIntersector
    {
        public (string, double[]) IntersectIntervals(double[][] intervals)
        {
            double[] c = new double[2];
            // Fewer than two intervals give a null result, not the single interval.
            if (intervals == null || intervals.Length < 2)
            {
                c = null;
                return (StringResources.GetText17(), c);
            }

            double start = intervals[0][0];
            double end = intervals[0][1];
            for (int i = 1; i < intervals.Length; i++)
            {
                start = Math.Max(start, intervals[i][0]);
                end = Math.Min(end, intervals[i][1]);
                // The loop stops at the first empty overlap, since later intervals cannot widen
                // it.
                if (start > end)
                {
                    c = null;
                    return (StringResources.GetText22(), c);
                }
            }
            
            c[0] = start;
            c[1] = end;
            return ($"{StringResources.GetText20()}{start}{StringResources.GetText15()}{end}{StringResources.GetText21()}", c);
        }
    }
}
