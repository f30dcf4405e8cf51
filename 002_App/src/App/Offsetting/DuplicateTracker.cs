using pa;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Offsetting
{
    /// <summary>
    /// Flags each value that already occurred earlier in the list, keeping input order.
    /// </summary>
    public class DuplicateTracker
    {
        public (string, HashSet<T>, List<bool>) DistinctWithDuplicateFlags<T>(List<T> values)
        {
            // The set holds each value once; its order in the message follows HashSet enumeration.
            var r = new HashSet<T>(values);
            List<bool> rb = new List<bool>();
            HashSet<T> seen = new HashSet<T>();
            foreach (T item in values)
            {
                // The first occurrence gets false and every later repeat gets true, so the flag
                // list matches the input length.
                if (seen.Contains(item))
                    rb.Add(true);
                else
                {
                    seen.Add(item);
                    rb.Add(false);
                }
            }
            var rs = StringResources.GetText14() + string.Join(StringResources.GetText15(), r) + StringResources.GetText16() + string.Join(StringResources.GetText15(), rb);
            return (rs, r, rb);
        }
    }
}
