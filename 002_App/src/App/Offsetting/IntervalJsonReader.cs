/*
 * Reads intervals from JSON in two ways. ParseIntersection reads a list of keyed number maps and
 * intersects the first two. ParseCenterWidth reads a center and a width, turns them into start and
 * end, and re-serializes the result. Both return the bounds as a two-element array.
 */
using pa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace App.Offsetting
{
    public class IntervalJsonReader
    {
        public (string, double[]) ParseIntersection(string json)
        {
            var jsonSerializerOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Each list entry is a dictionary, and the start and end values are looked up under
            // keys taken from StringResources.
            var deserializedBoundaryIntervalNumberList = JsonSerializer.Deserialize<List<Dictionary<string, double>>>(json, jsonSerializerOptions);

            // Entries beyond the first two are not read.
            if (deserializedBoundaryIntervalNumberList.Count < 2)
            {
                return (StringResources.GetText17(), null);
            }
            // Takes the later start and the earlier end. For example, {2,6} and {4,9} give [4,6].
            double start = Math.Max(deserializedBoundaryIntervalNumberList[0][StringResources.GetText18()], deserializedBoundaryIntervalNumberList[1][StringResources.GetText18()]);
            double end = Math.Min(deserializedBoundaryIntervalNumberList[0][StringResources.GetText19()], deserializedBoundaryIntervalNumberList[1][StringResources.GetText19()]);
            // Equal bounds count as a valid single-point intersection.
            if (start <= end)
            {
                return ($"{StringResources.GetText20()}{start}{StringResources.GetText15()}{end}{StringResources.GetText21()}", new[] { start, end });
            }

            return (StringResources.GetText22(), null);
        }

        public (string, double[]) ParseCenterWidth(string json)
        {
            var jsonSerializerOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
            var values = JsonSerializer.Deserialize<CenterWidthDto>(json, jsonSerializerOptions);
            // For example, center 10 and width 4 give start 8 and end 12. The width is not
            // checked, so a negative width yields a start greater than its end.
            var start = values.Center - values.Width / 2;
            var end = values.Center + values.Width / 2;
            var interval = new StartEndDto
            {
                Start = start,
                End = end,
            };
            // The returned string is the serialized interval, not a StringResources message.
            var valuesJson = JsonSerializer.Serialize(interval);
            return (valuesJson, new[] { start, end });
        }

        public class CenterWidthDto
        {
            public double Width { get; set; }
            public double Center { get; set; }
        }
        public class StartEndDto
        {
            public double Start { get; set; }
            public double End { get; set; }
        }
    }
}
