/*
 * Returns the zero-based position of the first item the predicate accepts, walking the sequence
 * once, or -1 when none match.
 */
using System;
using System.Collections.Generic;

namespace Cybevel.Core.Utility;

public static class EnumerableFindIndex
{
    public static int FindIndex<T>(this IEnumerable<T> items, Predicate<T> predicate)
    {
        var index = 0;
        foreach (var item in items)
        {
            if (predicate(item))
            {
                return index;
            }
            index++;
        }
        return -1;
    }
}
