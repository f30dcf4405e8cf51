/*
 * Converts a center and a width into start and end bounds. It returns them as serialized JSON and
 * as a two-element array.
 */
using System.Text.Json;

namespace App.Offsetting
{
    public class IntervalJsonWriter
    {
        /// <summary>
        /// Holds a width and center pair with the same shape as the reader's CenterWidthDto.
        /// </summary>
        public class RangeDto
        {
            public double Width { get; set; }
            public double Center { get; set; }
        }

        public (string, double[]) SerializeInterval(double center, double width)
        {
            // Half the width goes on each side of the center. For example, center 5 and width 2
            // give 4 and 6.
            var start = center - width / 2;
            var end = center + width / 2;
            var values = new IntervalDto
            {
                Start = start,
                End = end,
            };
            var valuesJson = JsonSerializer.Serialize(values);
            return (valuesJson, new[] { start, end });
        }

        public class IntervalDto
        {
            public double Start { get; set; }
            public double End { get; set; }
        }
    }
}
