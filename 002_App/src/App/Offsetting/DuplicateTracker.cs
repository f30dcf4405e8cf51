/*
 * Lists the distinct values of a list and flags, in the list's order, every item that has already
 * appeared earlier. It returns both together with a message that joins them.
 */
using pa;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Offsetting
{
    public class DuplicateTracker
    {
        public (string, HashSet<T>, List<bool>) DistinctWithDuplicateFlags<T>(List<T> values)
        {
            var distinct = new HashSet<T>(values);
            List<bool> flags = new List<bool>();
            HashSet<T> seen = new HashSet<T>();
            // Only the first occurrence of each value gets false. For example, [a, b, a, a] gives
            // flags [false, false, true, true] and distinct {a, b}.
            foreach (T item in values)
            {
                if (seen.Contains(item))
                    flags.Add(true);
                else
                {
                    seen.Add(item);
                    flags.Add(false);
                }
            }
            var message = StringResources.GetText14() + string.Join(StringResources.GetText15(), distinct) + StringResources.GetText16() + string.Join(StringResources.GetText15(), flags);
            return (message, distinct, flags);
        }
    }
}
