/*
 * Finds an item's index by object identity, not by Equals, so an equal but distinct instance gives
 * -1.
 */
using System.Collections.Generic;

namespace Cybevel.Core.Utility;

public static class IReadOnlyListExtensions
{
    public static int IndexOf<T>(this IReadOnlyList<T> list, T target) where T : class
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (ReferenceEquals(list[i], target))
            {
                return i;
            }
        }
        return -1;
    }
}
